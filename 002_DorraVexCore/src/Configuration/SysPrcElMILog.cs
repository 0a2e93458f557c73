namespace DorraVex.Core.Configuration
{

	#region Class: SysPrcElMILog

	/// <summary>
	/// Log record of a multi-instance process element. Its schema is kept by the entity schema
	/// manager of the configuration.
	/// </summary>
	public class SysPrcElMILog : SysBaseEntity
	{

		#region Constructors: Public

		public SysPrcElMILog(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysPrcElMILog";
			EntitySchemaManagerName = "EntitySchemaManager";
		}

		public SysPrcElMILog(SysPrcElMILog source)
			: base(source) {
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysPrcElMILog(this);
		}

		#endregion

	}

	#endregion

}
