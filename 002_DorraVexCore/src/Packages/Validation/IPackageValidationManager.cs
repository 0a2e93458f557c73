/*
 * Declares validating a source package storage against a target storage.
 */
namespace DorraVex.Core.Packages.Validation
{
	internal interface IPackageValidationManager
	{
		#region Methods: Public

		bool Validate(PackageStorage sourceStorage, PackageStorage targetStorage);

		#endregion
	}
}
