namespace DorraVex.Core.Compilation
{
	using System.Collections.Generic;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Packages;

	#region Interface: IWorkspaceAssemblyFilesManager

	/// <summary>
	/// Manages the files of the workspace compilation.
	/// </summary>
	internal interface IWorkspaceAssemblyFilesManager
	{

		/// <summary>
		/// Downloads the sources and assemblies of the packages into the workspace folders.
		/// </summary>
		void DownloadWorkspaceFiles(SysWorkspace workspace, IEnumerable<Package> packages,
			IPackageContentDownloader packageContentDownloader);

		/// <summary>
		/// Returns the workspace source paths of the package.
		/// </summary>
		IDictionary<string, ICollection<string>> GetWorkspaceSourcePathsForPackage(Package package);

		/// <summary>
		/// Returns the workspace assembly paths of the package.
		/// </summary>
		IDictionary<string, string> GetWorkspaceAssembliesPathsForPackage(Package package);

	}

	#endregion

}
