/*
 * Schema definition for SysRepositoryUser records. It fixes the schema identity, appends four
 * columns after the inherited ones and builds SysRepositoryUser entities. Each column comes from
 * its own virtual factory, so a derived schema can replace one column while InitializeColumns
 * keeps the order: repository, user, login, password. Both lookup columns are indexed and resolve
 * through the system schema manager. Every column records this schema's own UId as the schema that
 * created it and last modified it.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysRepositoryUserSchema

	/// <exclude/>
	public class SysRepositoryUserSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysRepositoryUserSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysRepositoryUserSchema(SysRepositoryUserSchema source)
			: base(source) {
		}

		public SysRepositoryUserSchema(SysRepositoryUserSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// These values are set after the base call, so they replace whatever the base
			// assigned. This UId is repeated as CreatedInSchemaUId and ModifiedInSchemaUId on
			// every column below.
			UId = new Guid("FDC5E370-B9BF-4A5B-9BEF-68A57F56B711");
			Name = "SysRepositoryUser";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			// Inherited columns are added first, so these four follow them in the column list.
			base.InitializeColumns();
			Columns.Add(CreateSysRepositoryColumn());
			Columns.Add(CreateSysAdminUnitColumn());
			Columns.Add(CreateLoginColumn());
			Columns.Add(CreatePasswordColumn());
		}

		protected virtual EntitySchemaColumn CreateSysRepositoryColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("7B8D899E-40BF-4430-9665-908F653ACF41"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("4d916f32-11c1-5ec2-b342-bc73b92fdbf5"),
				Name = "SysRepository",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("FDC5E370-B9BF-4A5B-9BEF-68A57F56B711"),
				ModifiedInSchemaUId = new Guid("FDC5E370-B9BF-4A5B-9BEF-68A57F56B711"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			// The referenced schema UId is the same one that the LockedBy column in
			// SysSchemaSchema points to.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("ec0c2015-e2f6-577b-a7d5-ed655525b644"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("FDC5E370-B9BF-4A5B-9BEF-68A57F56B711"),
				ModifiedInSchemaUId = new Guid("FDC5E370-B9BF-4A5B-9BEF-68A57F56B711"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateLoginColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("9d32d1c1-4efe-5eaf-844a-5527dd9bede7"),
				Name = "Login",
				CreatedInSchemaUId = new Guid("FDC5E370-B9BF-4A5B-9BEF-68A57F56B711"),
				ModifiedInSchemaUId = new Guid("FDC5E370-B9BF-4A5B-9BEF-68A57F56B711"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePasswordColumn() {
			// Password is declared with the SecureText value type, while Login uses plain
			// MediumText.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("SecureText")) {
				UId = new Guid("1d7ed4c7-5e27-5b70-a643-28caef44ace2"),
				Name = "Password",
				CreatedInSchemaUId = new Guid("FDC5E370-B9BF-4A5B-9BEF-68A57F56B711"),
				ModifiedInSchemaUId = new Guid("FDC5E370-B9BF-4A5B-9BEF-68A57F56B711"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysRepositoryUser, so callers get its named properties instead of a
		/// bare Entity.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysRepositoryUser(userConnection);
		}

		public override object Clone() {
			return new SysRepositoryUserSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Passes true for isShallowClone, whereas Clone above uses the single-argument copy
			// constructor.
			return new SysRepositoryUserSchema(this, true);
		}

		#endregion

	}

	#endregion

}
