namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysEntitySchemaReference

	/// <summary>
	/// Reference of an entity schema column to another schema.
	/// </summary>
	public class SysEntitySchemaReference : SysBaseEntity
	{

		#region Fields: Private

		private SysSchema _sysSchema;
		private SysSchema _referenceSchema;

		#endregion

		#region Constructors: Public

		public SysEntitySchemaReference(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysEntitySchemaReference";
		}

		public SysEntitySchemaReference(SysEntitySchemaReference source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the schema that holds the column.
		/// </summary>
		public Guid SysSchemaId {
			get => GetTypedColumnValue<Guid>("SysSchemaId");
			set {
				SetColumnValue("SysSchemaId", value);
				_sysSchema = null;
			}
		}

		/// <summary>
		/// Schema that holds the column.
		/// </summary>
		public SysSchema SysSchema {
			get => _sysSchema ?? (_sysSchema = LookupColumnEntities.GetEntity("SysSchema") as SysSchema);
		}

		/// <summary>
		/// Identifier of the column.
		/// </summary>
		public Guid ColumnUId {
			get => GetTypedColumnValue<Guid>("ColumnUId");
			set => SetColumnValue("ColumnUId", value);
		}

		/// <summary>
		/// Name of the column.
		/// </summary>
		public string ColumnName {
			get => GetTypedColumnValue<string>("ColumnName");
			set => SetColumnValue("ColumnName", value);
		}

		/// <summary>
		/// Caption of the column.
		/// </summary>
		public string ColumnCaption {
			get => GetTypedColumnValue<string>("ColumnCaption");
			set => SetColumnValue("ColumnCaption", value);
		}

		/// <summary>
		/// Usage type of the column.
		/// </summary>
		public SysEntitySchemaReferenceUsageType UsageType {
			get => GetTypedColumnValue<SysEntitySchemaReferenceUsageType>("UsageType");
			set => SetColumnValue("UsageType", value);
		}

		/// <summary>
		/// Identifier of the referenced schema.
		/// </summary>
		public Guid ReferenceSchemaId {
			get => GetTypedColumnValue<Guid>("ReferenceSchemaId");
			set {
				SetColumnValue("ReferenceSchemaId", value);
				_referenceSchema = null;
			}
		}

		/// <summary>
		/// Referenced schema.
		/// </summary>
		public SysSchema ReferenceSchema {
			get => _referenceSchema ?? (_referenceSchema = LookupColumnEntities.GetEntity("ReferenceSchema") as SysSchema);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysEntitySchemaReference(this);
		}

		#endregion

	}

	#endregion

}
