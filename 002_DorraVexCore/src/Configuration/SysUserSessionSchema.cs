/*
 * Builds the SysUserSession schema, whose rows tie a user lookup to a session id, start and end
 * dates, an integer end method, the client address, agent text and an external access id. Columns
 * are appended after the inherited ones in the order listed in InitializeColumns, and each comes
 * from a virtual factory that a subclass can override. CreateEntity returns a plain Entity bound
 * to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysUserSessionSchema

	/// <summary>
	/// Schema of the sessions of users (SysUserSession table).
	/// </summary>
	public class SysUserSessionSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysUserSessionSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysUserSessionSchema(SysUserSessionSchema source)
			: base(source) {
		}

		public SysUserSessionSchema(SysUserSessionSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Each column below repeats this UId as CreatedInSchemaUId and ModifiedInSchemaUId, so
			// they must change together.
			UId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339");
			Name = "SysUserSession";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Eight columns are added after the inherited ones. A subclass that overrides one
			// factory method changes that column but keeps its place in this order.
			Columns.Add(CreateSysUserColumn());
			Columns.Add(CreateSessionIdColumn());
			Columns.Add(CreateSessionStartDateColumn());
			Columns.Add(CreateSessionEndDateColumn());
			Columns.Add(CreateSessionEndMethodColumn());
			Columns.Add(CreateClientIPColumn());
			Columns.Add(CreateAgentColumn());
			Columns.Add(CreateExternalAccessIdColumn());
		}

		/// <summary>
		/// SysUser points at the same referenced schema as SysUserInRole.SysUser and is indexed, so
		/// sessions can be found per user.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysUserColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("2d91c590-2dc6-5541-b1d7-da6471e06915"),
				Name = "SysUser",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				ModifiedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// SessionId is medium text rather than a Guid and is indexed, so sessions can be found by
		/// their id string; the schema does not mark it as unique.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSessionIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("5f5e83da-06ad-5d55-91fa-06be0c58c71f"),
				Name = "SessionId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				ModifiedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// SessionStartDate and SessionEndDate are separate DateTime columns, and this schema sets
		/// no rule linking the two.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSessionStartDateColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("6227f11d-db60-5269-860b-c3149e700106"),
				Name = "SessionStartDate",
				CreatedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				ModifiedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSessionEndDateColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("81c4c8d2-04e3-5548-9f63-7160d4a81dc1"),
				Name = "SessionEndDate",
				CreatedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				ModifiedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// SessionEndMethod is a bare integer with no lookup, so this schema does not define its
		/// codes.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSessionEndMethodColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("462965c9-6a54-56b0-abf9-f1d3c23ee2d3"),
				Name = "SessionEndMethod",
				CreatedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				ModifiedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// ClientIP is kept as medium text, and SysUserInfo reads a value of the same name as a
		/// string, so the address stays in text form rather than being parsed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateClientIPColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("72fcdcf5-aa12-5eed-9a1b-6e6f9c1d454f"),
				Name = "ClientIP",
				CreatedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				ModifiedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Agent uses the LongText type, unlike the MediumText of SessionId and ClientIP.
		/// </summary>
		protected virtual EntitySchemaColumn CreateAgentColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("LongText")) {
				UId = new Guid("4a9fa0c6-d67e-55db-993d-9bd56ea5ff99"),
				Name = "Agent",
				CreatedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				ModifiedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// ExternalAccessId is a Guid without a ReferenceSchemaUId, so this schema does not check
		/// it against any other table.
		/// </summary>
		protected virtual EntitySchemaColumn CreateExternalAccessIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("64bef8ee-8c65-5526-ba15-c5248aef7b2a"),
				Name = "ExternalAccessId",
				CreatedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				ModifiedInSchemaUId = new Guid("43e6cdb7-e6fd-4218-bd45-278a1ce03339"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Rows are plain Entity objects with Schema set to this instance, not a typed subclass.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysUserSessionSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysUserSessionSchema(this, true);
		}

		#endregion

	}

	#endregion

}
