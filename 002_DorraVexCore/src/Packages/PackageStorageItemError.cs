namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Представляет класс описывающий ошибку при работе с сущностью.
	/// </summary>
	[Serializable]
	internal class PackageStorageItemError
	{
		#region Constructors: Public

		/// <summary>
		/// Holds the failing item and its exception as public fields.
		/// </summary>
		public PackageStorageItemError(Descriptor descriptor, Exception exception) {
			Descriptor = descriptor;
			Exception = exception;
		}

		#endregion

		#region Fields: Public

		/// <summary>
		/// Дескриптор сущности, с которой была ошибка.
		/// </summary>
		public Descriptor Descriptor;

		/// <summary>
		/// Исключение, возникшее при работе с сущностью.
		/// </summary>
		public Exception Exception;

		#endregion
	}

	/// <summary>
	/// Представляет класс описывающий набор ошибок при работе с хранилищем пакетов.
	/// </summary>
	[Serializable]
	internal class PackageStorageItemErrors : List<PackageStorageItemError>, IPackageStorageItemErrors
	{
		#region Constructors: Public

		/// <summary>
		/// Copies errors from every given storage in order; duplicates across storages are kept, as
		/// AddRange does not check them.
		/// </summary>
		public PackageStorageItemErrors(params PackageStorage[] packageStorages) {
			foreach (PackageStorage packageStorage in packageStorages) {
				AddRange(packageStorage.ItemErrors);
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Two errors match when they share the same descriptor reference and an exception of the
		/// same type and message.
		/// </summary>
		private bool DoesErrorExist(Descriptor descriptor, Exception exception) {
			var result = this.Any(error => 
				error.Descriptor == descriptor
				&& error.Exception.GetType() == exception.GetType()
				&& error.Exception.Message == exception.Message
			);
			return result;
		}
		#endregion

		#region Methods: Public
		public bool Contains(Guid uid) {
			// Matches any error whose descriptor has the given UId, whatever the exception.
			var result = this.Any(packageStorageItemError => 
				packageStorageItemError.Descriptor.UId == uid
				);
			return result;
		}

		/// <summary>
		/// Добавляет информацию об ошибке в хранилище, если указанная ошибка еще не хранится в нем.
		/// </summary>
		/// <param name="descriptor">Дескриптор сущности, с которой была ошибка.</param>
		/// <param name="exception">Исключение, возникшее при работе с сущностью.</param>
		public void AddIfNotExists(Descriptor descriptor, Exception exception) {
			// Repeated failures of one item with the same kind of exception are stored once.
			if (!DoesErrorExist(descriptor, exception)) {
				Add(new PackageStorageItemError(descriptor, exception));
			}
		}

		#endregion
	}
}
