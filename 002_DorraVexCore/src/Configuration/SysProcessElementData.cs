namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysProcessElementData

	/// <summary>
	/// Stored properties of an element of a running process.
	/// </summary>
	public class SysProcessElementData : SysBaseEntity
	{

		#region Fields: Private

		private SysProcessData _sysProcess;

		#endregion

		#region Constructors: Public

		public SysProcessElementData(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysProcessElementData";
		}

		public SysProcessElementData(SysProcessElementData source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the process.
		/// </summary>
		public Guid SysProcessId {
			get => GetTypedColumnValue<Guid>("SysProcessId");
			set {
				SetColumnValue("SysProcessId", value);
				_sysProcess = null;
			}
		}

		/// <summary>
		/// Process.
		/// </summary>
		public SysProcessData SysProcess {
			get => _sysProcess ?? (_sysProcess = LookupColumnEntities.GetEntity("SysProcess") as SysProcessData);
		}

		/// <summary>
		/// Properties of the element.
		/// </summary>
		public Stream PropertiesData {
			get => GetStreamValue("PropertiesData");
			set => SetStreamValue("PropertiesData", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysProcessElementData(this);
		}

		#endregion

	}

	#endregion

}
