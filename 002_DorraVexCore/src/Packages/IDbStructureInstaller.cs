namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.DB;

	#region Interface: IDbStructureInstaller

	/// <summary>
	/// Installer of the database structure of the entity schemas.
	/// </summary>
	internal interface IDbStructureInstaller
	{

		/// <summary>
		/// Occurs when the actions of a schema have been added.
		/// </summary>
		event EventHandler<SchemaDBActionsAddedEventArgs> SchemaDbActionsAdded;

		/// <summary>
		/// Occurs when the installation of a schema fails.
		/// </summary>
		event EventHandler<InstallErrorEventArgs> InstallError;

		/// <summary>
		/// Occurs when the installation starts.
		/// </summary>
		event EventHandler<InstallStartEventArgs> InstallStart;

		/// <summary>
		/// Occurs when a schema has been installed.
		/// </summary>
		event EventHandler<InstallSuccessEventArgs> InstallSuccess;

		/// <summary>
		/// Occurs before the actions are executed.
		/// </summary>
		event EventHandler<EventArgs> ExecutingDBMetaAction;

		/// <summary>
		/// Installs the structure of the system schemas.
		/// </summary>
		bool InstallSystemSchemas(bool continueIfError = true);

		/// <summary>
		/// Installs the structure of the schemas.
		/// </summary>
		bool InstallSchemas(IEnumerable<SchemaDescriptor> schemaDescriptors, ActionsConfig actionsConfig,
			bool continueIfError = true, bool batchExecute = true, bool forceUpdateStructure = false);

		/// <summary>
		/// Installs the structure of the required schemas.
		/// </summary>
		bool InstallRequiredSchemas(bool continueIfError = true);

		/// <summary>
		/// Creates the localization tables of the schemas.
		/// </summary>
		bool CreateLocalizationSchemas(ActionsConfig actionsConfig);

	}

	#endregion

}
