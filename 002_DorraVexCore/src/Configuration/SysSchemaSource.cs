namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysSchemaSource

	/// <summary>
	/// Source code generated for a schema.
	/// </summary>
	public class SysSchemaSource : SysBaseEntity
	{

		#region Fields: Private

		private SysSchema _sysSchema;

		#endregion

		#region Constructors: Public

		public SysSchemaSource(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysSchemaSource";
		}

		public SysSchemaSource(SysSchemaSource source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the schema.
		/// </summary>
		public Guid SysSchemaId {
			get => GetTypedColumnValue<Guid>("SysSchemaId");
			set {
				SetColumnValue("SysSchemaId", value);
				_sysSchema = null;
			}
		}

		/// <summary>
		/// Schema.
		/// </summary>
		public SysSchema SysSchema {
			get => _sysSchema ?? (_sysSchema = LookupColumnEntities.GetEntity("SysSchema") as SysSchema);
		}

		/// <summary>
		/// Name of the source.
		/// </summary>
		public string Name {
			get => GetTypedColumnValue<string>("Name");
			set => SetColumnValue("Name", value);
		}

		/// <summary>
		/// Source code.
		/// </summary>
		public Stream Source {
			get => GetStreamValue("Source");
			set => SetStreamValue("Source", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysSchemaSource(this);
		}

		#endregion

	}

	#endregion

}
