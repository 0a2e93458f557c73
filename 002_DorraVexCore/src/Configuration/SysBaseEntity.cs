namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysBaseEntity

	/// <summary>
	/// Base record of the system schemas: the Id column and the columns that stamp who created and
	/// last changed the record and when. Its schemas are kept by the system entity schema manager.
	/// </summary>
	public class SysBaseEntity : DorraVex.Core.Entities.Entity
	{

		#region Fields: Private

		private Contact _createdBy;
		private Contact _modifiedBy;

		#endregion

		#region Constructors: Public

		public SysBaseEntity(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysBaseEntity";
			EntitySchemaManagerName = "SystemEntitySchemaManager";
		}

		public SysBaseEntity(SysBaseEntity source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Record identifier.
		/// </summary>
		public Guid Id {
			get => GetTypedColumnValue<Guid>("Id");
			set => SetColumnValue("Id", value);
		}

		/// <summary>
		/// Creation date.
		/// </summary>
		public DateTime CreatedOn {
			get => GetTypedColumnValue<DateTime>("CreatedOn");
			set => SetColumnValue("CreatedOn", value);
		}

		/// <summary>
		/// Identifier of the contact that created the record.
		/// </summary>
		public Guid CreatedById {
			get => GetTypedColumnValue<Guid>("CreatedById");
			set {
				SetColumnValue("CreatedById", value);
				_createdBy = null;
			}
		}

		/// <summary>
		/// Name of the contact that created the record.
		/// </summary>
		public string CreatedByName {
			get => GetTypedColumnValue<string>("CreatedByName");
			set {
				SetColumnValue("CreatedByName", value);
				if (_createdBy != null) {
					_createdBy.Name = value;
				}
			}
		}

		/// <summary>
		/// Contact that created the record.
		/// </summary>
		public Contact CreatedBy {
			get => _createdBy ?? (_createdBy = LookupColumnEntities.GetEntity("CreatedBy") as Contact);
		}

		/// <summary>
		/// Date of the last change.
		/// </summary>
		public DateTime ModifiedOn {
			get => GetTypedColumnValue<DateTime>("ModifiedOn");
			set => SetColumnValue("ModifiedOn", value);
		}

		/// <summary>
		/// Identifier of the contact that changed the record last.
		/// </summary>
		public Guid ModifiedById {
			get => GetTypedColumnValue<Guid>("ModifiedById");
			set {
				SetColumnValue("ModifiedById", value);
				_modifiedBy = null;
			}
		}

		/// <summary>
		/// Name of the contact that changed the record last.
		/// </summary>
		public string ModifiedByName {
			get => GetTypedColumnValue<string>("ModifiedByName");
			set {
				SetColumnValue("ModifiedByName", value);
				if (_modifiedBy != null) {
					_modifiedBy.Name = value;
				}
			}
		}

		/// <summary>
		/// Contact that changed the record last.
		/// </summary>
		public Contact ModifiedBy {
			get => _modifiedBy ?? (_modifiedBy = LookupColumnEntities.GetEntity("ModifiedBy") as Contact);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysBaseEntity(this);
		}

		#endregion

	}

	#endregion

}
