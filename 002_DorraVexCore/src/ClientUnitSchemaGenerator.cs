/*
 * Plugs client unit schemas into the shared code-generation pipeline without producing code: the
 * hooks for usings and the class body do nothing. GenerateSources returns a new entity collection
 * over the schema-source table, and nothing is added to it. ClientUnitSchemaManager hands out this
 * generator from GetGenerator.
 */
namespace DorraVex.Core
{
	using System.Collections.ObjectModel;
	using DorraVex.Core.CodeGeneration;

	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;


	///<summary>Генератор кода для клиентского юнита.</summary>
	public class ClientUnitSchemaGenerator : SchemaCodeGenerator<ClientUnitSchema>
	{
		#region Constructors: Public

		///<inheritdoc/>
		public ClientUnitSchemaGenerator(UserConnection userConnection, string namespaceName)
			: base(userConnection, namespaceName)
		{ }

		#endregion

		#region Methods: Protected

		///<inheritdoc/>
		protected override void SpecifyCommonUsingCollection(Collection<string> commonUsingCollection,
			ClientUnitSchema schema)
		{
		}

		///<inheritdoc />
		protected override void WriteSchemaClassBody(GeneratorContext context,
			SchemaCodeGeneratorResource<ClientUnitSchema> resource, GeneratorTokenVisibility sourceVisibility)
		{
		}

		#endregion

		#region Methods: Public

		///<inheritdoc/>
		public override EntityCollection GenerateSources(SchemaCodeGeneratorResource<ClientUnitSchema> resource)
		{
			// The entity schema comes from the caller's entity schema manager, so the returned
			// collection is typed for schema-source rows while holding none.
			SysSchemaSourceSchema sysSchemaSourceSchema = new SysSchemaSourceSchema(UserConnection.EntitySchemaManager);
			return new EntityCollection(UserConnection, sysSchemaSourceSchema);
		}

		#endregion
	}
}
