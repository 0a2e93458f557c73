using System;
using System.Collections.Generic;

namespace DorraVex.Core.ResourceProviders
{
	/// <summary>
	/// Returns the identifiers of a schema's hierarchy, found either by UId or by name.
	/// </summary>
	internal interface ISchemaHierarchyReader
	{

		#region Methods: Public

		/// <summary>
		/// Reads schema hierarchy.
		/// </summary>
		/// <param name="schemaUId">Schema identifier.</param>
		/// <returns>Schema hierarchy.</returns>
		IEnumerable<Guid> ReadSchemaHierarchy(Guid schemaUId);

		/// <summary>
		/// Reads schema hierarchy.
		/// </summary>
		/// <param name="schemaName">Schema name.</param>
		/// <returns>Schema hierarchy.</returns>
		IEnumerable<Guid> ReadSchemaHierarchy(string schemaName);

		#endregion

	}
}
