/*
 * Defines the SysSettingsRights table, which maps a system setting code to the codes of the
 * operations granting read and read-write access. Unlike the grantor, reference schema and value
 * tables, it links to the setting by a text code rather than a lookup, and all three of its
 * columns are MediumText. CreateEntity returns the typed SysSettingsRights entity, whose property
 * accessors use these column names.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSettingsRightsSchema

	/// <exclude/>
	public class SysSettingsRightsSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSettingsRightsSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSettingsRightsSchema(SysSettingsRightsSchema source)
			: base(source) {
		}

		public SysSettingsRightsSchema(SysSettingsRightsSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// The UId is in lower case, which does not matter because Guid parsing ignores case.
			// Each column below repeats it as CreatedInSchemaUId and ModifiedInSchemaUId.
			UId = new Guid("5eb3ec0a-6c9b-493c-8b35-8c82d0fbe93c");
			Name = "SysSettingsRights";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Base columns come first; these three are added in this order from virtual factories
			// that a subclass may override.
			Columns.Add(CreateSysSettingsCodeColumn());
			Columns.Add(CreateReadOperationCodeColumn());
			Columns.Add(CreateReadWriteOperationCodeColumn());
		}

		/// <summary>
		/// Only the setting code column is indexed; the two operation code columns are not.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSettingsCodeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("ace696f8-8505-56ac-9dd7-2eb08bce4e38"),
				Name = "SysSettingsCode",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("5eb3ec0a-6c9b-493c-8b35-8c82d0fbe93c"),
				ModifiedInSchemaUId = new Guid("5eb3ec0a-6c9b-493c-8b35-8c82d0fbe93c"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateReadOperationCodeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("ba99485d-774a-5ba3-aa68-0f0f3877c7a2"),
				Name = "ReadOperationCode",
				CreatedInSchemaUId = new Guid("5eb3ec0a-6c9b-493c-8b35-8c82d0fbe93c"),
				ModifiedInSchemaUId = new Guid("5eb3ec0a-6c9b-493c-8b35-8c82d0fbe93c"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateReadWriteOperationCodeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("9b05d8d6-094c-543c-8d0f-c199f918038c"),
				Name = "ReadWriteOperationCode",
				CreatedInSchemaUId = new Guid("5eb3ec0a-6c9b-493c-8b35-8c82d0fbe93c"),
				ModifiedInSchemaUId = new Guid("5eb3ec0a-6c9b-493c-8b35-8c82d0fbe93c"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysSettingsRights entity, so code can use the SysSettingsCode,
		/// ReadOperationCode and ReadWriteOperationCode properties instead of column names.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysSettingsRights(userConnection);
		}

		public override object Clone() {
			return new SysSettingsRightsSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSettingsRightsSchema(this, true);
		}

		#endregion

	}

	#endregion

}
