/*
 * Defines the SysSettingsReferenceSchema table, which pairs a system setting with the UId of an
 * entity schema. SysSettingsReferenceSchemaCollection reads ReferenceSchemaUId rows for one
 * setting and turns each into a SysSettingsReferenceSchema that resolves the schema lazily. The
 * column names here must therefore stay in step with the names that query uses.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSettingsReferenceSchemaSchema

	/// <summary>
	/// Schema of the entity schemas that system settings refer to (SysSettingsReferenceSchema table).
	/// </summary>
	public class SysSettingsReferenceSchemaSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSettingsReferenceSchemaSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSettingsReferenceSchemaSchema(SysSettingsReferenceSchemaSchema source)
			: base(source) {
		}

		public SysSettingsReferenceSchemaSchema(SysSettingsReferenceSchemaSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Repeated as CreatedInSchemaUId and ModifiedInSchemaUId in both column definitions.
			UId = new Guid("CB9C80D1-1CD0-4F7A-989C-7E299D57244D");
			Name = "SysSettingsReferenceSchema";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysSettingsColumn());
			Columns.Add(CreateReferenceSchemaUIdColumn());
		}

		/// <summary>
		/// Lookup to the SysSettings schema's UId; the collection's query filters rows per setting
		/// by this link.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSettingsColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("2c16367e-cbac-54d0-870c-44a9547e6768"),
				Name = "SysSettings",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("CB9C80D1-1CD0-4F7A-989C-7E299D57244D"),
				ModifiedInSchemaUId = new Guid("CB9C80D1-1CD0-4F7A-989C-7E299D57244D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Stores a schema UId as a plain Guid rather than a lookup. SysSettingsReferenceSchema
		/// resolves it later through EntitySchemaManager.GetInstanceByUId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateReferenceSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("38e91258-bcca-5557-8a46-e031a43da2f1"),
				Name = "ReferenceSchemaUId",
				CreatedInSchemaUId = new Guid("CB9C80D1-1CD0-4F7A-989C-7E299D57244D"),
				ModifiedInSchemaUId = new Guid("CB9C80D1-1CD0-4F7A-989C-7E299D57244D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Produces a generic Entity bound to this schema, so its columns are accessed by name.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysSettingsReferenceSchemaSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSettingsReferenceSchemaSchema(this, true);
		}

		#endregion

	}

	#endregion

}
