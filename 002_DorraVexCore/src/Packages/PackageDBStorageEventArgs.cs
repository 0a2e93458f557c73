namespace DorraVex.Core.Packages
{
    using System;

    /// <summary>
    /// Represents arguments for package in data bucket event.
    /// </summary>
    public class PackageDBStorageEventArgs : EventArgs
    {
        /// <summary>
        /// The storage instance is kept as passed and cannot be replaced after construction.
        /// </summary>
        public PackageDBStorageEventArgs(PackageDBStorage dbStorage)
        {
            this.PackageDBStorage = dbStorage;
        }

        /// <summary>
        /// Instance of a package in data bucket.
        /// </summary>
        public PackageDBStorage PackageDBStorage { get; private set; }

    }
}
