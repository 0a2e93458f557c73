/*
 * Entity for a folder of system settings; it adds no columns of its own, only binding to the
 * SysSettingsFolder schema and cloning through its copy constructor.
 */
namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysSettingsFolder

	/// <summary>
	/// Folder of system settings.
	/// </summary>
	public class SysSettingsFolder : SysBaseFolder
	{

		#region Constructors: Public

		public SysSettingsFolder(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysSettingsFolder";
		}

		public SysSettingsFolder(SysSettingsFolder source)
			: base(source) {
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysSettingsFolder(this);
		}

		#endregion

	}

	#endregion

}
