/*
 * Downloads client unit sources for one workspace's database packages, skipping any package the
 * editable-package determiner reports as editable. The storage and the content downloader are
 * built lazily from the app connection and the workspace id, and internal setters can replace
 * either of them.
 */
using DorraVex.Common;
using DorraVex.Core.DB;
using System;
using System.Linq;

namespace DorraVex.Core.Packages
{
	internal class ClientUnitSchemaContentDBDownloader
	{

		#region Fields: Private

		private readonly AppConnection _appConnection;
		/// <summary>
		/// Set by Download and read when the lazy properties first build their objects; once built,
		/// those objects are reused, so later calls with another id keep the first workspace id.
		/// </summary>
		private Guid _workspaceId;
		private readonly IEditablePackageDeterminer _editablePackageDeterminer;
		
		#endregion
		
		#region Constructors: Public

		public ClientUnitSchemaContentDBDownloader(AppConnection appConnection,
				IEditablePackageDeterminer editablePackageDeterminer) {
			ValidateUtilities.CheckArgumentNull(appConnection, nameof(appConnection));
			ValidateUtilities.CheckDependencyNull(editablePackageDeterminer, nameof(editablePackageDeterminer));
			_appConnection = appConnection;
			_editablePackageDeterminer = editablePackageDeterminer;
		}

		#endregion

		#region Properties: Internal

		private PackageStorage _packageDBStorage;
		internal PackageStorage PackageDBStorage {
			get => _packageDBStorage ?? (_packageDBStorage = new PackageDBStorage(_appConnection,
				_workspaceId));
			set => _packageDBStorage = value;
		}

		private IPackageContentDownloader _packageDBContentDownloader;

		internal IPackageContentDownloader PackageDBContentDownloader {
			get {
				if (_packageDBContentDownloader == null) {
					IPackageContentProvider dbContentProvider = new PackageClientUnitContentDBProvider(
							_appConnection.SystemUserConnection, _workspaceId);
					_packageDBContentDownloader = new PackageContentDownloader(dbContentProvider);
				}
				return _packageDBContentDownloader;
			}
			set {
				_packageDBContentDownloader = value;
			}
		}

		#endregion

		#region Methods: Public

		public virtual void Download(Guid workspaceId) {
			// This must be set before the properties below are first read, because they build
			// their objects with it.
			_workspaceId = workspaceId;
			PackageDBStorage.Load();
			// Where is deferred, so the editable check runs while DownloadSources enumerates the
			// packages.
			var packagesToDownload = PackageDBStorage.Packages.Where(package =>
				!_editablePackageDeterminer.GetIsPackageEditable(package));
			PackageDBContentDownloader.DownloadSources(packagesToDownload);
		}

		#endregion

	}
}
