namespace DorraVex.Core.DesignMode
{
	using DorraVex.Core.Packages;

	#region Interface: IDesignModeFactory

	/// <summary>
	/// Creates the readers and savers of schema content for the current design mode (files or database).
	/// </summary>
	internal interface IDesignModeFactory
	{

		#region Methods: Public

		/// <summary>
		/// Returns the reader of schema content.
		/// </summary>
		ISchemaContentReader GetSchemaContentReader();

		/// <summary>
		/// Returns the saver of schema content.
		/// </summary>
		ISchemaContentSaver GetSchemaContentSaver();

		/// <summary>
		/// Returns the changer of schema records.
		/// </summary>
		ISchemaChanger GetSchemaSystemContentChanger();

		/// <summary>
		/// Returns the loader of the workspace assembly.
		/// </summary>
		IWorkspaceAssemblyLoader GetWorkspaceAssemblyLoader();

		/// <summary>
		/// Returns the storage of packages.
		/// </summary>
		PackageStorage GetPackageStorage();

		#endregion

	}

	#endregion

}
