/*
 * Declares the SysClientUnitSchemaSource schema, which adds only an indexed SysSchema lookup after
 * the inherited columns. Its identity and parent are fixed Guids assigned after the base
 * initialization. CreateEntity returns a generic Entity bound to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysClientUnitSchemaSourceSchema

	/// <summary>
	/// Schema of the sources of client unit schemas (SysClientUnitSchemaSource table).
	/// </summary>
	public class SysClientUnitSchemaSourceSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysClientUnitSchemaSourceSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysClientUnitSchemaSourceSchema(SysClientUnitSchemaSourceSchema source)
			: base(source) {
		}

		public SysClientUnitSchemaSourceSchema(SysClientUnitSchemaSourceSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("44bfe0c6-8ca0-4bf6-a328-f6bcd2245fe9");
			Name = "SysClientUnitSchemaSource";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysSchemaColumn());
		}

		/// <summary>
		/// References the same schema UId as the SysSchema column of
		/// SysClientUnitSchemaDependencySchema but has its own column UId. The created and modified
		/// UIds equal this schema's own UId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("4d81027a-8424-5e03-9934-a5b03c57c607"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("44bfe0c6-8ca0-4bf6-a328-f6bcd2245fe9"),
				ModifiedInSchemaUId = new Guid("44bfe0c6-8ca0-4bf6-a328-f6bcd2245fe9"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// No typed entity class exists here, so callers receive a plain Entity. The clone methods
		/// below return this exact type.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysClientUnitSchemaSourceSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysClientUnitSchemaSourceSchema(this, true);
		}

		#endregion

	}

	#endregion

}
