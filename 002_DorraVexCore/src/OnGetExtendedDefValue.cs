/*
 * Delegate that may replace a default value by reference, returning bool.
 */
namespace DorraVex.Core
{
	using System;

	public delegate bool OnGetExtendedDefValue(Type extendedPropertyType, ref object value);
}
