namespace DorraVex.Core.Entities
{
	using DorraVex.Core.CodeGeneration;

	#region Interface: IEntityBackReferencePropertiesGenerator

	/// <summary>
	/// Generator of the sources of the back reference properties of entity schemas.
	/// </summary>
	internal interface IEntityBackReferencePropertiesGenerator
	{

		#region Methods: Public

		/// <summary>
		/// Generates the sources of the back reference properties of the schema.
		/// </summary>
		EntityCollection GenerateSources(SchemaCodeGeneratorResource<EntitySchema> resource);

		#endregion

	}

	#endregion

}
