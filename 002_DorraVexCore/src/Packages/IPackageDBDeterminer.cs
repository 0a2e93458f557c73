namespace DorraVex.Core.Packages
{
    using System;
    using DorraVex.Core.Entities;

    /// <summary>
    /// Decides the package's write rights and gives the uids of the packages where user changes go.
    /// </summary>
    internal interface IPackageDBDeterminer
    {
        #region Methods: Public

        /// <summary>
        /// Определяет перезаписываемость пакета.
        /// </summary>
        /// <param name="packageInfo">Информация о пакете.</param>
        /// <returns>Возвращает значение, показывающее перезаписываемость пакета.</returns>
        bool GetIsPackageWritable(PackageDBInfo packageInfo);

        /// <summary>
        /// The package that receives changes when none is named.
        /// </summary>
        Guid GetDefaultUserPackageUId();

        Guid GetCustomPackageUId();

        #endregion Methods: Public
    }
}
