/*
 * Base for resource storages whose Save records failures per descriptor. Each failure is logged
 * and then added to ItemErrors, which is created lazily with an empty array of package storages.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	using global::Common.Logging;
	using ILog = global::Common.Logging.ILog;
	internal abstract class PackageResourcesStorage: IPackageResourcesStorage
	{
		private readonly ILog _log = LogManager.GetLogger<PackageResourcesStorage>();

		public abstract void Save();

		private PackageStorageItemErrors _itemErrors;
		/// <summary>
		/// Contains the last errors that occurred while saving data.
		/// </summary>
		public PackageStorageItemErrors ItemErrors {
			get {
				return _itemErrors ?? (_itemErrors = new PackageStorageItemErrors(Array.Empty<PackageStorage>()));
			}
		}

		/// <summary>
		/// Logs the exception, then adds it to ItemErrors against the given descriptor.
		/// </summary>
		protected void HandleItemOperationException(Descriptor descriptor, Exception exception) {
			_log.Error(exception);
			ItemErrors.AddIfNotExists(descriptor, exception);
		}
	}
}
