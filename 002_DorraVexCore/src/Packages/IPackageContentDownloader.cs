/*
 * Declares downloading package content (assemblies, sources and OData sources), either for one
 * package into a given path or for several packages without a path. Events are raised before and
 * after each item's download.
 */
namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides methods for getting binary content of specified package. 
    /// </summary>
    internal interface IPackageContentDownloader
    {
        #region Events : Public

        event EventHandler<ItemDownloadedEventArgs> ItemDownloaded;

        event EventHandler<BeforeItemDownloadEventArgs> BeforeItemDownload;

        #endregion Events : Public

        #region Methods : Public

        IEnumerable<string> DownloadAssemblies(Package package, string downloadPath);

        /// <summary>
        /// The parameter named package is a sequence of packages.
        /// </summary>
        IEnumerable<string> DownloadAssemblies(IEnumerable<Package> package);

        IEnumerable<string> DownloadSources(Package package, string downloadPath);

        IEnumerable<string> DownloadSources(IEnumerable<Package> packages);

        /// <summary>
        /// Handles one named source whose content the caller supplies, returning a single string.
        /// </summary>
        string DownloadSource(Package package, string downloadPath, string sourceName, string sourceContent);

        IEnumerable<string> DownloadODataSources(Package package, string downloadPath);

        #endregion Methods : Public
    }
}
