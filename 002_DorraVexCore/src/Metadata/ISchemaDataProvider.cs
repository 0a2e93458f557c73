namespace DorraVex.Core.Metadata
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Reads schema metadata and schema content of a workspace.
	/// </summary>
	internal interface ISchemaDataProvider
	{

		#region Methods: Public

		/// <summary>
		/// Gets available list of metadata fields.
		/// </summary>
		/// <param name="workspaceId">Workspace identifier.</param>
		IEnumerable<SchemaMetadataConfig> GetMetadataConfigs(Guid workspaceId);

		/// <summary>
		/// Gets the schema content configurations grouped by schema identifier.
		/// </summary>
		/// <param name="workspaceId">Workspace identifier.</param>
		IDictionary<Guid, IList<SchemaContentConfig>> GetContentConfigs(Guid workspaceId);

		#endregion

	}
}
