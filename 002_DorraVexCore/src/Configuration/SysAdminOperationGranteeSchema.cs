namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysAdminOperationGranteeSchema

	/// <exclude/>
	public class SysAdminOperationGranteeSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		/// <summary>
		/// Used by the schema manager; the two copy constructors below back Clone and CloneShallow.
		/// </summary>
		public SysAdminOperationGranteeSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysAdminOperationGranteeSchema(SysAdminOperationGranteeSchema source)
			: base(source) {
		}

		public SysAdminOperationGranteeSchema(SysAdminOperationGranteeSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			// Runs first so the UId, Name and parent set below are the values left in place.
			base.InitializeProperties();
			// Each column below repeats this UId as its CreatedInSchemaUId and
			// ModifiedInSchemaUId, so change them together.
			UId = new Guid("3987BDC6-38BB-4B41-BCF7-90BB3995117A");
			Name = "SysAdminOperationGrantee";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			// Base columns are added first; the four below follow in this order.
			base.InitializeColumns();
			Columns.Add(CreateSysAdminOperationColumn());
			Columns.Add(CreateSysAdminUnitColumn());
			Columns.Add(CreateCanExecuteColumn());
			Columns.Add(CreatePositionColumn());
		}

		/// <summary>
		/// References C8FD2FD0-1F44-48C7-84E4-045250B9A638, the UId that SysAdminOperationSchema
		/// sets for itself.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminOperationColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("C8FD2FD0-1F44-48C7-84E4-045250B9A638"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("3d4d2802-ce6e-54ce-8da2-9f737aec89ed"),
				Name = "SysAdminOperation",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("3987BDC6-38BB-4B41-BCF7-90BB3995117A"),
				ModifiedInSchemaUId = new Guid("3987BDC6-38BB-4B41-BCF7-90BB3995117A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// References the UId that SysAdminUnitSchema sets for itself, and is indexed like the
		/// operation column.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("8be481ea-f66e-5d7b-a445-b5f183c439fa"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("3987BDC6-38BB-4B41-BCF7-90BB3995117A"),
				ModifiedInSchemaUId = new Guid("3987BDC6-38BB-4B41-BCF7-90BB3995117A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateCanExecuteColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("8d43bba1-be84-500b-8c4f-63efebab731c"),
				Name = "CanExecute",
				CreatedInSchemaUId = new Guid("3987BDC6-38BB-4B41-BCF7-90BB3995117A"),
				ModifiedInSchemaUId = new Guid("3987BDC6-38BB-4B41-BCF7-90BB3995117A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// No default value is declared here, unlike the Position column of
		/// SysBaseSchemaOperationRightSchema, which defaults to 0.
		/// </summary>
		protected virtual EntitySchemaColumn CreatePositionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("37d0bc51-1c22-5379-9e13-f72e5e398a96"),
				Name = "Position",
				CreatedInSchemaUId = new Guid("3987BDC6-38BB-4B41-BCF7-90BB3995117A"),
				ModifiedInSchemaUId = new Guid("3987BDC6-38BB-4B41-BCF7-90BB3995117A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysAdminOperationGrantee(userConnection);
		}

		public override object Clone() {
			return new SysAdminOperationGranteeSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysAdminOperationGranteeSchema(this, true);
		}

		#endregion

	}

	#endregion

}
