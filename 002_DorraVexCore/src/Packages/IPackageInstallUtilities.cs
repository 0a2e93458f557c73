namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;
    using DorraVex.Core.DB;
    using DorraVex.Core.Entities;

    /// <summary>
    /// Installs package content into the database: schema structure, SQL scripts and data. With
    /// continueIfError true, a failed item raises InstallError and the rest still run, and the
    /// method returns false.
    /// </summary>
    internal interface IPackageInstallUtilities
    {
        #region Events : Public

        /// <summary>
        /// Occurs when install start.
        /// </summary>
        event EventHandler<InstallStartEventArgs> InstallStart;

        /// <summary>
        /// Occurs when install finished.
        /// </summary>
        event EventHandler<InstallFinishEventArgs> InstallFinish;

        /// <summary>
        /// Occurs when install succeeded.
        /// </summary>
        event EventHandler<InstallSuccessEventArgs> InstallSuccess;

        /// <summary>
        /// Occurs when install failed.
        /// </summary>
        event EventHandler<InstallErrorEventArgs> InstallError;

        /// <summary>
        /// Occurs before database metadata action execution, when either adding or updating columns, primary columns or
        /// setting up foreign keys for existing columns.
        /// </summary>
        event EventHandler<EventArgs> ExecutingDBMetaAction;

        #endregion Events : Public

        #region Methods : Public

        /// <summary>
        /// Returns schema descriptors by schema unique identifiers.
        /// </summary>
        /// <param name="schemaUIds">Schema unique identifiers.</param>
        /// <returns>Schema descriptors.</returns>
        IEnumerable<SchemaDescriptor> CreateSchemaDescriptors(IEnumerable<Guid> schemaUIds);

        /// <summary>
        /// Creates database structures for required schemas in the environment.
        /// </summary>
        /// <param name="continueIfError">Continue, if errors occur true - yes, otherwise false.</param>
        /// <returns>true if succeeds.</returns>
        bool InstallRequiredSchemasDBStructure(bool continueIfError = true);

        /// <summary>
        /// Creates database structures for a given schemas.
        /// </summary>
        /// <param name="schemaDescriptors">Schemas descriptors.</param>
        /// <param name="actionsConfig">Actions config.</param>
        /// <param name="continueIfError">Continue, if errors occur true - yes, otherwise false.</param>
        /// <param name="batchExecute">Is batch execute.</param>
        /// <param name="forceUpdateStructure">Force update structure event if no changes.</param>
        /// <returns>true, if succeeds.</returns>
        bool InstallSchemasDBStructure(IEnumerable<SchemaDescriptor> schemaDescriptors, 
            ActionsConfig actionsConfig,
            bool continueIfError = true, 
            bool batchExecute = true, 
            bool forceUpdateStructure = false);

        /// <summary>
        /// Executes required sql scripts.
        /// </summary>
        /// <param name="continueIfError">Continue, if errors occur true - yes, otherwise false.</param>
        /// <returns>true if succeeds.</returns>
        bool InstallRequiredSqlScripts(bool continueIfError = true);

        /// <summary>
        /// Executes given sql scripts.
        /// </summary>
        /// <param name="sqlScriptsUIds">Sql scripts ids.</param>
        /// <param name="continueIfError">Continue, if errors occur true - yes, otherwise false.</param>
        /// <returns>true, if succeeds.</returns>
        bool InstallSqlScripts(IEnumerable<Guid> sqlScriptsUIds, bool continueIfError = true);

        /// <summary>
        /// Creates or updates given schema data into the database.
        /// </summary>
        /// <param name="schemaUIds">Schemas ids.</param>
        /// <param name="continueIfError">Continue, if errors occur true - yes, otherwise false.</param>
        /// <returns>true, if succeeds.</returns>
        bool InstallSchemasAssociatedData(ICollection<Guid> schemaUIds, bool continueIfError = true);

        /// <summary>
        /// Creates or updates modified schema data into the database.
        /// </summary>
        /// <param name="continueIfError">Continue, if errors occur true - yes, otherwise false.</param>
        /// <returns>true, if succeeds.</returns>
        bool InstallModifiedSchemasAssociatedData(bool continueIfError = true);

        /// <summary>
        /// Creates or updates required schema data into the database.
        /// </summary>
        /// <param name="continueIfError">Continue, if errors occur true - yes, otherwise false.</param>
        /// <returns>true, if succeeds.</returns>
        bool InstallRequiredSchemasAssociatedData(bool continueIfError = true);

        /// <summary>
        /// Creates or updates all schema data into the database.
        /// </summary>
        /// <param name="continueIfError">Continue, if errors occur true - yes, otherwise false.</param>
        /// <returns>true, if succeeds.</returns>
        bool InstallAllSchemasAssociatedData(bool continueIfError = true);

        /// <summary>
        /// Installs package from version control systems.
        /// </summary>
        /// <param name="installPackageData">Package data for installation.</param>
        /// <returns>Synchronization result.</returns>
        SynchronizationResult InstallFromVersionControlSystem(PackageInstallUtilities.InstallPackageData installPackageData);

        /// <summary>
        /// Updates package from version control systems.
        /// </summary>
        /// <param name="updatePackageData">Package data for updating.</param>
        /// <returns>Synchronization result.</returns>
        SynchronizationResult UpdateFromVersionControlSystem(PackageInstallUtilities.UpdatePackageData updatePackageData);

        /// <summary>
        /// Loads packages from database into file system.
        /// </summary>
        /// <param name="packageNames">List of package names required for loading, if null - all will be loaded.</param>
        /// <param name="skipFileSystemEnabledSchemaManagers">Skip file system enabled schema managers.</param>
        /// <returns>Synchronization result.</returns>
        SynchronizationResult LoadPackagesToFileSystem(IList<string> packageNames = null, bool skipFileSystemEnabledSchemaManagers = true);

        /// <summary>
        /// Installs data elements read from the given content provider using the install options.
        /// </summary>
        bool InstallData(IEnumerable<PackageSchemaDataDescriptor> elements, IPackageContentProvider contentProvider, PackageInstallOptions packageInstallOptions);
        /// <summary>
        /// Installs the data bindings with these ids from the stored data.
        /// </summary>
        bool InstallData(IEnumerable<Guid> dataBindingsIds, bool continueIfError);

        /// <summary>
        /// Creates or updates required data into the database.
        /// </summary>
        /// <param name="continueIfError">Continue, if errors occur true - yes, otherwise false.</param>
        /// <returns>true, if succeeds.</returns>
        bool InstallRequiredData(bool continueIfError);

        #endregion Methods : Public
    }
}
