namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysExtServiceOperationRight

	/// <summary>
	/// Right of an administration unit on the operations of an external service.
	/// </summary>
	public class SysExtServiceOperationRight : SysBaseEntity
	{

		#region Fields: Private

		private SysAdminUnit _sysAdminUnit;

		#endregion

		#region Constructors: Public

		public SysExtServiceOperationRight(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysExtServiceOperationRight";
		}

		public SysExtServiceOperationRight(SysExtServiceOperationRight source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the administration unit.
		/// </summary>
		public Guid SysAdminUnitId {
			get => GetTypedColumnValue<Guid>("SysAdminUnitId");
			set {
				SetColumnValue("SysAdminUnitId", value);
				_sysAdminUnit = null;
			}
		}

		/// <summary>
		/// Administration unit.
		/// </summary>
		public SysAdminUnit SysAdminUnit {
			get => _sysAdminUnit ?? (_sysAdminUnit = LookupColumnEntities.GetEntity("SysAdminUnit") as SysAdminUnit);
		}

		/// <summary>
		/// Whether reading is allowed.
		/// </summary>
		public bool CanRead {
			get => GetTypedColumnValue<bool>("CanRead");
			set => SetColumnValue("CanRead", value);
		}

		/// <summary>
		/// Whether adding is allowed.
		/// </summary>
		public bool CanAppend {
			get => GetTypedColumnValue<bool>("CanAppend");
			set => SetColumnValue("CanAppend", value);
		}

		/// <summary>
		/// Whether changing is allowed.
		/// </summary>
		public bool CanEdit {
			get => GetTypedColumnValue<bool>("CanEdit");
			set => SetColumnValue("CanEdit", value);
		}

		/// <summary>
		/// Whether deleting is allowed.
		/// </summary>
		public bool CanDelete {
			get => GetTypedColumnValue<bool>("CanDelete");
			set => SetColumnValue("CanDelete", value);
		}

		/// <summary>
		/// Position.
		/// </summary>
		public int Position {
			get => GetTypedColumnValue<int>("Position");
			set => SetColumnValue("Position", value);
		}

		/// <summary>
		/// Identifier of the external service.
		/// </summary>
		public Guid SubjectSchemaUId {
			get => GetTypedColumnValue<Guid>("SubjectSchemaUId");
			set => SetColumnValue("SubjectSchemaUId", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysExtServiceOperationRight(this);
		}

		#endregion

	}

	#endregion

}
