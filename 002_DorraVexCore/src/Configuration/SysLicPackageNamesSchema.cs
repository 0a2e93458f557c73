/*
 * Describes the SysLicPackageNames schema: two MediumText columns, OldPackageName and
 * NewPackageName, with no lookup to any other schema, so each row relates two package names only
 * as text. Rows are plain Entity objects bound to this schema, and the clone methods rebuild it
 * through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysLicPackageNamesSchema

	/// <summary>
	/// Schema of the old and new names of licensed packages (SysLicPackageNames table).
	/// </summary>
	public class SysLicPackageNamesSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysLicPackageNamesSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysLicPackageNamesSchema(SysLicPackageNamesSchema source)
			: base(source) {
		}

		public SysLicPackageNamesSchema(SysLicPackageNamesSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("892F3DF4-A8B5-4751-B518-5D3859FE95F0");
			Name = "SysLicPackageNames";
			// This UId also stamps CreatedInSchemaUId and ModifiedInSchemaUId on both columns
			// below.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Old name first, then new name, after the base columns; both are plain text, so
			// nothing here checks that either name matches an existing package.
			Columns.Add(CreateOldPackageNameColumn());
			Columns.Add(CreateNewPackageNameColumn());
		}

		protected virtual EntitySchemaColumn CreateOldPackageNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("5c0fea76-91f0-5a57-bc6b-cf045e871002"),
				Name = "OldPackageName",
				CreatedInSchemaUId = new Guid("892F3DF4-A8B5-4751-B518-5D3859FE95F0"),
				ModifiedInSchemaUId = new Guid("892F3DF4-A8B5-4751-B518-5D3859FE95F0"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateNewPackageNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("69ded00f-7da4-5627-9554-ab4073cf9353"),
				Name = "NewPackageName",
				CreatedInSchemaUId = new Guid("892F3DF4-A8B5-4751-B518-5D3859FE95F0"),
				ModifiedInSchemaUId = new Guid("892F3DF4-A8B5-4751-B518-5D3859FE95F0"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// No typed class; values are reached through the generic Entity column accessors.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysLicPackageNamesSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysLicPackageNamesSchema(this, true);
		}

		#endregion

	}

	#endregion

}
