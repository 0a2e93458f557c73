/*
 * Declares saving package resources and exposing the storage's item errors.
 */
namespace DorraVex.Core.Packages
{
	internal interface IPackageResourcesStorage
	{
		#region Properties: Public

		PackageStorageItemErrors ItemErrors { get; }

		#endregion

		#region Methods: Public

		void Save();

		#endregion
	}
}
