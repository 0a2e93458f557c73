/*
 * Delegate that handles child descriptors for a property type, returning bool.
 */
namespace DorraVex.Core
{
	using System;

	public delegate bool OnGetPropertyChildrenDescriptors(Type extendedPropertyType, DesignModePropertyDescriptor descriptor);
}
