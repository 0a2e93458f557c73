/*
 * Builds the SysLicUser entity schema, which pairs a licence package with a user.
 * InitializeProperties fixes its identity and parent, and InitializeColumns adds two indexed
 * lookups and a boolean after the inherited columns. CreateEntity returns a SysLicUser, whose
 * properties read and write these columns by name.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysLicUserSchema

	/// <exclude/>
	public class SysLicUserSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysLicUserSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysLicUserSchema(SysLicUserSchema source)
			: base(source) {
		}

		public SysLicUserSchema(SysLicUserSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("75AC6CA6-1EE2-434F-BE99-524B8DABC99F");
			Name = "SysLicUser";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// SysLicUser reads the values as SysLicPackageId, SysUserId and Active, and loads the
			// linked objects by the names SysLicPackage and SysUser. Renaming a column here needs
			// the same change in those strings.
			Columns.Add(CreateSysLicPackageColumn());
			Columns.Add(CreateSysUserColumn());
			Columns.Add(CreateActiveColumn());
		}

		protected virtual EntitySchemaColumn CreateSysLicPackageColumn() {
			// Same reference schema UId as the SysLicPackage column in SysLicSchema. SysLicUser
			// casts the loaded object to SysLicPackage.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("12ae23ec-1d64-5c05-9e75-a7dabb1b6119"),
				Name = "SysLicPackage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("75AC6CA6-1EE2-434F-BE99-524B8DABC99F"),
				ModifiedInSchemaUId = new Guid("75AC6CA6-1EE2-434F-BE99-524B8DABC99F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSysUserColumn() {
			// Indexed lookup whose loaded object SysLicUser casts to SysAdminUnit. If the cast
			// fails, the property yields null.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("f4338a81-f738-5aa0-b020-9dd8256970bb"),
				Name = "SysUser",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("75AC6CA6-1EE2-434F-BE99-524B8DABC99F"),
				ModifiedInSchemaUId = new Guid("75AC6CA6-1EE2-434F-BE99-524B8DABC99F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateActiveColumn() {
			// Boolean column exposed by SysLicUser as Active.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("0eb08788-a73d-570c-b174-0764fd198424"),
				Name = "Active",
				CreatedInSchemaUId = new Guid("75AC6CA6-1EE2-434F-BE99-524B8DABC99F"),
				ModifiedInSchemaUId = new Guid("75AC6CA6-1EE2-434F-BE99-524B8DABC99F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Returns the typed SysLicUser, so callers get its typed properties.
			return new SysLicUser(userConnection);
		}

		public override object Clone() {
			return new SysLicUserSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysLicUserSchema(this, true);
		}

		#endregion

	}

	#endregion

}
