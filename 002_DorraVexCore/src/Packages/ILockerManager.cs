namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Locks and unlocks packages and their elements in version control. Each TryLock method
    /// returns false with a message instead of throwing, and raises LockError when a lock fails.
    /// </summary>
    public interface ILockerManager
    {
        #region Events : Public

        /// <summary>
        /// Event throwed when user can not lock resource due to lock exceptions
        /// </summary>
        event EventHandler<SourceControlLockErrorEventArgs> LockError;

        #endregion Events : Public

        #region Methods : Public

        /// <summary>
        /// Locks user package
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="message">returns block message if block failed</param>
        bool TryLockPackage(string packageName, out string message);

        /// <summary>
        /// Determines whether the specified package name exists.
        /// </summary>
        /// <param name="packageName">Package name.</param>
        /// <returns>
        /// true if yes.
        /// <c>false</c>.
        /// </returns>
        bool ExistsPackage(string packageName);

        /// <summary>
        /// Unlocks user package
        /// </summary>
        /// <param name="packageName">Package name</param>
        void UnlockPackage(string packageName);

        /// <summary>
        /// Locks user schema
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="schemaName">Schema name</param>
        /// <param name="message">returns block message if block failed</param>
        bool TryLockSchema(string packageName, string schemaName, out string message);

        /// <summary>
        /// Locks user schemas
        /// </summary>
        /// <returns>is successful</returns>
        bool TryLockSchemas(IEnumerable<PackageElementInfo> packageSchemaNames, out string message);

        /// <summary>
        /// Уточняет наличия схемы в пакете
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="schemaName">Schema name</param>
        /// <returns>Does schema exist ?</returns>
        bool ExistsSchema(string packageName, string schemaName);

        /// <summary>
        /// Unlocks user schema
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="schemaName">Schema name</param>
        void UnlockSchema(string packageName, string schemaName);

        /// <summary>
        /// Locks user Sql script
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="sqlScriptName">Sql script name</param>
        /// <param name="message">returns block message if block failed</param>
        bool TryLockSqlScript(string packageName, string sqlScriptName, out string message);

        /// <summary>
        /// Locks user Sql scripts
        /// </summary>
        /// <returns>is successful</returns>
        bool TryLockSqlScripts(IEnumerable<PackageElementInfo> packageSqlScriptNames, out string message);

        /// <summary>
        /// Уточняет наличия sql скрипта в пакете
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="sqlScriptName">Sql script name</param>
        /// <returns>Does sql script exist ?</returns>
        bool SqlScriptExists(string packageName, string sqlScriptName);

        /// <summary>
        /// Unlocks user Sql script
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="sqlScriptName">Sql script name</param>
        void UnlockSqlScript(string packageName, string sqlScriptName);

        /// <summary>
        /// Locks user schema data
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="schemaDataName">Schema data name</param>
        /// <param name="message">returns block message if block failed</param>
        bool TryLockSchemaData(string packageName, string schemaDataName, out string message);

        /// <summary>
        /// Locks user schema data for collection of schema datas
        /// </summary>
        /// <param name="packageSchemaDataNames">Schema data names and versions</param>
        /// <param name="message">returns block message if block failed</param>
        bool TryLockSchemaDatas(IEnumerable<PackageElementInfo> packageSchemaDataNames, out string message);

        /// <summary>
        /// Уточняет наличия данных схемы в пакете
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="schemaDataName">Schema data name</param>
        /// <returns>Does schema data exist ?</returns>
        bool SchemaDataExists(string packageName, string schemaDataName);

        /// <summary>
        /// Unlocks user schema data
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="schemaDataName">Schema data name</param>
        void UnlockSchemaData(string packageName, string schemaDataName);

        /// <summary>
        /// Locks user assembly
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="assemblyName">Assembly script name</param>
        /// <param name="message">returns block message if block failed</param>
        bool TryLockAssembly(string packageName, string assemblyName, out string message);

        /// <summary>
        /// Locks user assemblies
        /// </summary>
        /// <returns>is successful</returns>
        bool TryLockAssemblies(IEnumerable<PackageElementInfo> packageAssemblyNames, out string message);

        /// <summary>
        /// Уточняет наличия dll сборки в пакете
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="assemblyName">Assembly name</param>
        /// <returns>Does assembly exist ?</returns>
        bool AssemblyExists(string packageName, string assemblyName);

        /// <summary>
        /// Unlocks user assembly
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="assemblyName">Assembly name</param>
        void UnlockAssembly(string packageName, string assemblyName);

        /// <summary>
        /// All elements passed here are unlocked as one type, so elements of different types need
        /// separate calls.
        /// </summary>
        void UnlockElements(IEnumerable<PackageElementInfo> packageElementsInfo, PackageStorageObjectType elementsType);

        /// <summary>
        /// True when the element is locked by some user other than the current one.
        /// </summary>
        bool GetIsPackageElementHasForeignLock(string packageName, string elementName,
            PackageStorageObjectType elementType);

        /// <summary>
        /// True when the package is locked by some user other than the current one.
        /// </summary>
        bool GetIsPackageHasForeignLock(string packageName);

        /// <summary>
        /// Locks elements of mixed types in one call; message holds the reason when the result is
        /// false.
        /// </summary>
        bool TryLockPackageElements(IEnumerable<PackageElementInfo> packageElementsInfo, out string message);

        #endregion Methods : Public
    }
}
