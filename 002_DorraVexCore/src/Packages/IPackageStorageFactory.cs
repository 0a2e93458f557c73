/*
 * Declares creating package storages from a directory and source repository URI, a directory
 * alone, no arguments, or one package's UId.
 */
namespace DorraVex.Core.Packages
{
    using System;

    internal interface IPackageStorageFactory
    {
        #region Methods: Public

        PackageStorage Create(string storageDirectory, string sourceRepositoryUri);

        PackageStorage Create(string storageDirectory);

        PackageStorage Create();

		PackageStorage CreateSinglePackageStorage(Guid packageUId);

		#endregion
	}
}
