namespace DorraVex.Core
{
	using DorraVex.Core.Packages;

	/// <summary>
	/// Determine which implementation to use depending on the storage type of the package file: 
	/// file system or database.
	/// </summary>
	internal class EditablePackageDeterminerFactory : IEditablePackageDeterminerFactory
	{
		/// <summary>
		/// The connection is kept and passed to every determiner this factory creates.
		/// </summary>
		public EditablePackageDeterminerFactory(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		private readonly UserConnection _userConnection;

		/// <summary>
		/// Get or create an instance for determining the editability of a file by path.
		/// </summary>
		/// <returns>The instance of determining the editability of a file by path.</returns>
		public IEditablePackageDeterminer GetDeterminer() {
			// The setting is read on every call, and a new determiner is created each time, so a
			// change to the setting takes effect on the next call.
			return GlobalAppSettings.IsFileDesignModeEnabled
				? new PackageFileSystemDeterminer(_userConnection)
				: new PackageDBDeterminer(_userConnection) as IEditablePackageDeterminer;
		}
	}
}
