namespace DorraVex.Core.Packages
{
	/// <summary>
	/// Package locker contract.
	/// </summary>
	internal interface IPackageLocker
	{
		#region Methods : Package	

		/// <summary>
		/// Tries to lock package.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="message">Error explaining message if error occured.</param>
		/// <returns>True if success, oterwise - false.</returns>
		bool TryLockPackage(string packageName, out string message);

		/// <summary>
		/// Unlocks package.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		void UnlockPackage(string packageName);

		#endregion
	}
}
