namespace DorraVex.Core.Packages
{
    using System;

    /// <summary>
    /// Finds the package that owns a schema by the schema's real uid.
    /// </summary>
    internal interface IPackageNameResolver
    {
        #region Methods: Public

        /// <summary>
        /// Returns package name by schema real unique identifier.
        /// </summary>
        /// <param name="schemaRealUId">Schema real unique identifier.</param>
        /// <returns>Package name.</returns>
        string GetPackageNameBySchemaRealUId(Guid schemaRealUId);

        #endregion Methods: Public
    }
}
