/*
 * Optional criteria for HierarchySchemaResourceReader, where unset members (null, empty or default
 * DateTime) add no condition. Empty returns a new instance on every access.
 */
namespace DorraVex.Core.ResourceProviders {
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	internal class ResourceFilters
	{

		#region Properties: Public

		public static ResourceFilters Empty => new ResourceFilters();
		public string SchemaName { get; set; }
		public string ResourceName { get; set; }
		public DateTime ModifiedFrom { get; set; }
		public LocalizableResourceType? ResourceType { get; set; }
		public IEnumerable<Guid> SchemaIds { get; set; }
		#endregion

	}
}
