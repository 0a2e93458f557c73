/*
 * Declares streams for a package's schema data, its filter, and its localizations for one data
 * descriptor.
 */
namespace DorraVex.Core.Packages
{
    using System.Collections.Generic;
    using System.IO;

    public interface IPackageDataProvider
    {
        #region Methods :Public

        Stream GetPackageSchemaData(Package package, PackageSchemaDataDescriptor dataDescriptor);

        Stream GetPackageSchemaDataFilter(Package package, PackageSchemaDataDescriptor dataDescriptor);

        /// <summary>
        /// Localizations come back as a dictionary of streams keyed by string.
        /// </summary>
        Dictionary<string, Stream> GetPackageSchemaDataLocalization(
            Package package,
            PackageSchemaDataDescriptor dataDescriptor);

        #endregion
    }
}
