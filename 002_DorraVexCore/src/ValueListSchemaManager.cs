/*
 * Manages value list schemas in the DorraVex.Configuration namespace. New default schemas are
 * plain ValueListSchema instances, and code generation uses ValueListSchemaGenerator with the same
 * namespace.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;

	/// <summary>
	/// Менеджер схем справочников.
	/// </summary>
	public class ValueListSchemaManager : SchemaManager<ValueListSchema>
	{
		#region Constructors: Public

		public ValueListSchemaManager() {
			Namespace = "DorraVex.Configuration";
		}

		#endregion

		#region Properties: Protected

		protected override string ItemTypeName => "ValueList";

		#endregion

		#region Properties: Public

		public override string ItemCaption =>
			(string)new LocalizableString("DorraVex.Core", "ValueListSchemaManager.ItemCaption");

		public override string ResourceManagerName => "DorraVex.Core";

		#endregion

		#region Methods: Protected

		protected override ValueListSchema InitializeDefSchema() {
			return new ValueListSchema(this);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// The generator gets this manager's Namespace, so generated classes land in
		/// DorraVex.Configuration unless Namespace is changed.
		/// </summary>
		public override SchemaCodeGenerator<ValueListSchema> GetGenerator(UserConnection userConnection) {
			return new ValueListSchemaGenerator(userConnection, Namespace);
		}

		#endregion
	}
}
