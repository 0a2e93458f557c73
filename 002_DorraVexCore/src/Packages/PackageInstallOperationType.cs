namespace DorraVex.Core.Packages
{
	/// <summary>
	/// Represents the operation over an entity data.
	/// </summary>
	public enum PackageInstallOperationType
	{
		/// <summary>
		/// Operation ends with installation the entity.
		/// </summary>
		SchemaData,

		/// <summary>
		/// Operation ends with installation the LookupSchemaData.
		/// </summary>
		LookupSchemaData,

		/// <summary>
		/// Operation ends with installation DB-structure of the schema. 
		/// </summary>
		SchemaDBStructure,

		/// <summary>
		/// Operation ends with changing data associated with schema.
		/// </summary>
		SchemaAssociatedData,

		/// <summary>
		/// Operation ends with executing sql script of the schema.
		/// </summary>
		SqlScript,

		/// <summary>
		/// Operation ends with generation of schema sources.
		/// </summary>
		GenerateSchemaSources
	}
}
