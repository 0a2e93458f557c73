namespace DorraVex.Core.Packages
{
	using System;

	/// <summary>
	/// Interface for composer PackageStorage.
	/// </summary>
	[Obsolete("7.15.3 | Interface is not in use and will be removed in upcoming builds")]
	public interface IPackageStorageComposer
	{
		#region Methods: Public

		/// <summary>
		/// Combines the storages with explicit options; the other overload instead sets whether the
		/// target is loaded first.
		/// </summary>
		void Compose(PackageStorage sourceStorage, PackageStorage targetStorage, ComposeOptions composeOptions);

		/// <summary>
		/// Combines source repository with target.
		/// </summary>
		/// <param name="sourceStorage">An instance of PackageStorage.</param>
		/// <param name="targetStorage">An instance of PackageStorage.</param>
		/// <param name="loadBeforeCompose">Indicates that target storage will be loaded before the compose. Default: true</param>
		void Compose(PackageStorage sourceStorage, PackageStorage targetStorage, bool loadBeforeCompose = true);

		#endregion
	}
}
