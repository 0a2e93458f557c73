/*
 * Keeps per-user design state for schema items in the connection's session data and also saves,
 * moves and checks schemas held by this manager. Session keys are built from the current user's Id
 * and the item's uid, so each user has separate values. Guids are written as strings and read back
 * as Guid.Empty when absent. The other methods work in the manager's items and the SysSchema
 * records: they generate sources, rewrite metadata, move schemas between packages, walk parent
 * chains and load localized captions from data readers.
 */
namespace DorraVex.Core {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Packages;
	using global::Common.Logging;
	
	public abstract partial class SchemaManager<TSchemaManagerSchema> : Manager<ISchemaManagerItem<TSchemaManagerSchema>, TSchemaManagerSchema>, ISchemaManager
			where TSchemaManagerSchema : Schema, ISchemaManagerSchema<TSchemaManagerSchema>, IManagerItemInstance, ICloneable {

		private static readonly ILog _log = LogManager.GetLogger(typeof(SchemaManager<TSchemaManagerSchema>));

		#region ReferencedItems

		private static readonly object _syncRootSchemaSourceDelete = new object();

		private static readonly object _schemaSourceDeleteLock = new object();

		#endregion

		#region ISchemaManager Members

		public void SaveDesignedItemPackageUIdInSessionData(UserConnection userConnection, Guid uid, Guid packageUId) {
			string key = GetDesignItemPackageUIdSessionDataKey(userConnection.CurrentUser.Id, uid);
			// The "N" format is 32 hex digits without hyphens, which the Guid string constructor
			// used by the getters parses back.
			userConnection.SessionData[key] = packageUId.ToString("N");
		}

		/// <summary>
		/// Получение Id папки конфигурации, в которой создается элемент, из сессии пользователя по Id дизайн-элемента.
		/// </summary>
		/// <param name="userConnection">Пользовательское соединение.</param>
		/// <param name="designedItemId">Id создаваемого элемента конфигурации.</param>
		/// <returns>Id папки конфигурации.</returns>
		public Guid GetDesignedItemFolderIdFromSessionData(UserConnection userConnection, Guid designedItemId) {
			string sessionKey = GetDesignItemFolderIdSessionDataKey(userConnection.CurrentUser.Id, designedItemId);
			string folderIdString = userConnection.SessionData[sessionKey] as string;
			// A missing key or a non-string value becomes null through "as" and yields Guid.Empty;
			// a non-empty string that is not a Guid makes the constructor throw.
			return !string.IsNullOrEmpty(folderIdString) ? new Guid(folderIdString) : Guid.Empty;
		}

		public Guid GetDesignedItemIdFromSessionData(UserConnection userConnection, Guid uid) {
			string sessionKey = GetDesignItemIdSessionDataKey(userConnection.CurrentUser.Id, uid);
			string designItemIdString = userConnection.SessionData[sessionKey] as string;
			return !string.IsNullOrEmpty(designItemIdString) ? new Guid(designItemIdString) : Guid.Empty;
		}

		public Guid GetDesignedItemPackageUIdFromSessionData(UserConnection userConnection, Guid uid) {
			string sessionKey = GetDesignItemPackageUIdSessionDataKey(userConnection.CurrentUser.Id, uid);
			string packageUIdString = userConnection.SessionData[sessionKey] as string;
			return !string.IsNullOrEmpty(packageUIdString) ? new Guid(packageUIdString) : Guid.Empty;
		}

		/// <summary>
		/// Clears only the item, name, resource and folder-id entries; the design item id and
		/// package uid entries stay until their own Remove methods are called.
		/// </summary>
		public void RemoveDesignedItemFromSessionData(UserConnection userConnection, Guid uid) {
			Guid userId = userConnection.CurrentUser.Id;
			string sessionDataKey = GetDesignItemSessionDataKey(userId, uid);
			string nameSessionDataKey = GetDesignItemNameSessionDataKey(userId, uid);
			string resourceSessionDataKey = GetDesignItemResourceSessionDataKey(userId, uid);
			string folderIdSessionDataKey = GetDesignItemFolderIdSessionDataKey(userId, uid);
			userConnection.SessionData.Remove(sessionDataKey);
			userConnection.SessionData.Remove(nameSessionDataKey);
			userConnection.SessionData.Remove(resourceSessionDataKey);
			userConnection.SessionData.Remove(folderIdSessionDataKey);
		}

		public void RemoveDesignedItemFromSessionData(ISchemaManagerItem designItem) {
			RemoveDesignedItemFromSessionData(designItem.UserConnection, designItem.UId);
		}

		public void RemoveDesignedItemIdFromSessionData(UserConnection userConnection, Guid uid) {
			string sessionKey = GetDesignItemIdSessionDataKey(userConnection.CurrentUser.Id, uid);
			userConnection.SessionData.Remove(sessionKey);
		}

		public void RemoveDesignedItemPackageUIdFromSessionData(UserConnection userConnection, Guid uid) {
			string sessionKey = GetDesignItemPackageUIdSessionDataKey(userConnection.CurrentUser.Id, uid);
			userConnection.SessionData.Remove(sessionKey);
		}

		/// <summary>
		/// Generates the sources of the schema into its schema record, whose identifier is the schema's.
		/// </summary>
		protected bool GenerateItemSource(TSchemaManagerSchema schema, UserConnection userConnection) {
			// The schema's own Id serves as the SysSchema record id.
			return GenerateSchemaSources(schema, schema.Id, userConnection);
		}

		public void GenerateSchemaSources(Guid sysSchemaId, ISchemaManagerItem schemaManagerItem, UserConnection userConnection) {
			// If the item's instance is not of this manager's schema type, the "as" cast passes
			// null on.
			GenerateSchemaSources(schemaManagerItem.Instance as TSchemaManagerSchema, sysSchemaId, userConnection);
		}

		public bool TryGenerateSchemaSources(Guid sysSchemaId, ISchemaManagerItem schemaManagerItem, UserConnection userConnection) {
			// Every exception is turned into false, so a caller cannot tell a failed generation
			// from one that returned false.
			try {
				return GenerateSchemaSources(schemaManagerItem.Instance as TSchemaManagerSchema, sysSchemaId, userConnection);
			} catch (Exception) {
				return false;
			}
		}
		ISchemaManagerItem ISchemaManager.GetItemFromMetaData(Guid sysSchemaUId, UserConnection userConnection) {
			return GetItemFromMetaData(sysSchemaUId, userConnection);
		}
		ISchemaManagerItem ISchemaManager.GetItemFromMetaData(Guid sysSchemaUId, Guid sysPackageUId,
			UserConnection userConnection) {
			// The package uid is resolved to its database id before the lookup.
			Guid targetPackageId = WorkspaceUtilities.GetPackageIdByUId(sysPackageUId, userConnection);
			return GetItemFromMetaData(sysSchemaUId, userConnection, true, targetPackageId);
		}

		public void SaveSchemaMetaData(ISchemaManagerItem managerItem, Guid schemaId, UserConnection userConnection) {
			SysSchema sysSchema = CreateSysSchema(userConnection);
			// The existing record is loaded first so only its metadata timestamp changes before
			// the instance is written over it.
			sysSchema.FetchFromDB(schemaId);
			sysSchema.MetaDataModifiedOn = userConnection.CurrentUser.GetCurrentDateTime();
			SaveSchemaMetaData((TSchemaManagerSchema)managerItem.Instance, sysSchema, userConnection, false);
		}

		public bool CanEditSchema(UserConnection userConnection, Guid schemaUId) {
			ISchemaManagerItem<TSchemaManagerSchema> schema = FindItemByUId(schemaUId);
			// A uid this manager does not know counts as editable; a known schema is editable only
			// when its package is not foreign.
			return schema == null || !WorkspaceUtilities.GetIsPackageForeignByUId(userConnection, schema.PackageUId);
		}

		public virtual string GetHash() {
			return _token;
		}

		public bool IsInheritedFrom(Guid uId, Guid parentUId) {
			ISchemaManagerItem<TSchemaManagerSchema> parentItem = FindItemByRealUId(parentUId);
			if (parentItem != null) {
				// Walks upward from uId, looking each step up by real uid, and stops when a lookup
				// fails. Example: C's parent is B and B's parent is A; for IsInheritedFrom(C, A),
				// C.ParentUId is B, so there is no match, then B.ParentUId is A, so it returns
				// true.
				for (ISchemaManagerItem<TSchemaManagerSchema> item = FindItemByRealUId(uId); item != null;
				item = FindItemByRealUId(item.ParentUId)) {
					if (item.ParentUId == parentItem.UId) {
						return true;
					}
				}
			}
			// Also reached when parentUId itself is not found.
			return false;
		}

		#endregion

		#region Methods
		public void CheckUserPropertyRights(UserConnection userConnection) {
			string[] operations = SysSchemaUserPropertyRightsOperations;
			// A null operation list means there is nothing to check.
			if (operations == null) {
				return;
			}
			operations.ForEach(operation => { userConnection.DBSecurityEngine.CheckCanExecuteOperation(operation); });
		}

		public void MoveSchemas(IEnumerable<Guid> schemaUIds, Guid targetPackageUId) {
			foreach (var schemaUId in schemaUIds) {
				ISchemaManagerItem<TSchemaManagerSchema> originalItem = GetItemByRealUId(schemaUId);
				// Moving into the package that already holds the schema throws, but schemas
				// earlier in the list have already been saved by then.
				if (originalItem.PackageUId == targetPackageUId) {
					throw new InvalidOperationException("targetPackageUId");
				}
				ISchemaManagerItem<TSchemaManagerSchema> schema;
				// A design copy is taken under the system user connection; its Id is reset from
				// the stored id for the uid so the save updates the existing record.
				if (!TryDesignItem(SystemUserConnectionInject, schemaUId, out schema)) {
					throw new InvalidOperationException(SchemaUIdParameterName);
				}
				Schema schemaInstance = schema.Instance;
				schemaInstance.Id = schema.Id = GetItemIdByUId(schemaUId);
				schemaInstance.PackageUId = schema.PackageUId = targetPackageUId;
				SaveSchema(schema, SystemUserConnectionInject, true);
			}
			// Items are refreshed here only when schema renaming is disabled.
			if (!IsSchemaRenamingEnabled) {
				RefreshItems();
			}
		}

		public void MoveSchema(Guid schemaUId, Guid targetPackageUId) {
			MoveSchemas(new Guid[] { schemaUId }, targetPackageUId);
		}

		public void SaveSchemaPackageDifference(UserConnection userConnection, PackageElementInfo schemaInfo,
			string packageDifferenceValue) {
			// The package element is locked before its difference is written.
			LockPackageElement(userConnection, schemaInfo);
			var packageDifferenceUId = schemaInfo.ElementId;
			ISchemaManagerItem<TSchemaManagerSchema> item = SchemaManagerItems.GetByUId(schemaInfo.ElementId);
			SysSchema sysSchema = GetSysSchemaByUId(userConnection, packageDifferenceUId);
			using (MemoryStream dataStream = new MemoryStream()) {
				// The flush pushes the text into the memory stream before SaveMetaData reads it;
				// disposing the writer also closes the stream, so the save has to stay inside this
				// block.
				using (var writer = new StreamWriter(dataStream)) {
					writer.Write(packageDifferenceValue);
					writer.Flush();
					DateTime now = userConnection.CurrentUser.GetCurrentDateTime();
					sysSchema.MetaDataModifiedOn = now;
					sysSchema.ModifiedOn = now;
					sysSchema.ModifiedById = userConnection.CurrentUser.ContactId;
					sysSchema.IsChanged = true;
					sysSchema.IsLocked = true;
					SaveMetaData(dataStream, sysSchema, item);
				}
			}
			// The cached metadata is evicted so later reads load the saved difference.
			RemoveSchemaFromMetaDataCache(item);
		}

		#endregion

		private static readonly Dictionary<Guid, object> _resourceLocks = new Dictionary<Guid, object>();

		/// <summary>
		/// Reads one row with RealUId, CultureName and Caption and sets the caption for that
		/// culture; rows with an unknown culture or an unknown item are skipped without error.
		/// </summary>
		private void ProcessLocalizableValueDataReader(IDataReader reader) {
			Guid rmUId = DBUtilities.GetColumnValue<Guid>(reader, "RealUId");
			string cultureName = DBUtilities.GetColumnValue<string>(reader, "CultureName");
			string message = DBUtilities.GetColumnValue<string>(reader, "Caption");
			CultureInfo culture = GeneralResourceStorage.FindCulture(cultureName);
			if (culture == null) {
				return;
			}
			ISchemaManagerItem<TSchemaManagerSchema> schemaManagerItem = AllItems.FindByRealUId(rmUId);
			if (schemaManagerItem == null) {
				return;
			}
			schemaManagerItem.Caption.SetCultureValue(culture, message);
		}
	}
}
