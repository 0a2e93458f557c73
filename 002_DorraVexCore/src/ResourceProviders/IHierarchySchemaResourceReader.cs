using System;
using System.Collections;
using System.Collections.Generic;

namespace DorraVex.Core.ResourceProviders
{
	/// <summary>
	/// Reads resources along a schema hierarchy and streams each item to a callback, avoiding a
	/// full result list.
	/// </summary>
	internal interface IHierarchySchemaResourceReader
	{

		#region Methods: Public

		/// <summary>
		/// Reads hierarchical resources.
		/// </summary>
		/// <param name="resourceFilters">Resource filters.</param>
		/// <param name="resourceDataAction">Resource data action.</param>
		void ReadHierarchycalResources(ResourceFilters resourceFilters, Action<ResourceData> resourceDataAction);

		/// <summary>
		/// Reads plain resources.
		/// </summary>
		/// <param name="schemaHierarchyIds">Schema hierarchy identifiers.</param>
		/// <param name="includeResourcesFromPackageId">Package that resources are inclusive from.</param>
		/// <param name="resourceDataAction">Resource data action.</param>
		void ReadPlainResources(IEnumerable<Guid> schemaHierarchyIds, Guid includeResourcesFromPackageId,
			Action<ResourceData> resourceDataAction);

		#endregion

	}
}
