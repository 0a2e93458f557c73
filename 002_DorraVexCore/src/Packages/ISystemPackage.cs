namespace DorraVex.Core.Packages
{
    using DorraVex.Common;

    /// <summary>
    /// Represents system package descriptor.
    /// </summary>
    internal interface ISystemPackage
    {
        #region Properties: Internal

        /// <summary>
        /// Package name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Package install type.
        /// </summary>
        SysPackageInstallType InstallType { get;  }
        #endregion
    }
}
