namespace DorraVex.Core.Packages
{
	using DorraVex.Common;
	using DorraVex.Core.Configuration;

	#region Class: PackageFileSystemDeterminer

	/// <summary>
	/// Tells whether a package of the file design mode may be edited: the packages of the
	/// maintainer of the application are edited in their folders.
	/// </summary>
	internal class PackageFileSystemDeterminer : IEditablePackageDeterminer
	{

		#region Constants: Private

		private const string MaintainerSysSettingCode = "Maintainer";

		#endregion

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the determiner that reads the system settings through <paramref name="userConnection"/>.
		/// </summary>
		public PackageFileSystemDeterminer(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns true when the maintainer of <paramref name="package"/> is the maintainer of the
		/// application.
		/// </summary>
		public bool GetIsPackageEditable(Package package) {
			string maintainer = SysSettings.GetValue(_userConnection, MaintainerSysSettingCode, string.Empty);
			return !string.IsNullOrEmpty(maintainer) && package.Maintainer == maintainer;
		}

		#endregion

	}

	#endregion

}
