namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysSchemaContent

	/// <summary>
	/// Content of a schema of a given kind.
	/// </summary>
	public class SysSchemaContent : SysBaseEntity
	{

		#region Fields: Private

		private SysSchema _sysSchema;

		#endregion

		#region Constructors: Public

		public SysSchemaContent(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysSchemaContent";
		}

		public SysSchemaContent(SysSchemaContent source)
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
		/// Kind of the content.
		/// </summary>
		public int ContentType {
			get => GetTypedColumnValue<int>("ContentType");
			set => SetColumnValue("ContentType", value);
		}

		/// <summary>
		/// Content.
		/// </summary>
		public Stream Content {
			get => GetStreamValue("Content");
			set => SetStreamValue("Content", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysSchemaContent(this);
		}

		#endregion

	}

	#endregion

}
