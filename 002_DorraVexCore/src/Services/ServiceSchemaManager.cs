namespace DorraVex.Core.Services
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Entities;

	#region Class: ServiceSchemaManager

	/// <summary>
	/// Manager of the web service schemas, kept as metadata in SysSchema; they have no source code.
	/// </summary>
	public class ServiceSchemaManager : SchemaManager<ServiceSchema>
	{

		#region Properties: Protected

		/// <inheritdoc />
		protected override string ItemTypeName => "Service";

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override string ItemCaption =>
			(string)new LocalizableString("DorraVex.Core", "ServiceSchemaManager.ItemCaption");

		/// <inheritdoc />
		public override string ResourceManagerName => "DorraVex.Core";

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override ServiceSchema InitializeDefSchema() {
			return new ServiceSchema(this);
		}

		/// <summary>
		/// Service schemas generate no sources: the collection is empty.
		/// </summary>
		protected override EntityCollection GetSchemaSources(ServiceSchema schema, Guid schemaId,
				UserConnection userConnection) {
			return SchemaCodeGenerator<ServiceSchema>.CreateSourcesEntityCollection(userConnection);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Service schemas have no code generator, see <see cref="GetSchemaSources"/>.
		/// </summary>
		public override SchemaCodeGenerator<ServiceSchema> GetGenerator(UserConnection userConnection) {
			throw new NotSupportedException();
		}

		#endregion

	}

	#endregion

}
