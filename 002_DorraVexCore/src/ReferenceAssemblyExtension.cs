/*
 * Filters assemblies by the marker flags declared in their PackageReferenceAssemblyAttribute; each
 * named helper filters by one fixed marker.
 */
namespace DorraVex.Core
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using DorraVex.Core.Attributes;

	/// <summary>
	///  Вспомогательный класс для работы со сборками.
	/// </summary>
	internal static class ReferenceAssemblyExtension
	{
		private static RefAssemblyMarker GetRefAssemblyMarkers(Assembly assembly) {
			var attributes = assembly.GetCustomAttributes(typeof(PackageReferenceAssemblyAttribute), true);
			// An assembly without the attribute counts as None; if several are found, only the
			// first is read.
			if (!attributes.Any()) {
				return RefAssemblyMarker.None;
			}
			return ((PackageReferenceAssemblyAttribute)attributes[0]).RefAssemblyMarkers;
		}

		internal static IEnumerable<Assembly> GetMarkedBy(this IEnumerable<Assembly> source, RefAssemblyMarker marker) {
			if (source == null) {
				return new List<Assembly>();
			}
			// HasFlag keeps only assemblies whose markers include every bit of the requested
			// marker. The filter runs lazily and reads attributes again on each enumeration, while
			// a null source gives an empty list.
			return source.Where(assembly => GetRefAssemblyMarkers(assembly).HasFlag(marker));
		}

		internal static IEnumerable<Assembly> GetServiceRoutedOnly(this IEnumerable<Assembly> source) {
			return source.GetMarkedBy(RefAssemblyMarker.ServiceRoutes);
		}

		internal static IEnumerable<Assembly> GetEntityEventedOnly(this IEnumerable<Assembly> source) {
			return source.GetMarkedBy(RefAssemblyMarker.EntityEvents);
		}

		internal static IEnumerable<Assembly> GetDIBoundOnly(this IEnumerable<Assembly> source) {
			return source.GetMarkedBy(RefAssemblyMarker.DIBindings);
		}

		internal static IEnumerable<Assembly> GetAllMarked(this IEnumerable<Assembly> source) {
			return source.GetMarkedBy(RefAssemblyMarker.All);
		}
	}
}
