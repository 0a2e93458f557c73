namespace DorraVex.Core.Packages
{
    using DorraVex.Core.Process;

    /// <summary>
    /// Builds a diagram of the packages as a process schema.
    /// </summary>
    internal interface IPackageStorageDiagramUtilities
    {
        #region Methods: Public

        /// <summary>
        /// Return's package process of create metadata diagram.
        /// </summary>
        /// <returns>Process schema instance.</returns>
        ProcessSchema GetPackagesProcess();

        #endregion Methods: Public
    }
}
