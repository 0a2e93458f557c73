namespace DorraVex.Core.Packages
{
    using System;

	/// <summary>
	/// Interface for loader of packages information from db.
	/// </summary>
	internal interface IPackageDBInfoLoader
    {
        #region Methods: Public

        /// <summary>
        /// Loads info about packages from  database.
        /// </summary>
        void Load(Action<PackageDBInfo> action);

        #endregion Methods: Public
    }
}
