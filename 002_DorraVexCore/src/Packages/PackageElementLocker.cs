namespace DorraVex.Core.Packages
{
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Text;

	#region Class: PackageElementLocker

	/// <summary>
	/// Represents class for managing locks over <see cref="SysPackageSchemaElement"/>.
	/// </summary>
	abstract internal class PackageElementLocker : PackageLocker, IPackageElementLocker
	{
		#region Delegates: Internal

		/// <summary>
		/// Callback that locks one element in source control. It returns false and sets
		/// errorMessage on failure.
		/// </summary>
		internal delegate bool TryLockElementAction(string packageName, string schemaName, out string errorMessage);

		/// <summary>
		/// Callback that locks a group of elements belonging to one package in source control.
		/// </summary>
		internal delegate bool TryLockElementsAction(IEnumerable<PackageElementInfo> packageElementsInfo,
			out string errorMessage);

		#endregion

		#region Constructors: Protected

		protected PackageElementLocker(UserConnection userConnection, bool useAppSettings, ILockerManager lockerManager,
			IDBLockerManager dbLockerManager)
			: base(userConnection, useAppSettings, lockerManager, dbLockerManager) { }

		/// <summary>
		/// Builds the default source-control and database locker managers from the connection.
		/// </summary>
		protected PackageElementLocker(UserConnection userConnection, bool useAppSettings)
			: this(userConnection, useAppSettings, SourceControlUtilities.CreateLockerManager(userConnection),
				new WorkspaceUtilities(userConnection.AppConnection)) { }

		/// <summary>
		/// App settings are used by default.
		/// </summary>
		protected PackageElementLocker(UserConnection userConnection) : this(userConnection, true) { }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the name of the method to continue the unlocking of the composite element.
		/// </summary>
		public string ContinueWithUnlockElementMethodName {
			get;
			protected set;
		}

		/// <summary>
		/// Gets the name of the method to continue the unlocking of the elements.
		/// </summary>
		public string ContinueWithUnlockElementsMethodName {
			get;
			protected set;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Resolves the package by name and defers to the base check.
		/// </summary>
		private bool CheckIfPackageCanBeLockedInSourceControlStorage(string packageName)
		{
			SysPackage package = GetPackage(packageName);
			return CheckIfPackageCanBeLockedInSourceControlStorage(package);
		}

		#endregion

		#region Methods: Protected

		protected abstract void GenerateUnlockElementsMethodNames();

		/// <summary>
		/// Lock <see cref="SysPackageSchemaElement"/>.
		/// </summary>
		/// <param name="packageElementsInfo">Collection of element's  schemaName and parent package's name</param>
		/// <param name="elementIds">Collection of element's id </param>
		/// <param name="errorMessage"> Return error message from <see cref="LockerManager"/></param>
		/// <returns>Result of locking.</returns>
		protected abstract bool TryLockElements(IEnumerable<PackageElementInfo> packageElementsInfo,
			IEnumerable<Guid> elementIds, out string errorMessage);

		/// <summary>
		/// Unlock <see cref="SysPackageSchemaElement"/> from SVN and DB.
		/// </summary>
		protected abstract void UnlockElements(IEnumerable<PackageElementInfo> packageElementsInfo,
			IEnumerable<Guid> elementIds);

		#endregion

		#region Methods: internal

		internal abstract bool TryLockElementsInSvnOnly(IEnumerable<PackageElementInfo> packageElementsInfo,
			out string errorMessage);

		internal bool TryLockElementsInSvnOnly(IEnumerable<PackageElementInfo> packageElementsInfo,
			TryLockElementsAction lockInSourceControl, out string errorMessage)
		{
			errorMessage = string.Empty;
			// The query is lazy and is enumerated by Any and again by foreach, so the input must
			// be safe to enumerate more than once.
			IEnumerable<string> packages = packageElementsInfo.Select(p => p.PackageName).Distinct();
			if (!packages.Any()) {
				return true;
			}
			foreach (string packageName in packages) {
				// The copy keeps each lazy Where filter bound to this iteration's package name.
				string key = packageName;
				IEnumerable<PackageElementInfo> packageElementsInfoFiltered =
					packageElementsInfo.Where(packageElementInfo => packageElementInfo.PackageName == key);
				// Packages that cannot be locked in source control are skipped and do not make the
				// result false.
				if (CheckIfPackageCanBeLockedInSourceControlStorage(packageName)) {
					// Stops at the first failing package. Packages locked earlier in the loop stay
					// locked, and errorMessage comes from the callback.
					if (!lockInSourceControl(packageElementsInfoFiltered, out errorMessage)) {
						return false;
					}
				}
			}
			return true;
		}

		internal bool GetIsPackageElementHasForeignLock(string packageName, string elementName,
			PackageStorageObjectType type) {
			return LockerManager.GetIsPackageElementHasForeignLock(packageName, elementName, type);
		}

		protected internal abstract bool TryLockElement(string packageName, string elementName, Guid elementId, out string errorMessage);

		/// <summary>
		/// Многим методам необходима возможность лочить сразу в обоих системах.
		/// Данный метод инкапсулирует общую логику этого поведения, чтобы не дублировать ее в методах
		/// </summary>
		/// <param name="packageName">Название пакета схемы.</param>
		/// <param name="elementName">Название элемента схемы.</param>
		/// <param name="lockInDB">Колбэк, лочущий запись в БД</param>
		/// <returns>Результат операции, удалось ли залочить.</returns>
		internal bool TryLockElement(string packageName, string elementName, Guid elementId, Action lockInDB, 
			TryLockElementAction lockInSourceControl, out string errorMessage) {
			errorMessage = string.Empty;
			if (CheckIfPackageCanBeLockedInSourceControlStorage(packageName)) {
				// Source control is locked first, and the database record is locked only after
				// that succeeds. A failed source-control lock leaves the database untouched.
				if (lockInSourceControl(packageName, elementName, out errorMessage)) {
					lockInDB();
					return true;
				} else {
					return false;
				}
			} else {
				// The package cannot be locked in source control, so the database lock alone
				// counts as success.
				lockInDB();
				return true;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Checks whether the element exists in the package.
		/// </summary>
		public abstract bool ElementExists(string packageName, string elementName);

		/// <summary>
		/// Gets a value indicating whether it is possible to unlock the package element.
		/// </summary>
		public bool GetCanUnlockPackageElements(IEnumerable<PackageElementInfo> nodes, out string errorMessage) {
			StringBuilder sb = new StringBuilder();
			string message;
			foreach (PackageElementInfo node in nodes) {
				if (!GetCanUnlockPackageElement(node, out message)) {
					sb.AppendLine(message);
				};
			}
			errorMessage = sb.ToString();
			// True only when no node added a message. An empty node list gives true.
			return errorMessage.IsNullOrEmpty();
		}

		public bool GetCanUnlockPackageElement(PackageElementInfo node, out string errorMessage) {
			errorMessage = string.Empty;
			if (node.IsElementChanged) {
				// A changed element cannot be unlocked. The message names the element, and the
				// result is false without throwing.
				errorMessage = string.Format(new LocalizableString("DorraVex.WebApp.WorkspaceExplorerModule",
					"Message.ChangedPackageElementCantBeUnlocked").Value, node.ElementName);
				return false;
			}
			if (node.IsPackageLocked) {
				errorMessage = string.Format(new LocalizableString("DorraVex.WebApp.WorkspaceExplorerModule",
					"Message.PackageElementInLockedPackageCantBeUnlocked").Value, node.PackageName);
				// Throws instead of returning false, so a caller looping over several nodes stops
				// here and loses any messages already collected.
				throw new SvnLockPackageException(errorMessage);
			}
			return true;
		}

		/// <summary>
		/// Захватывает пакетный элемент в исходном коде
		/// </summary>
		/// <param name="node">Информация о захватываемом объекте</param>
		/// <param name="errorMessage">Сообщение о ошибке</param>
		/// <returns>Результат захвата</returns>
		public virtual bool TryLockElement(PackageElementInfo node, out string errorMessage) {
			// Unpacks the node and defers to the abstract per-element lock.
			Guid elementId = node.ElementId;
			string elementName = node.ElementName;
			string packageName = node.PackageName;
			return TryLockElement(packageName, elementName, elementId, out errorMessage);
		}

		/// <summary>
		/// Lock <see cref="SysPackageSchemaElement"/>.
		/// </summary>
		/// <param name="packageElements">Collection of element's schemaName and parent package's name</param>
		/// <param name="errorMessage"> Return error message from <see cref="LockerManager"/></param>
		/// <returns>Result of locking.</returns>
		public bool TryLockElements(IEnumerable<PackageElementInfo> packageElements, out string errorMessage) {
			errorMessage = string.Empty;
			// Null or empty input returns false.
			if (packageElements.IsNullOrEmpty()) {
				return false;
			}
			Collection<PackageElementInfo> packageElementsInfo = new Collection<PackageElementInfo>();
			Collection<Guid> elementIds = new Collection<Guid>();
			foreach (PackageElementInfo packageElementInfo in packageElements) {
				string packageName = packageElementInfo.PackageName;
				string elementName = packageElementInfo.ElementName;
				// Missing elements are skipped without a message, unlike in TryUnlockElements. If
				// none exist, the abstract overload still runs with empty collections.
				if (ElementExists(packageName, elementName)) {
					// Only the name and package go into the new info. Ids travel in elementIds,
					// which stays index-aligned with packageElementsInfo because both are added
					// together.
					var info = new PackageElementInfo(elementName, packageName);
					packageElementsInfo.Add(info);
					elementIds.Add(packageElementInfo.ElementId);
				}
			}
			return TryLockElements(packageElementsInfo, elementIds, out errorMessage);
		}

		public bool TryUnlockElement(string sysPackageName, string elementName, Guid elementId, out string message) {
			message = string.Empty;
			// Unlocking happens only when the element exists in the package. Otherwise a localized
			// message names the element.
			if (ElementExists(sysPackageName, elementName)) {
				UnlockElement(sysPackageName, elementName, elementId);
				return true;
			}
			message = string.Format(new LocalizableString("DorraVex.WebApp.WorkspaceExplorerModule",
				"Message.PackageElementNotUnderSvnControlCantBeUnlocked").Value, elementName);
			return false;
		}

		/// <summary>
		/// Unlock <see cref="SysPackageSchemaElement"/> from SVN and DB.
		/// </summary>
		public abstract void UnlockElement(string packageName, string elementName, Guid elementId);

		/// <summary>
		/// Unlock <see cref="SysPackageSchemaElement"/>.
		/// </summary>
		/// <param name="packageElements">Collection of element's schemaName and parent package's name</param>
		/// <param name="message">error message</param>
		/// <returns>Result of unlocking.</returns>
		public bool TryUnlockElements(IEnumerable<PackageElementInfo> packageElements, out string message) {
			message = string.Empty;
			// Null or empty input returns false.
			if (packageElements.IsNullOrEmpty()) {
				return false;
			}
			Collection<PackageElementInfo> packageElementsInfo = new Collection<PackageElementInfo>();
			Collection<Guid> elementIds = new Collection<Guid>();
			foreach (PackageElementInfo packageElementInfo in packageElements) {
				string packageName = packageElementInfo.PackageName;
				string elementName = packageElementInfo.ElementName;
				if (ElementExists(packageName, elementName)) {
					// Type and ElementId are carried over so the concrete unlock step can use
					// them.
					var info = new PackageElementInfo(elementName, packageName) {
						Type = packageElementInfo.Type,
						ElementId = packageElementInfo.ElementId
					};
					packageElementsInfo.Add(info);
					elementIds.Add(packageElementInfo.ElementId);
				} else {
					message = string.Format(new LocalizableString("DorraVex.WebApp.WorkspaceExplorerModule",
						"Message.PackageElementNotUnderSvnControlCantBeUnlocked").Value, packageElementInfo.ElementName);
					// One missing element rejects the whole batch before anything is unlocked, so
					// unlocking is all-or-nothing on existence.
					return false;
				}
			}
			if (packageElementsInfo.Count > 0) {
				UnlockElements(packageElementsInfo, elementIds);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Проверяет существование файла в метаданных и блокирует его только в системе исходного контроля
		/// </summary>
		/// <param name="packageElements">Элементы, которые нужно лочить</param>
		/// <param name="errorMessage">Ошибка при локе</param>
		/// <returns>Результат операции</returns>
		public virtual bool TryLockExistingElementsInSvnOnly(IEnumerable<PackageElementInfo> packageElements,
			out string errorMessage) {
			errorMessage = string.Empty;
			// Null or empty input returns false, before any existence check.
			if (packageElements.IsNullOrEmpty()) {
				return false;
			}
			Collection<PackageElementInfo> packageElementsInfo = new Collection<PackageElementInfo>();
			foreach (PackageElementInfo packageElementInfo in packageElements) {
				string packageName = packageElementInfo.PackageName;
				string elementName = packageElementInfo.ElementName;
				if (ElementExists(packageName, elementName)) {
					var info = new PackageElementInfo(elementName, packageName);
					packageElementsInfo.Add(info);
				}
			}
			// Input with no existing elements counts as success. Null or empty input returns false
			// instead.
			if (packageElementsInfo.IsNullOrEmpty()) {
				return true;
			}
			return TryLockElementsInSvnOnly(packageElementsInfo, out errorMessage);
		}
		#endregion
	}

	#endregion
}
