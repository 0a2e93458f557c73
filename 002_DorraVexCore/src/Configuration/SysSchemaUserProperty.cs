/*
 * Stores a named text value attached to a schema. It reads and writes through the base entity's
 * column accessors, under the schema name that the constructor sets. The related schema entity is
 * loaded lazily and cached until the identifier changes.
 */
namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysSchemaUserProperty

	/// <summary>
	/// User property of a schema.
	/// </summary>
	public class SysSchemaUserProperty : SysBaseEntity
	{

		#region Fields: Private

		/// <summary>
		/// Cache of the looked-up schema entity. Null means it is not loaded yet or a new
		/// SysSchemaId has invalidated it.
		/// </summary>
		private SysSchema _sysSchema;

		#endregion

		#region Constructors: Public

		public SysSchemaUserProperty(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysSchemaUserProperty";
		}

		public SysSchemaUserProperty(SysSchemaUserProperty source)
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
				// Drops the cached schema so the next SysSchema read reloads it for the new
				// identifier.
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
		/// Name.
		/// </summary>
		public string Name {
			get => GetTypedColumnValue<string>("Name");
			set => SetColumnValue("Name", value);
		}

		/// <summary>
		/// Value.
		/// </summary>
		public string Value {
			get => GetTypedColumnValue<string>("Value");
			set => SetColumnValue("Value", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysSchemaUserProperty(this);
		}

		#endregion

	}

	#endregion

}
