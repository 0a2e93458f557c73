/*
 * Declares importing raw reference assembly bytes under a file name into one package.
 */
namespace DorraVex.Core.Packages
{
    using System;

    internal interface IPackageReferenceAssemblyImporter
    {
        #region Methods: Public

        void ImportReferenceAssembly(Guid packageUId, string fileName, byte[] assemblyData);

        #endregion Methods: Public
    }
}
