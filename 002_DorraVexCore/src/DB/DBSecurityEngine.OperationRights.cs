/*
 * Works out and caches what a user may do with entity schemas, for whole-schema operations (read,
 * append, edit, delete), for external-service operations and for single columns, and writes those
 * rights back. Each load queries a rights table through SysAdminUnitInRole and keeps, per subject
 * schema (or schema and column), only the row with the lowest Position among the user's roles.
 * Current-user results live in the CurrentUserLoaded* fields and a session item, and other users'
 * results live in LoadedOperationRightLevels and LoadedColumnRightLevels keyed by user id string.
 * The Clear methods expire these. Setter overloads resolve names to UIds and pass to the shared
 * internal writers, then log the returned record id.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Data;
	using System.Text;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Store;
	using DorraVex.Common;
	using DorraVex.Core.OperationLog;
	using DorraVex.Core.BusinessRules;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Packages;
	using System.Collections.Immutable;
	using Newtonsoft.Json;

    public abstract partial class DBSecurityEngine : IOperationRightsChecker
	{
		#region Methods: Public

		/// <summary>
		/// Сбрасывает кеш прав на операции.
		/// </summary>
		public void ClearOperationRightsCache() {
			// Expires the operation rights of every user held in the shared group. Nulling the
			// current-user field afterwards makes the next
			// GetEntitySchemaOperationsRightLevel(string) call rebuild it.
			CacheStoreUtilities.ExpireGroup(LoadedOperationRightLevels, "LoadedOperationRightLevels");
			// Вызов обязательно после LoadedOperationRightLevels.Expire.
			CurrentUserLoadedOperationRightLevels = null;
		}

		/// <summary>
		/// Same pattern for column rights: the shared per-user group is expired first, then the
		/// current user's column map is dropped.
		/// </summary>
		public void ClearColumnRightsCache() {
			CacheStoreUtilities.ExpireGroup(LoadedColumnRightLevels, "LoadedColumnRightLevels");
			// Вызов обязательно после LoadedColumnRightLevels.Expire.
			CurrentUserLoadedColumnRightLevels = null;
		}

		/// <summary>
		/// Only nulls the field; nothing is reloaded here.
		/// </summary>
		public void ClearUserAdministratedOperationsCache() {
            CurrentUserAdministratedOperations = null;
        }

		/// <summary>
		/// Clears operation, column and administrated-operation caches in that order, then empties
		/// the set of record-right schema names.
		/// </summary>
		public void ClearRightsCache() {
			ClearOperationRightsCache();
			ClearColumnRightsCache();
			ClearUserAdministratedOperationsCache();
            // Данные для обхода 159341
            RealRecordRightSchemaNames.Clear();
		}

		#endregion

		#region Methods: Public

        /// <summary>
        /// Rights on external-service operations for the current user only, since the query is
        /// bound to _currentUserId whatever schema is asked for. The whole map for all schemas is
        /// built once and kept in a session item. Later calls only look up the schema name in it.
        /// </summary>
        public virtual SchemaOperationRightLevels GetExtServiceOperationsRightLevel(string schemaName) {
            // A null result means the map has not been built yet in this session.
            var rightLevels = UserConnectionUtilities.GetSessionCacheItemWithRequestDataCaching<Dictionary<string, SchemaOperationRightLevels>>(
                UserConnection, "CurrentUserLoadedExtServiceOperationRightLevels");
            if (rightLevels == null) {
                rightLevels = new Dictionary<string, SchemaOperationRightLevels>();
                // Picks rows whose admin unit is one of the user's roles and whose Position equals
                // the lowest Position among that user's rows for the same subject schema. Example:
                // the user is in role A (Position 2, CanRead 1) and role B (Position 0, CanEdit 1)
                // for one schema. Only B's row is returned, so the result is CanEdit alone. A's
                // CanRead is not merged in.
                Select userRaleSelect = new Select(UserConnection)
                    .Column("SubjectSchemaUId")
                    .Column("CanRead")
                    .Column("CanAppend")
                    .Column("CanEdit")
                    .Column("CanDelete")
                    .From(ExtServiceOperationsRightSchemaName)
                    .Where()
                        .Exists(new Select(UserConnection).Column(Column.Const(1))
                            .From("SysAdminUnitInRole")
                            .Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(_currentUserId))
                            .And("SysAdminUnitInRole", "SysAdminUnitRoleId")
                            .IsEqual(ExtServiceOperationsRightSchemaName, "SysAdminUnitId"))
                        .And("Position")
                        .IsEqual(new Select(UserConnection).Column(Func.Min("Position")).From(ExtServiceOperationsRightSchemaName).As("MinRightPosition")
                            .Where()
                                .Exists(new Select(UserConnection).Column(Column.Const(1)).From("SysAdminUnitInRole")
                                .Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(_currentUserId))
                                .And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("MinRightPosition", "SysAdminUnitId"))
                            .And("MinRightPosition", "SubjectSchemaUId").IsEqual(ExtServiceOperationsRightSchemaName, "SubjectSchemaUId"))
                    as Select;
                // Newest rows come first, so when two rows share the lowest Position the most
                // recently modified one is read first and kept by the duplicate check below.
                userRaleSelect.OrderByDesc(ExtServiceOperationsRightSchemaName, "ModifiedOn");
                using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
                    using (IDataReader defIdsReader = userRaleSelect.ExecuteReader(dbExecutor)) {
                        while (defIdsReader.Read()) {
                            var rightLevel = SchemaOperationRightLevels.None;
                            var schemaUid = TypeConverter.DBValueToGuid(defIdsReader[0]);
                            // Rows whose schema UId no longer resolves to a schema name are
                            // skipped and never enter the map.
                            var entitySchemaName = FindEntitySchemaNameByUId(schemaUid);
                            if (string.IsNullOrEmpty(entitySchemaName)) {
                                continue;
                            }
                            // A second row for the same schema at the same lowest Position is only
                            // warned about. The first row read stays in effect.
                            if (rightLevels.ContainsKey(entitySchemaName)) {
                                _log.WarnFormat(new LocalizableString("DorraVex.Core", 
                                    "DBSecurityEngine.Exception.Admin.SchemaHasSeveralIdenticalPositionsOnDistributionRightsForOperations")
                                        .ToString(), entitySchemaName);
                                continue;
                            }
                            // Only the value 1 grants a flag. Any other value leaves that flag
                            // off. Example: 1, 0, 1, 0 gives CanRead | CanEdit.
                            if (TypeConverter.DBValueToInt(defIdsReader[1]) == 1) {
                                rightLevel = rightLevel | SchemaOperationRightLevels.CanRead;
                            }
                            if (TypeConverter.DBValueToInt(defIdsReader[2]) == 1) {
                                rightLevel = rightLevel | SchemaOperationRightLevels.CanAppend;
                            }
                            if (TypeConverter.DBValueToInt(defIdsReader[3]) == 1) {
                                rightLevel = rightLevel | SchemaOperationRightLevels.CanEdit;
                            }
                            if (TypeConverter.DBValueToInt(defIdsReader[4]) == 1) {
                                rightLevel = rightLevel | SchemaOperationRightLevels.CanDelete;
                            }
                            // Add cannot hit an existing key here because of the ContainsKey check
                            // above.
                            rightLevels.Add(entitySchemaName, rightLevel);
                        }
                    }
                }
                // The map is stored even when empty, so a user with no rows does not re-run the
                // query on every call.
                UserConnectionUtilities.SetSessionCacheItemWithRequestDataCaching<Dictionary<string, SchemaOperationRightLevels>>(
                    UserConnection, "CurrentUserLoadedExtServiceOperationRightLevels", rightLevels);
            }
            // The lookup uses the schema name resolved from the UId with the dictionary's default
            // case-sensitive comparer. A schema without an entry gets None.
            if (rightLevels.TryGetValue(schemaName, out SchemaOperationRightLevels result)) {
                return result;
            }
            // Доступ запрещен.
            return SchemaOperationRightLevels.None;
        }

        /// <summary>
        /// Задает уровень прав на операции с внешним сервисом для роли (пользователя), после чего сбрасывает кеш прав на операции.
        /// </summary>
        /// <returns> уникальный идентификатор записи права доступа, модифицированного или созданного в результате вызова данного метода.</returns>
        public Guid SetExtServiceOperationsRightLevel(Guid adminUnitId, Guid schemaUId, SchemaOperationRightLevels rightLevel) {
            // The shared writer targets the external-service rights table. The id it returns, for
            // the modified or created record, is what gets logged.
            var id = SetOperationsRightLevelInternal(adminUnitId, schemaUId, rightLevel, null, ExtServiceOperationsRightSchemaName);
            OperationLogger.Instance.LogEntitySchemaExternalServiceRightEdit(UserConnection, id);
            return id;
        }
        
        /// <summary>
        /// Задает уровень прав на операции с внешним сервисом для роли (пользователя), после чего сбрасывает кеш прав на операции.
        /// </summary>
        /// <returns> уникальный идентификатор записи права доступа, модифицированного или созданного в результате вызова данного метода.</returns>
        public Guid SetExtServiceOperationsRightLevel(Guid adminUnitId, string schemaName, SchemaOperationRightLevels rightLevel) {
            // Resolves the name to a UId and delegates, so the write and the log happen once, in
            // the Guid overload.
            var schemaUId = GetEntitySchemaUId(schemaName);
            return SetExtServiceOperationsRightLevel(adminUnitId, schemaUId, rightLevel);
        }

        /// <summary>
        /// Удаляет запись прав доступа, после чего сбрасывает кеш прав на операции.
        /// </summary>
        public void DeleteExtServiceOperationsRightLevel(Guid recordId) {
            // The caller's own administrative operation right is checked before the delete is
            // built.
            CheckCanExecuteOperation("CanChangeEntitySchemaOperationRightLevel");
            var delete = new Delete(UserConnection)
                .From(ExtServiceOperationsRightSchemaName)
                .Where("Id").IsEqual(Column.Parameter(recordId)) as Delete;
            // Logging runs before Execute, with the given record id.
            OperationLogger.Instance.LogEntitySchemaExternalServiceRightDelete(UserConnection, recordId);
            delete.Execute();
        }

        /// <summary>
        /// Задает права на операцию продукта с внешним сервисом в схеме для роли (пользователя), после чего сбрасывает кеш прав на операции.
        /// </summary>
        /// <returns> уникальный идентификатор записи права доступа, модифицированного или созданного в результате вызова данного метода.</returns>
        public Guid SetExtServiceOperationAllowed(Guid adminUnitId, Guid schemaUId, SchemaOperationRightLevels operation, bool isAllowed) {
            // Sets or clears the single operation flag given, through the shared writer, against
            // the external-service rights table.
            var id = SetOperationAllowedInternal(adminUnitId, schemaUId, operation, isAllowed, ExtServiceOperationsRightSchemaName);
            OperationLogger.Instance.LogEntitySchemaExternalServiceRightEdit(UserConnection, id);
            return id;
        }

        /// <summary>
        /// Задает права на операцию продукта с внешним сервисом в схеме для роли (пользователя), после чего сбрасывает кеш прав на операции.
        /// </summary>
        /// <returns> уникальный идентификатор записи права доступа, модифицированного или созданного в результате вызова данного метода.</returns>
        public Guid SetExtServiceOperationAllowed(Guid adminUnitId, string schemaName, SchemaOperationRightLevels operation, bool isAllowed) {
            // Resolves the name, then does the same write and log as the Guid overload.
            var schemaUId = GetEntitySchemaUId(schemaName);
            var id = SetOperationAllowedInternal(adminUnitId, schemaUId, operation, isAllowed, ExtServiceOperationsRightSchemaName);
            OperationLogger.Instance.LogEntitySchemaExternalServiceRightEdit(UserConnection, id);
            return id;
        }

        public virtual SchemaOperationRightLevels GetEntitySchemaOperationsRightLevel(Guid userId, string schemaName) {
            // The current user goes through the concurrent per-session cache instead of the
            // per-user group.
            if (userId == _currentUserId) {
                return GetEntitySchemaOperationsRightLevel(schemaName);
            }

			// Other users' maps are stored in the shared group under the user id's string form.
			string userKey = userId.ToString();
			var loadedRightLevels = LoadedOperationRightLevels[userKey] as Dictionary<string, SchemaOperationRightLevels>;

			// Nothing is loaded while the licence helper is not initialized. loadedRightLevels
			// then stays null and the result comes from the fallbacks further down.
			if (loadedRightLevels == null && UserConnection.LicHelper.IsInitialized) {
				loadedRightLevels = new Dictionary<string, SchemaOperationRightLevels>();
				// Same lowest-Position selection as for external services, on the entity operation
				// rights table and for the given userId. This query has no ordering.
				Select select = new Select(UserConnection)
					.Column("SubjectSchemaUId")
					.Column("CanRead")
					.Column("CanAppend")
					.Column("CanEdit")
					.Column("CanDelete")
					.From(EntitySchemaOperationsRightSchemaName)
					.Where()
						.Exists(new Select(UserConnection).Column(Column.Const(1))
							.From("SysAdminUnitInRole")
							.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
							.And("SysAdminUnitInRole", "SysAdminUnitRoleId")
							.IsEqual(EntitySchemaOperationsRightSchemaName, "SysAdminUnitId"))
						.And("Position")
						.IsEqual(new Select(UserConnection).Column(Func.Min("MinRightPosition", "Position")).From(EntitySchemaOperationsRightSchemaName).As("MinRightPosition")
							.Where()
								.Exists(new Select(UserConnection).Column(Column.Const(1)).From("SysAdminUnitInRole")
								.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
								.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("MinRightPosition", "SysAdminUnitId"))
							.And("MinRightPosition", "SubjectSchemaUId").IsEqual(EntitySchemaOperationsRightSchemaName, "SubjectSchemaUId"))
					as Select;

				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader defIdsReader = select.ExecuteReader(dbExecutor)) {
						while (defIdsReader.Read()) {
							SchemaOperationRightLevels rightLevel = SchemaOperationRightLevels.None;
							string entitySchemaName = FindEntitySchemaNameByUId(UserConnection.DBTypeConverter.DBValueToGuid(defIdsReader[0]));
							if (string.IsNullOrEmpty(entitySchemaName)) {
								continue;
							}
							// Each flag is also granted when the user holds the matching
							// "Everything" operation. Example: a row with CanRead 0 still yields
							// CanRead if the user has CanSelectEverything.
							if (TypeConverter.DBValueToInt(defIdsReader[1]) == 1 || GetCanExecuteOperation("CanSelectEverything", userId)) {
								rightLevel = rightLevel | SchemaOperationRightLevels.CanRead;
							}
							if (TypeConverter.DBValueToInt(defIdsReader[2]) == 1 || GetCanExecuteOperation("CanInsertEverything", userId)) {
								rightLevel = rightLevel | SchemaOperationRightLevels.CanAppend;
							}
							if (TypeConverter.DBValueToInt(defIdsReader[3]) == 1 || GetCanExecuteOperation("CanUpdateEverything", userId)) {
								rightLevel = rightLevel | SchemaOperationRightLevels.CanEdit;
							}
							if (TypeConverter.DBValueToInt(defIdsReader[4]) == 1 || GetCanExecuteOperation("CanDeleteEverything", userId)) {
								rightLevel = rightLevel | SchemaOperationRightLevels.CanDelete;
							}
							// The indexer overwrites, so if two rows tie on the lowest Position,
							// the one read last wins.
							loadedRightLevels[entitySchemaName] = rightLevel;
						}
					}
				}

				// Add licensed operation rights
				var additionalOperationRights = UserConnection.LicHelper.GetUserLicEntitiesOperations(userId);
				var licensedEntities = UserConnection.LicHelper.LicEntities;
				// Licence operations under the key "All" apply to every licensed schema. An absent
				// key contributes 0, which is None.
				var licOpAllRights = (SchemaOperationRightLevels)(additionalOperationRights.ContainsKey("All") ? additionalOperationRights["All"] : 0);
				// The keys are copied to an array first, so the loop walks a fixed snapshot while
				// values in the dictionary are reassigned.
				var loadedRightKeys = new string[loadedRightLevels.Count];
				loadedRightLevels.Keys.CopyTo(loadedRightKeys, 0);
				foreach (string schemaKey in loadedRightKeys) {
					// Schemas outside the licensed entity set keep their database rights
					// unchanged.
					if (!licensedEntities.Contains(schemaKey)) {
						continue;
					}
					var allowedOperations = (SchemaOperationRightLevels)(additionalOperationRights.ContainsKey(schemaKey) ? additionalOperationRights[schemaKey] : 0);
					allowedOperations |= licOpAllRights;
					// Database rights are cut down to what the licence allows for this schema plus
					// "All". Example: database Read|Edit, schema licence Read, "All" 0 gives Read.
					// With neither key present, the rights become None.
					loadedRightLevels[schemaKey] &= allowedOperations;
				}

				// The map is cached even when empty, and only on this licence-initialized path.
				LoadedOperationRightLevels[userKey] = loadedRightLevels;
			}

			// This flag decides which of the three return paths below applies.
			bool isEntitySchemaAdministratedByRecords = GetIsEntitySchemaAdministratedByOperations(schemaName);
			// A cached value is used only for a schema administered by operations that had a row.
			// Administered schemas without a row fall through to the "Everything" defaults.
			if (loadedRightLevels != null && isEntitySchemaAdministratedByRecords && loadedRightLevels.ContainsKey(schemaName)) {
				return loadedRightLevels[schemaName];
			}

			// Schemas not administered by operations get All, unless the licence is initialized
			// and the schema is a licensed entity. In that case only the licensed operations are
			// returned. Example: "All" CanRead and schema CanEdit give Read|Edit.
			if (!isEntitySchemaAdministratedByRecords) {
				var administratedOperations = SchemaOperationRightLevels.All;
				if (!UserConnection.LicHelper.IsInitialized) {
					return administratedOperations;
				}
				var additionalOperationRights = UserConnection.LicHelper.GetUserLicEntitiesOperations(userId);
				if (!UserConnection.LicHelper.LicEntities.Contains(schemaName)) {
					return administratedOperations;
				}
				var licOpAllRights = (SchemaOperationRightLevels)(additionalOperationRights.ContainsKey("All") ? additionalOperationRights["All"] : 0);
				var licOpCurRights = (SchemaOperationRightLevels)(additionalOperationRights.ContainsKey(schemaName) ? additionalOperationRights[schemaName] : 0);
				return licOpAllRights | licOpCurRights;
			}

			// Нет записей в юнит-таблице и операция должна администрироваться только во вне, т.е. для нее права собственно и нет.
			// Альтернативный вариант - проверять права здесь у того, кто администрирует это право, а не у того, кто запрашивает это право.
			// Но при этом расширенный набор прав не будет реализован на неуправляемых таблицах.
			// Тем не менее необходимо учитывать и набор прав схемы, но запрос доступа возможен ВСЕГДА.
			SchemaOperationRightLevels result = SchemaOperationRightLevels.None;
		    // Here the schema is administered by operations, because the other case returned
		    // above. Either no row matched or the map was never loaded.
		    if (isEntitySchemaAdministratedByRecords) {
                // Пользователь - суперпользователь или системный администратор.
				if (GetCanExecuteOperation("CanSelectEverything", userId)) {
					result = result | SchemaOperationRightLevels.CanRead;
				}
				if (GetCanExecuteOperation("CanInsertEverything", userId)) {
					result = result | SchemaOperationRightLevels.CanAppend;
				}
				if (GetCanExecuteOperation("CanUpdateEverything", userId)) {
					result = result | SchemaOperationRightLevels.CanEdit;
				}
				if (GetCanExecuteOperation("CanDeleteEverything", userId)) {
					result = result | SchemaOperationRightLevels.CanDelete;
				}
			}
			return result;
		}

		/// <summary>
		/// Current-user variant. Rights are cached per schema in a concurrent dictionary, filled on
		/// demand, and every returned value passes through AddlLicRights.
		/// </summary>
		public virtual SchemaOperationRightLevels GetEntitySchemaOperationsRightLevel(string schemaName) {
            if (schemaName == null) {
                return SchemaOperationRightLevels.None;
            }
			// The field is read once into a local, so a concurrent clear that nulls it does not
			// affect the rest of this call.
			ConcurrentDictionary<string, SchemaOperationRightLevels> loadedRightLevels = CurrentUserLoadedOperationRightLevels;
			if (loadedRightLevels == null && UserConnection.LicHelper.IsInitialized) {
				// Built only while the licence helper is initialized. Otherwise the method falls
				// through to the uncached returns below.
				loadedRightLevels = GetEntitySchemaOperationsRightLevels(null);
				CurrentUserLoadedOperationRightLevels = loadedRightLevels;
			}
			
			bool isEntitySchemaAdministratedByRecords = GetIsEntitySchemaAdministratedByOperations(schemaName);
			if (loadedRightLevels != null && isEntitySchemaAdministratedByRecords) {
				if (loadedRightLevels.ContainsKey(schemaName)) {
					// The stored value is the level before AddlLicRights. AddlLicRights is applied
					// again on each read.
					return AddlLicRights(schemaName, loadedRightLevels[schemaName]);					
				}
				// On a miss, rights for just this schema are queried. Whatever is found, or the
				// default level, is cached, so the next call for this schema is a hit.
				var rigths = GetEntitySchemaOperationsRightLevels(schemaName);

				if (rigths.ContainsKey(schemaName))
					loadedRightLevels.TryAdd(schemaName, rigths[schemaName]);
				else {
					var currentRight = GetDefOperationRightLevel(isEntitySchemaAdministratedByRecords);
					loadedRightLevels.TryAdd(schemaName, currentRight);
				}

				// Reading back from the dictionary returns the stored entry even when a concurrent
				// TryAdd won.
				return AddlLicRights(schemaName, loadedRightLevels[schemaName]);
			}

			if (!isEntitySchemaAdministratedByRecords) {
				// Schemas not administered by operations start from All before AddlLicRights.
				return AddlLicRights(schemaName, SchemaOperationRightLevels.All);
			}
			// Reached only when no cache could be built and the schema is administered by
			// operations. This default is not cached.
			return GetDefOperationRightLevel(isEntitySchemaAdministratedByRecords);
	
		}

        /// <summary>
        /// Задает уровень прав на операции с записями с записями в схеме для роли (пользователя), после чего сбрасывает кеш прав на операции.
        /// </summary>
        /// <returns> уникальный идентификатор записи права доступа, модифицированного или созданного в результате вызова данного метода.</returns>
        public Guid SetEntitySchemaOperationsRightLevel(Guid adminUnitId, Guid schemaUId, SchemaOperationRightLevels rightLevel) {
			var id = SetOperationsRightLevelInternal(adminUnitId, schemaUId, rightLevel, null, EntitySchemaOperationsRightSchemaName);
            OperationLogger.Instance.LogEntitySchemaOperationRightEdit(UserConnection, id);
            return id;
        }
        
        /// <summary>
        /// Задает уровень прав на операции с записями с записями в схеме для роли (пользователя), после чего сбрасывает кеш прав на операции.
        /// </summary>
        /// <returns> уникальный идентификатор записи права доступа, модифицированного или созданного в результате вызова данного метода.</returns>
        public Guid SetEntitySchemaOperationsRightLevel(Guid adminUnitId, string schemaName, SchemaOperationRightLevels rightLevel) {
            var schemaUId = GetEntitySchemaUId(schemaName);
			return SetEntitySchemaOperationsRightLevel(adminUnitId, schemaUId, rightLevel);
        }

        /// <summary>
        /// Задает уровень прав на операции с записями с записями в схеме для роли (пользователя), после чего сбрасывает кеш прав на операции.
        /// </summary>
        /// <returns> уникальный идентификатор записи права доступа, модифицированного или созданного в результате вызова данного метода.</returns>
        public Guid SetEntitySchemaOperationsRightLevel(Guid adminUnitId, EntitySchema schema, SchemaOperationRightLevels rightLevel) {
            return SetEntitySchemaOperationsRightLevel(adminUnitId, schema.UId, rightLevel);
		}

        /// <summary>
        /// A known schema uses the EntitySchema overload. An unknown name falls back to a default
        /// name derived from the string.
        /// </summary>
        public virtual string GetRecordRightsSchemaName(string sourceSchema) {
            EntitySchema schema = UserConnection.EntitySchemaManager.FindInstanceByName(sourceSchema);
            if (schema != null) {
                return GetRecordRightsSchemaName(schema);
            }
            return GetRecordRightsSchemaDefName(sourceSchema);
        }

        /// <summary>
        /// Every flag in operation must be present. Example: operation Read|Edit with level Read
        /// gives Read, which is not Read|Edit, so the result is false. Passing None always gives
        /// true.
        /// </summary>
        public virtual bool GetIsEntitySchemaOperationAllowed(Guid userId, string schemaName, SchemaOperationRightLevels operation) {
			var rightLevel = GetEntitySchemaOperationsRightLevel(userId, schemaName);
			return (rightLevel & operation).Equals(operation);
		}

		public virtual bool GetIsEntitySchemaOperationAllowed(string schemaName, SchemaOperationRightLevels operation) {
			// Same test, but through the current user's cached levels.
			var rightLevel = GetEntitySchemaOperationsRightLevel(schemaName);
			return (rightLevel & operation).Equals(operation);
		}

		public Guid SetEntitySchemaOperationAllowed(Guid adminUnitId, Guid schemaUId, SchemaOperationRightLevels operation, bool isAllowed) {
			// Sets or clears one flag in the entity operation rights table through the shared
			// writer, then logs the record id.
			var id = SetOperationAllowedInternal(adminUnitId, schemaUId, operation, isAllowed, EntitySchemaOperationsRightSchemaName);
            OperationLogger.Instance.LogEntitySchemaOperationRightEdit(UserConnection, id);
            return id;
		}

		public Guid SetEntitySchemaOperationAllowed(Guid adminUnitId, string schemaName, SchemaOperationRightLevels operation, bool isAllowed) {
            // Resolves the name, then delegates to the Guid overload, which writes and logs.
            var schemaUId = GetEntitySchemaUId(schemaName);
			return SetEntitySchemaOperationAllowed(adminUnitId, schemaUId, operation, isAllowed);
		}

		public Guid SetEntitySchemaOperationAllowed(Guid adminUnitId, EntitySchema schema, SchemaOperationRightLevels operation, bool isAllowed) {
			return SetEntitySchemaOperationAllowed(adminUnitId, schema.UId, operation, isAllowed);
		}

		/// <summary>
		/// Equivalent to HasFlag(CanRead) on the given user's level.
		/// </summary>
		public bool GetIsEntitySchemaReadingAllowed(Guid userId, string schemaName) {
			var rightLevel = GetEntitySchemaOperationsRightLevel(userId, schemaName);
			return (rightLevel & SchemaOperationRightLevels.CanRead).Equals(SchemaOperationRightLevels.CanRead);
		}

        /// <summary>
        /// Unlike the append, edit and delete checks for the current user, a denied read is not
        /// logged here.
        /// </summary>
        public virtual bool GetIsEntitySchemaReadingAllowed(string schemaName) {
			var rightLevel = GetEntitySchemaOperationsRightLevel(schemaName);
            return rightLevel.HasFlag(SchemaOperationRightLevels.CanRead);
        }

		public Guid SetEntitySchemaReadingAllowed(Guid adminUnitId, string schemaName, bool isAllowed) {
			return SetEntitySchemaOperationAllowed(adminUnitId, schemaName, SchemaOperationRightLevels.CanRead, isAllowed);
		}

		public Guid SetEntitySchemaReadingAllowed(Guid adminUnitId, EntitySchema schema, bool isAllowed) {
			return SetEntitySchemaOperationAllowed(adminUnitId, schema.UId, SchemaOperationRightLevels.CanRead, isAllowed);
		}

		public bool GetIsEntitySchemaAppendingAllowed(Guid userId, string schemaName) {
			var rightLevel = GetEntitySchemaOperationsRightLevel(userId, schemaName);
			return rightLevel.HasFlag(SchemaOperationRightLevels.CanAppend);
		}

		/// <summary>
		/// A denied append by the current user is written to the operation log before returning
		/// false.
		/// </summary>
		public virtual bool GetIsEntitySchemaAppendingAllowed(string schemaName) {
			var rightLevel = GetEntitySchemaOperationsRightLevel(schemaName);
			var result = rightLevel.HasFlag(SchemaOperationRightLevels.CanAppend);
			if (!result) {
				OperationLogger.Instance.LogDeniedOperationAppend(UserConnection, schemaName);
			}
			return result;
		}

		public Guid SetEntitySchemaAppendingAllowed(Guid adminUnitId, string schemaName, bool isAllowed) {
			return SetEntitySchemaOperationAllowed(adminUnitId, schemaName, SchemaOperationRightLevels.CanAppend, isAllowed);
		}

		public Guid SetEntitySchemaAppendingAllowed(Guid adminUnitId, EntitySchema schema, bool isAllowed) {
			return SetEntitySchemaOperationAllowed(adminUnitId, schema.UId, SchemaOperationRightLevels.CanAppend, isAllowed);
		}

		public bool GetIsEntitySchemaEditingAllowed(Guid userId, string schemaName) {
			var rightLevel = GetEntitySchemaOperationsRightLevel(userId, schemaName);
			return rightLevel.HasFlag(SchemaOperationRightLevels.CanEdit);
		}

		/// <summary>
		/// A denied edit by the current user is logged, as for append.
		/// </summary>
		public bool GetIsEntitySchemaEditingAllowed(string schemaName) {
			var rightLevel = GetEntitySchemaOperationsRightLevel(schemaName);
			var result = rightLevel.HasFlag(SchemaOperationRightLevels.CanEdit);
			if (!result) {
				OperationLogger.Instance.LogDeniedOperationEdit(UserConnection, schemaName);
			}
			return result;
		}

		public Guid SetEntitySchemaEditingAllowed(Guid adminUnitId, string schemaName, bool isAllowed) {
			return SetEntitySchemaOperationAllowed(adminUnitId, schemaName, SchemaOperationRightLevels.CanEdit, isAllowed);
		}

		public Guid SetEntitySchemaEditingAllowed(Guid adminUnitId, EntitySchema schema, bool isAllowed) {
			return SetEntitySchemaOperationAllowed(adminUnitId, schema.UId, SchemaOperationRightLevels.CanEdit, isAllowed);
		}

		public bool GetIsEntitySchemaDeletingAllowed(Guid userId, string schemaName) {
			var rightLevel = GetEntitySchemaOperationsRightLevel(userId, schemaName);
			return (rightLevel & SchemaOperationRightLevels.CanDelete).Equals(SchemaOperationRightLevels.CanDelete);
		}

	    /// <summary>
	    /// A denied delete by the current user is logged, as for append and edit.
	    /// </summary>
	    public virtual bool GetIsEntitySchemaDeletingAllowed(string schemaName) {
			var rightLevel = GetEntitySchemaOperationsRightLevel(schemaName);
			var result = (rightLevel & SchemaOperationRightLevels.CanDelete).Equals(SchemaOperationRightLevels.CanDelete);
			if (!result) {
				OperationLogger.Instance.LogDeniedOperationDelete(UserConnection, schemaName);
			}
			return result;
		}

        /// <summary>
        /// Uses record-level rights for one record, not the schema operation level used by the
        /// other delete checks.
        /// </summary>
        public bool GetIsEntitySchemaRecordDeletingAllowed(EntitySchema schema, Guid recordId) {
            SchemaRecordRightLevels rightLevel = GetEntitySchemaRecordRightLevel(schema, recordId);
            return rightLevel.HasFlag(SchemaRecordRightLevels.CanDelete);
        }

		public Guid SetEntitySchemaDeletingAllowed(Guid adminUnitId, string schemaName, bool isAllowed) {
			return SetEntitySchemaOperationAllowed(adminUnitId, schemaName, SchemaOperationRightLevels.CanDelete, isAllowed);
		}

		public Guid SetEntitySchemaDeletingAllowed(Guid adminUnitId, EntitySchema schema, bool isAllowed) {
			return SetEntitySchemaOperationAllowed(adminUnitId, schema.UId, SchemaOperationRightLevels.CanDelete, isAllowed);
		}

        /// <summary>
        /// Column rights for an arbitrary user. The operation must first be allowed on the schema,
        /// or the result is Deny. Schemas not administered by columns grant CanEdit on every
        /// column. Results are cached in LoadedColumnRightLevels per user id string, keyed
        /// "SchemaName.ColumnValueName", for example "Contact.Name", and a lookup column also
        /// "SchemaName.ColumnName", for example "Contact.Account".
        /// </summary>
        public virtual EntitySchemaColumnRightLevel GetEntitySchemaColumnRightLevel(Guid userId, string schemaName, string columnName, SchemaOperationRightLevels operation) {
            // The current user goes to the overload that reads the current-user column map.
            if (userId == _currentUserId) {
                return GetEntitySchemaColumnRightLevel(schemaName, columnName, operation);
            }

			// The schema operation right is checked first. Denied operations make every column
			// Deny.
			if (!GetIsEntitySchemaOperationAllowed(userId, schemaName, operation)) {
				return EntitySchemaColumnRightLevel.Deny;
			}
            if (!GetIsEntitySchemaAdministratedByColumns(schemaName)) {
                return EntitySchemaColumnRightLevel.CanEdit;
            }
			
			// The requested key is built from columnName as given, so it matches either a column
			// value name key or a lookup column's name key.
			string userKey = userId.ToString();
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Length = 0;
			stringBuilder.Append(schemaName);
			stringBuilder.Append(".");
			stringBuilder.Append(columnName);
			string loadedRightKey = stringBuilder.ToString();
			// A cached map is used as is. A key missing from it means Deny.
			var loadedRightLevels = LoadedColumnRightLevels[userKey] as Dictionary<string, EntitySchemaColumnRightLevel>;

			if (loadedRightLevels != null) {
				EntitySchemaColumnRightLevel loadedRightLevel = EntitySchemaColumnRightLevel.Deny;
				if (loadedRightLevels.ContainsKey(loadedRightKey)) {
					loadedRightLevel = loadedRightLevels[loadedRightKey];
				}
				// Values read from the cache are passed through the "Everything" adjustment for
				// this user on each hit.
				return ApplyEverythingEntitySchemaColumnRightLevel(loadedRightLevel, userId);
			}

			// Все колонки администрируемых схем предоставим всем. Эти права по идее должны переопределиться в SysEntitySchemaColumnRight.
			// По сути это значит, что в SysEntitySchemaColumnRight эти колонки не хранятся вообще, а только схема, на которую они ссылаются.
			loadedRightLevels = new Dictionary<string, EntitySchemaColumnRightLevel>();

			// Seeds CanEdit for every used column of every schema administered by columns, so only
			// columns with rows in the rights table differ from CanEdit. Columns with usage type
			// None get no key and end up Deny.
			foreach (var schemaItem in UserConnection.EntitySchemaManager.GetItems()) {
				if (!GetIsEntitySchemaAdministratedByColumns(schemaItem.Name))
					continue;
				EntitySchema schema = schemaItem.Instance;
				foreach (var entitySchemaColumn in schema.Columns) {
					if (entitySchemaColumn.UsageType == EntitySchemaColumnUsageType.None) {
						continue;
					}
					// The builder is reused, so Length is reset before every key.
					stringBuilder.Length = 0;
					stringBuilder.Append(schema.Name);
					stringBuilder.Append(".");
					stringBuilder.Append(entitySchemaColumn.ColumnValueName);
					string rightKey = stringBuilder.ToString();
					loadedRightLevels[rightKey] = EntitySchemaColumnRightLevel.CanEdit;
					// Lookup columns get a second key under the column name, so either form of the
					// name finds the same right.
					if (entitySchemaColumn.IsLookupType) {
						stringBuilder.Length = 0;
						stringBuilder.Append(schema.Name);
						stringBuilder.Append(".");
						stringBuilder.Append(entitySchemaColumn.Name);
						rightKey = stringBuilder.ToString();
						loadedRightLevels[rightKey] = EntitySchemaColumnRightLevel.CanEdit;
					}
				}
			}
                
            // Tracks only keys set from database rows. The seeded CanEdit keys do not block a row
            // from overriding them.
            var readRightKeys = new HashSet<string>();
            // Lowest-Position selection per pair of schema and column among the user's roles, so
            // different columns of one schema can be decided by different roles.
            Select select = new Select(UserConnection)
				.Column("SubjectSchemaUId")
				.Column("SubjectColumnUId")
				.Column("RightLevel")
				.From("SysEntitySchemaColumnRight")
				.Where()
					.Exists(new Select(UserConnection).Column(Column.Const(1))
						.From("SysAdminUnitInRole")
						.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
						.And("SysAdminUnitInRole", "SysAdminUnitRoleId")
						.IsEqual("SysEntitySchemaColumnRight", "SysAdminUnitId"))
					.And("Position")
					.IsEqual(new Select(UserConnection).Column(Func.Min("MinRightPosition", "Position")).From("SysEntitySchemaColumnRight").As("MinRightPosition")
						.Where()
							.Exists(new Select(UserConnection).Column(Column.Const(1)).From("SysAdminUnitInRole")
							.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
							.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("MinRightPosition", "SysAdminUnitId"))
						.And("MinRightPosition", "SubjectSchemaUId").IsEqual("SysEntitySchemaColumnRight", "SubjectSchemaUId")
						.And("MinRightPosition", "SubjectColumnUId").IsEqual("SysEntitySchemaColumnRight", "SubjectColumnUId"))
				as Select;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader defIdsReader = select.ExecuteReader(dbExecutor)) {
					while (defIdsReader.Read()) {
						var subjectSchemaUId = defIdsReader.GetColumnValue<Guid>("SubjectSchemaUId");
						var subjectColumnUId = defIdsReader.GetColumnValue<Guid>("SubjectColumnUId");
						string entitySchemaName = FindEntitySchemaNameByUId(subjectSchemaUId);
						// Rows for unknown schemas, or schemas not administered by columns, are
						// ignored.
						if (string.IsNullOrEmpty(entitySchemaName) || !GetIsEntitySchemaAdministratedByColumns(subjectSchemaUId)) {
							continue;
						}
						stringBuilder.Length = 0;
						stringBuilder.Append(entitySchemaName);
						stringBuilder.Append(".");
						// The key uses the column value name resolved from both UIds, matching the
						// seeded keys.
						stringBuilder.Append(GetEntitySchemaColumnValueName(subjectSchemaUId, subjectColumnUId));
						var rightKey = stringBuilder.ToString();
						// A row overrides the CanEdit default; of several rows for one key, the first
						// read is kept.
						if (!readRightKeys.Add(rightKey)) {
							continue;
						}
						// The stored integer is cast to the enum, then the user's "Everything"
						// operations are applied before caching.
						var defaultRightLevel = (EntitySchemaColumnRightLevel)defIdsReader.GetColumnValue<int>("RightLevel");
						defaultRightLevel = ApplyEverythingEntitySchemaColumnRightLevel(defaultRightLevel, userId);
						loadedRightLevels[rightKey] = defaultRightLevel;
						// If the manager item is not found, the null-conditional chain yields null
						// and no lookup-name key is added.
						EntitySchemaColumn subjectColumn = FindEntitySchemaManagerItem(subjectSchemaUId)?.ForceGetInstance()
							.Columns.FindByUId(subjectColumnUId);
						if (subjectColumn != null && subjectColumn.IsLookupType) {
							// Gives the lookup name key the same level as the value name key just
							// set.
							loadedRightLevels[entitySchemaName + "." + subjectColumn.Name] = defaultRightLevel;
						}
					}
				}
			}
			// The full map is cached even when the requested key is absent, so later calls for
			// this user skip the schema walk and the query.
			LoadedColumnRightLevels[userKey] = loadedRightLevels;
			// On this first load the stored value is returned without another "Everything" pass.
			// Seeded CanEdit entries come back as CanEdit.
			if (loadedRightLevels.ContainsKey(loadedRightKey)) {
				return loadedRightLevels[loadedRightKey];
			}
            return EntitySchemaColumnRightLevel.Deny;
        }

        public virtual EntitySchemaColumnRightLevel GetEntitySchemaColumnRightLevel(string schemaName, string columnName, SchemaOperationRightLevels operation) {
			// Current-user path: the operation check and the columns check come first, as in the
			// per-user overload.
			if (!GetIsEntitySchemaOperationAllowed(schemaName, operation)) {
				return EntitySchemaColumnRightLevel.Deny;
			}
            if (!GetIsEntitySchemaAdministratedByColumns(schemaName)) {
                return EntitySchemaColumnRightLevel.CanEdit;
            }
			// Unlike the per-user overload, the key is built from the column UId via
			// GetEntitySchemaColumnRightIndexName, not by joining names.
			Guid columnUId = GetEntitySchemaColumnUId(schemaName, columnName);
			string rightKey = GetEntitySchemaColumnRightIndexName(schemaName, columnUId);
			// Read straight from the current-user field, with no loading here. A missing key means
			// Deny before the "Everything" adjustment.
			Dictionary<string, EntitySchemaColumnRightLevel> loadedRightLevels = CurrentUserLoadedColumnRightLevels;
			var loadedRightLevel = EntitySchemaColumnRightLevel.Deny;
			if (loadedRightLevels.ContainsKey(rightKey)) {
				loadedRightLevel = loadedRightLevels[rightKey];
			}
			return ApplyEverythingEntitySchemaColumnRightLevel(loadedRightLevel);
        }

		public virtual EntitySchemaColumnRightLevel GetEntitySchemaColumnRightLevel(Guid schemaUId, Guid columnUId, SchemaOperationRightLevels operation) {
			// Both UIds are turned into names, and the result comes from the current-user string
			// overload.
			return GetEntitySchemaColumnRightLevel(FindEntitySchemaNameByUId(schemaUId), GetEntitySchemaColumnValueName(schemaUId, columnUId), operation);
		}

		public Guid SetEntitySchemaColumnRightLevel(Guid adminUnitId, string schemaName, string columnName, EntitySchemaColumnRightLevel rightLevel) {
			// Both names are resolved to UIds before the write.
			var schemaUId = GetEntitySchemaUId(schemaName);
			var columnUId = GetEntitySchemaColumnUId(schemaName, columnName);
			return SetEntitySchemaColumnRightLevel(adminUnitId, schemaUId, columnUId, rightLevel, null);
		}

		#endregion
	}
}
