/*
 * Marker attribute with no members, allowed once per class.
 */
using System;

namespace DorraVex.Core.Factories
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class OverrideAttribute : Attribute
	{
	}
}
