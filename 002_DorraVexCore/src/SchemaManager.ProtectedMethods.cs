/*
 * Provides the protected steps a generic schema manager uses for several jobs: saving a designed
 * schema item, loading its items with their captions and user properties from the database, and
 * creating new schemas by cloning a base schema. It also builds runtime schemas from stored
 * hierarchy metadata and reads and writes localizable resources. A save runs, in order: rights,
 * package and name checks, a cancellable saving event, the database write, the changed event,
 * cache cleanup and a new token. Item loading replaces or extends the shared SchemaManagerItems
 * collection, clearing AllItems, Items, MetaItems and MetaDataInstances inside the write lock.
 * Cached metadata instances are read under _lockIndex.
 */
namespace DorraVex.Core
{
	using System;
	using System.CodeDom;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Globalization;
	using System.Linq;
	using System.IO;
	using System.Reflection;
	using System.Resources;
	using System.Runtime.CompilerServices;
	using System.Security;
	using System.Security.Cryptography;
	using global::Common.Logging;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Process;
	using Newtonsoft.Json;

	/// <summary>
	/// Represents base class for managers, based on Shema classes.
	/// </summary>
	/// <typeparam name="TSchemaManagerSchema">Schema type based on Schema class.</typeparam>
	public abstract partial class SchemaManager<TSchemaManagerSchema> : Manager<ISchemaManagerItem<TSchemaManagerSchema>, TSchemaManagerSchema>, ISchemaManager, ISourceCodeSchemaManager
			where TSchemaManagerSchema: Schema, ISchemaManagerSchema<TSchemaManagerSchema>, IManagerItemInstance, ICloneable
	{

		#region Properties: Protected


		#endregion

		#region Methods: Protected

		/// <summary>
		/// Turns name-prefix validation on and passes the call to the next overload, which in turn
		/// adds no source-control lock.
		/// </summary>
		protected virtual bool InternalSaveSchema(ISchemaManagerItem<TSchemaManagerSchema> designItem, Guid packageUId,
				bool removeDesignItem, UserConnection userConnection, bool generateBundles) {
			return InternalSaveSchema(designItem, packageUId, removeDesignItem, userConnection, generateBundles, true);
		}

		/// <summary>
		/// Saves the changes made to the schema.
		/// </summary>
		/// <param name="designItem">Item which is edited in designer mode.</param>
		/// <param name="packageUId">Unique identifier of a package in which a schema will be saved.</param>
		/// <param name="removeDesignItem">Flag indicating whether the element should be deleted in the design area.</param>
		/// <param name="userConnection">Object which describes the user connection to the database.</param>
		/// <param name="generateBundles">Generates the bundle with attached file after saving the schema</param>
		/// <param name="validateNamePrefixes">Should validate checking prefix.</param>
		/// <returns>Returns true if the item at design time was saved successfully in the database.</returns>
		protected virtual bool InternalSaveSchema(ISchemaManagerItem<TSchemaManagerSchema> designItem, Guid packageUId,
				bool removeDesignItem, UserConnection userConnection, bool generateBundles, bool validateNamePrefixes) {
			// Passes false for lockSchemaInSourceControlStorage, so saves through this overload do
			// not lock the schema in source-control storage.
			return InternalSaveSchema(designItem, packageUId, removeDesignItem, userConnection, 
				generateBundles, validateNamePrefixes, false);
		}

		/// <summary>
		/// Performs the save that the shorter overloads lead to. It returns false when a saving
		/// handler cancels or the database write fails. In both cases the changed event, session
		/// cleanup, cache removal and token update are skipped.
		/// </summary>
		protected virtual bool InternalSaveSchema(ISchemaManagerItem<TSchemaManagerSchema> designItem, Guid packageUId,
				bool removeDesignItem, UserConnection userConnection, bool generateBundles, bool validateNamePrefixes, bool lockSchemaInSourceControlStorage) {
			// Rights, foreign-package and name checks all run before any subscriber sees the
			// saving event.
			CheckOperationHasUserRights(userConnection, designItem.Name);
			CheckIsPackageForeign(designItem, packageUId, userConnection);
			TSchemaManagerSchema schema = designItem.Instance;
			CheckIsValidSchemaName(userConnection, validateNamePrefixes, schema);
			var beforeSaveEventArgs = new SchemaManagerItemBeforeSaveEventArgs(designItem);
			OnItemSaving(beforeSaveEventArgs);
			// A handler of the saving event can cancel it. The method then returns false before
			// anything is written.
			if (beforeSaveEventArgs.IsCanceled) {
				return false;
			}
			// The item is assigned from its own instance after the saving handlers ran and before
			// the database write.
			designItem.Assign(schema);
			if (!InternalSaveSchemaInDB(designItem, packageUId, removeDesignItem, userConnection, validateNamePrefixes, lockSchemaInSourceControlStorage)) {
				return false;
			}
			var afterSaveEventArgs = new SchemaManagerItemAfterSaveEventArgs(designItem, false, userConnection);
			OnChanged(afterSaveEventArgs);
			if (removeDesignItem) {
				RemoveDesignedItemFromSessionData(designItem);
			}
			// The schema is dropped from the metadata cache, so later reads load the saved version
			// rather than the old cached one.
			RemoveSchemaFromMetaDataCache(designItem);
			// The timestamp goes on the item found by RealUId, which can differ from the design
			// item object itself. It is stored in UTC.
			GetItemByRealUId(designItem.RealUId).ModifiedOn = DateTime.UtcNow;
			GenerateToken();
			return true;
		}

		/// <summary>
		/// Appends the C# extension, for example "Account" gives "Account.cs".
		/// </summary>
		protected virtual string GetGeneratedItemPrefix(string name) {
			return name + ".cs";
		}

		/// <summary>
		/// Initializes user properties in the items using data from the database.
		/// </summary>
		protected virtual void InitializeUserPropertiesForAllItems(Guid workspaceId) {
			// Properties come back keyed by item Id for this manager name and workspace. Each set
			// is applied to the item in AllItems with that Id.
			foreach (var schemaProperties in SysUserPropertyHelper.GetProperties(Name, workspaceId)) {
				ISchemaManagerItem managerItem = AllItems.FirstOrDefault(x => x.Id == schemaProperties.Key);
				if (managerItem != null) {
					managerItem.UserProperties.SetValues(schemaProperties.Value);
				} else {
					// An Id with no matching item throws. Items handled earlier in the loop keep
					// the values already set on them.
					throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "Common.Exception.ItemByNameNotFound"),
						schemaProperties.Key.ToString());
				}
			}
		}

		protected virtual void InitializeUserPropertiesForItem(ISchemaManagerItem managerItem) {
			var properties = SysUserPropertyHelper.GetProperties(managerItem);
			managerItem.UserProperties.SetValues(properties);
		}
		
		/// <summary>
		/// Does nothing unless the caption optimization flag is on. Otherwise it reads localized
		/// captions in one query that joins schema, package, localization and culture rows.
		/// </summary>
		protected virtual void InitializeItemsCaption(Guid itemUId) {
			if (GlobalAppSettings.FeatureUseSchemaManagerCaptionOptimization) {
				// The workspace filter uses Workspace.Id only when that column is loaded;
				// otherwise it filters on Guid.Empty.
				Guid workspaceId = Workspace.IsColumnValueLoaded(SysSchemaIdParameterName)
					? Workspace.Id
					: Guid.Empty;
				var select = new Select(SystemUserConnectionInject)
					.Column("SysSchema", SysSchemaUIdParameterName).As("RealUId")
					.Column("SysCulture", SysSchemaNameParameterName).As("CultureName")
					.Column("SysSchemaLcz", "Caption").As("Caption")
					.From("SysSchema")
					.InnerJoin("SysPackage")
						.On("SysPackage", SysSchemaIdParameterName).IsEqual("SysSchema", "SysPackageId")
					.InnerJoin("SysSchemaLcz")
						.On("SysSchemaLcz", "RecordId").IsEqual("SysSchema", SysSchemaIdParameterName)
					.InnerJoin("SysCulture")
						.On("SysCulture", SysSchemaIdParameterName).IsEqual("SysSchemaLcz", "SysCultureId")
					.Where("SysPackage", "SysWorkspaceId")
						.IsEqual(Column.Parameter(workspaceId))
						.And("SysSchema", "ManagerName").IsEqual(Column.Parameter(Name))
						.And("SysCulture", "Active").IsEqual(Column.Parameter(true)) as Select;
				// An empty itemUId loads captions for every schema of this manager. A non-empty
				// one restricts the query to that single schema.
				if (!itemUId.IsEmpty()) {
					select.And("SysSchema", SysSchemaUIdParameterName).IsEqual(Column.Parameter(itemUId));
				}
				select.ExecuteReader(dr => {
					var realUId = dr.GetColumnValue<Guid>("RealUId");
					var cultureName = dr.GetColumnValue<string>("CultureName");
					var item = GetItemByRealUId(realUId);
					// Rows for schemas that this manager has no item for are skipped rather than
					// failing the read.
					if (item == null) {
						return;
					}
					// One row arrives per schema and active culture, so an item receives one
					// caption for each culture returned.
					item.SetCaptionValue(new CultureInfo(cultureName), dr.GetColumnValue<string>("Caption"));
				});
			}
		}
		
		/// <summary>
		/// Loads items for the workspace, either all of them (empty itemUId) or one. It marks the
		/// manager as initialized and always returns true.
		/// </summary>
		protected virtual bool InitializeItems(Guid itemUId) {
			var workspaceId = Workspace.IsColumnValueLoaded(SysSchemaIdParameterName)
				? Workspace.Id
				: Guid.Empty;
			var items = CreateItems(itemUId, workspaceId);
			// A full reload under the synchronization flag fills a new collection first and swaps
			// it in under the write lock. Readers then never see a half-filled collection.
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization && itemUId.IsEmpty()) {
				var newSchemaManagerItems = new SchemaManagerItemCollection<TSchemaManagerSchema>(this);
				// Event handlers move from the old collection to the new one before it is filled.
				UnsubscribeFromEvents(SchemaManagerItems);
				SubscribeForEvents(newSchemaManagerItems);
				foreach (var item in items) {
					newSchemaManagerItems.CheckByRealUId(item);
					newSchemaManagerItems.Add(item);
				}
				ExecuteWithinWriteLock(() => {
					SchemaManagerItems = newSchemaManagerItems;
					// The derived lists are nulled and the meta item and metadata instance caches
					// are replaced with empty ones, so nothing built from the old collection is
					// kept.
					AllItems = null;
					Items = null;
					MetaItems = new ManagerItemCollection<ISchemaManagerItem<TSchemaManagerSchema>>();
					MetaDataInstances = new Dictionary<Guid, Dictionary<Guid, TSchemaManagerSchema>>();
					// Only with ThreadSafeInitializeItems is the items collection rebuilt inside
					// the same lock as the swap.
					if (GlobalAppSettings.ThreadSafeInitializeItems) {
						InitializeItemsCollection();
					}
				});
			} else {
				// This path adds into the existing collection. It subscribes only on the first
				// initialization, so repeated calls do not subscribe again.
				if (!IsItemsInitialized) {
					SubscribeForEvents(SchemaManagerItems);
				}
				items.ForEach(Add);
			}
			// User properties are loaded only on a full load, not when a single item is
			// initialized.
			if (CanUseUserProperties && itemUId.IsEmpty()) {
				InitializeUserPropertiesForAllItems(workspaceId);
			}
			IsItemsInitialized = true;
			return true;
		}

		/// <summary>
		/// Loads every item, because Guid.Empty means no single-item filter.
		/// </summary>
		protected virtual bool InitializeItems() {
			return InitializeItems(Guid.Empty);
		}

		/// <summary>
		/// Builds a new item and its schema instance. A null base schema falls back to DefSchema.
		/// Id is random, while UId and RealUId both take uid. The owner is the connection's current
		/// user, and the parent is the base schema's UId.
		/// </summary>
		protected virtual ISchemaManagerItem<TSchemaManagerSchema> InternalCreateSchema(string name, TSchemaManagerSchema baseSchema, UserConnection userConnection,
					Guid uid, bool fromMetaData = false) {
			if (baseSchema == null) {
				baseSchema = DefSchema;
			}
			ISchemaManagerItem<TSchemaManagerSchema> item = CreateItem();
			item.UserConnection = userConnection;
			item.Id = Guid.NewGuid();
			item.UId = uid;
			item.RealUId = uid;
			item.Name = name;
			item.UserId = userConnection.CurrentUser.Id;
			item.ParentUId = baseSchema.UId;
			// The cloned instance and the item are linked both ways before the item is returned.
			TSchemaManagerSchema instance = InternalCreateSchema(item.Id, item.UId, item.RealUId, item.Name, baseSchema, fromMetaData);
			instance.ManagerItem = item;
			item.Instance = instance;
			return item;
		}

		protected virtual void LoadLocalizableValues(TSchemaManagerSchema schemaManagerItemSchema) {
			schemaManagerItemSchema.LoadLocalizableValues();
		}
		
		/// <summary>
		/// The only metadata change made here is recording whether the schema extends its parent.
		/// </summary>
		protected virtual void ModifyMetaDataProperty(JsonDataDifferencePackage package, TSchemaManagerSchema schema) {
			AddSchemaExtendParentItem(package, schema.ExtendParent); 
		}

		protected virtual Guid ForceGetCustomPackageUId(UserConnection userConnection) {
			return WorkspaceUtilities.ForceGetCustomPackageUId(userConnection);
		}

		/// <summary>
		/// Order matters: the item Id and custom package UId go into session data first, then the
		/// events process, default event handler properties and default method tasks are built. The
		/// instance is stored last. It is passed through an as-cast to MetaSchema, so an instance
		/// of another type is stored as null.
		/// </summary>
		protected virtual void SaveDesignedItemAdditionalData(UserConnection userConnection,
					ISchemaManagerItem managerItem, Guid customPackageUId) {
			Guid itemUId = managerItem.UId;
			Guid itemId = managerItem.Id;
			SaveDesignedItemIdInSessionData(userConnection, itemUId, itemId);
			SaveDesignedItemPackageUIdInSessionData(userConnection, itemUId, customPackageUId);
			CreateDesignItemEventsProcessSchema(managerItem);
			BuildDesignItemDefEventHandlerSchemaProperties(userConnection, managerItem);
			AddDefaultMethodsDesignItemProcessUserTask(userConnection, managerItem);
			SaveDesignedItemInSessionData(userConnection, managerItem.Instance as MetaSchema, managerItem.UId);
		}

		/// <summary>
		/// Merges the ordered schema rows into one metadata stream and deserializes it. A null or
		/// empty stream gives null.
		/// </summary>
		protected virtual ISchemaManagerItem<TSchemaManagerSchema> DeriveSchemaManagerItem(UserConnection userConnection,
					EntityCollection orderedSchemas) {
			using (var stream = ActualizeSchemaMetaData(orderedSchemas)) {
				if ((stream == null) || (stream.Length == 0)) {
					return null;
				}
				var managerItem = DeserializeSchemaManagerItem(stream, userConnection);
				// Unless the package UId is read from metadata, it is looked up from the first
				// row's primary Id. It then overwrites the deserialized value on both the item and
				// its instance.
				if (!GlobalAppSettings.ReadPackageUIdFromMetadata) {
					Guid schemaId = orderedSchemas.First.Value.PrimaryColumnValue;
					Guid packageId = GetPackageUIdBySchemaId(schemaId, userConnection);
					managerItem.PackageUId = managerItem.Instance.PackageUId = packageId;
				}
				stream.Flush();
				return managerItem;
			}
		}

		/// <summary>
		/// The resource manager is rebuilt first so values are reinitialized under its base name.
		/// Then every culture's values are loaded, and cached resources are released only after
		/// that load.
		/// </summary>
		protected virtual void ReInitializeSchemaLocalizableValues(UserConnection userConnection, ISchemaManagerItem<TSchemaManagerSchema> schemaItem, HierarchySchemaInfo hierarchySchemaInfo) {
			ResourceManager resourceManager = ReInitializeSchemaResourceManager(schemaItem.UId, hierarchySchemaInfo);
			string resourceManagerName = resourceManager.BaseName;
			TSchemaManagerSchema schema = schemaItem.Instance;
			schema.ReInitializeLocalizableValues(resourceManagerName);
			IEnumerable<CultureInfo> allCultures = GetAllCulturesInfo(userConnection);
			schema.LoadLocalizableValues(allCultures);
			resourceManager.ReleaseAllResources();
		}

		/// <summary>
		/// If the type name is not found in the assembly, CreateInstance returns null and so does
		/// this method, since throwOnError is false.
		/// </summary>
		protected virtual TSchemaManagerSchema CreateSchemaInstance(ISchemaManagerItem schemaManagerItem, Assembly assembly) {
			// The schema type must have a constructor that takes this manager as its only
			// argument. Without an assembly, the manager's assembly is asked for.
			return (TSchemaManagerSchema)(assembly ?? Assembly).CreateInstance(schemaManagerItem.TypeName, false,
				BindingFlags.CreateInstance, null, new[] {this}, CultureInfo.InvariantCulture, null);
		}

		/// <summary>
		/// Fills the two parameters of the select built by InitializeSchemaIdSelect and returns its
		/// scalar Guid result.
		/// </summary>
		protected Guid GetSchemaIdBySchemaUId(Guid schemaUId, Guid workspaceId) {
			Select schemaSelect = InitializeSchemaIdSelect();
			QueryParameterCollection parameters = schemaSelect.Parameters;
			parameters.GetByName(SchemaUIdParameterName).Value = schemaUId;
			parameters.GetByName(WorkspaceIdParameterName).Value = workspaceId;
			return schemaSelect.ExecuteScalar<Guid>();
		}

		/// <summary>
		/// Clones the base schema and gives the clone its own identity, with the base as
		/// ParentSchema.
		/// </summary>
		protected TSchemaManagerSchema InternalCreateSchema(Guid schemaId, Guid schemaUId, Guid realUId,
					string schemaName, TSchemaManagerSchema baseSchema, bool fromMetaData = false) {
			TSchemaManagerSchema schema = (TSchemaManagerSchema)baseSchema.Clone();
			schema.Id = schemaId;
			schema.UId = schemaUId;
			schema.RealUId = realUId;
			schema.Name = schemaName;
			schema.ParentSchema = baseSchema;
			var processBasedSchema = schema as ProcessBasedSchema;
			// An events process schema copied by the clone gets a fresh UId, with RealUId equal to
			// it, so the new schema does not share that identity with its base.
			if (processBasedSchema?.EventsProcessSchema != null) {
				processBasedSchema.EventsProcessSchema.UId = Guid.NewGuid();
				processBasedSchema.EventsProcessSchema.RealUId = processBasedSchema.EventsProcessSchema.UId;
			}
			schema.SetDefInheritance();
			// The clone keeps the base schema's version, so the new schema takes the running
			// assembly version; one rebuilt from metadata then reads its stored version over it.
			schema.CreatedInVersion = AssemblyUtilities.GetExecutingAssemblyVersion().ToString();
			// Schemas rebuilt from metadata keep their stored caption. Only new schemas get a
			// generated unique caption.
			if (!fromMetaData) {
				// The unique caption is generated within the workspace of the system connection,
				// not the caller's.
				Guid workspaceId = SystemUserConnectionInject.Workspace.Id;
				string uniqueCaption = SchemaUniqueNameGenerator.CreateCaption(ItemCaption, Name, workspaceId);
				ReflectionUtilities.SetPropertyValue(schema, "Caption", new LocalizableString(uniqueCaption));
			}
			return schema;
		}

		/// <summary>
		/// A null base item leads to a null instance and then to DefSchema. A base item whose
		/// Instance is missing or of another type is resolved by name instead.
		/// </summary>
		protected ISchemaManagerItem InternalCreateSchema(string name, ISchemaManagerItem baseSchema, UserConnection userConnection, bool fromMetaData) {
			TSchemaManagerSchema instance = baseSchema?.Instance as TSchemaManagerSchema;
			if ((baseSchema != null) && (instance == null)) {
				instance = GetInstanceByName(baseSchema.Name);
			}
			return InternalCreateSchema(name, instance, userConnection, fromMetaData);
		}

		/// <summary>
		/// Gives the new schema a random UId and passes it to the full overload.
		/// </summary>
		protected ISchemaManagerItem<TSchemaManagerSchema> InternalCreateSchema(string name, TSchemaManagerSchema baseSchema, UserConnection userConnection, bool fromMetaData = false) {
			return InternalCreateSchema(name, baseSchema, userConnection, Guid.NewGuid(), fromMetaData);
		}

		/// <summary>
		/// Clears the session data for the schema, its Id and its package UId before designing, so
		/// an earlier design session's values are not reused. It then stores the freshly designed
		/// item and its Id keyed by UId.
		/// </summary>
		protected ISchemaManagerItem<TSchemaManagerSchema> InternalDesignSchema(UserConnection userConnection, Guid realUId) {
			RemoveDesignedItemFromSessionData(userConnection, realUId);
			RemoveDesignedItemIdFromSessionData(userConnection, realUId);
			RemoveDesignedItemPackageUIdFromSessionData(userConnection, realUId);
			TryDesignItem(userConnection, realUId, out ISchemaManagerItem<TSchemaManagerSchema> schema);
			SaveDesignedItemInSessionData(schema);
			SaveDesignedItemIdInSessionData(userConnection, schema.UId, GetItemIdByUId(schema.UId));
			return schema;
		}

		protected virtual bool SaveSchemaResourcesInDB(ISchemaManagerItem<TSchemaManagerSchema> designItem,
				Dictionary<string, LocalizableValueCollection> schemaResources, Guid sysSchemaId, Guid packageId, UserConnection userConnection) {
			Guid schemaId = sysSchemaId;
			// An item that extends its parent stores its resources under the parent schema's Id in
			// the caller's workspace, not under its own sysSchemaId.
			if (designItem.ExtendParent) {
				schemaId = GetSchemaIdBySchemaUId(designItem.ParentUId, userConnection.Workspace.Id);
			}
			SaveSchemaResourcesInDb(schemaResources, schemaId, packageId, userConnection);
			// Cached resource managers are released for the schemas that the child-schema query
			// returns for sysSchemaId, whichever Id the resources went to. This method always
			// returns true.
			ReleaseResourcesManagers(sysSchemaId, userConnection);
			return true;
		}
		
		/// <summary>
		/// Runs the child-schema query for schemaId. For each returned name it releases that
		/// workspace resource manager's resources; names without a manager are skipped through the
		/// null-conditional call.
		/// </summary>
		protected void ReleaseResourcesManagers(Guid schemaId, UserConnection userConnection) {
			QueryParameterCollection childSchemasQueryParameters = new QueryParameterCollection {
				new QueryParameter(SchemaIdParameterName, schemaId)
			};
			string childSchemasQueryText = InitializeChildSchemasSelectText();
			using (var dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = dbExecutor.InternalExecuteReader(childSchemasQueryText, childSchemasQueryParameters)) {
					while (reader.Read()) {
						string schemaName = reader.GetColumnValue<string>(SysSchemaNameParameterName);
						userConnection.Workspace.ResourceStorage.GetManager(schemaName)?.ReleaseAllResources();
					}
				}
			}
		}

		/// <summary>
		/// Generates source entities for the schema, using DefSchema as parent when none is set.
		/// </summary>
		protected virtual EntityCollection GetSchemaSources(TSchemaManagerSchema schema, Guid schemaId, UserConnection userConnection) {
			if (schema.ParentSchema == null) {
				schema.ParentSchema = DefSchema;
			}
			try {
				var codeGenerator = GetGenerator(userConnection);
				if (GlobalAppSettings.FeatureDisableIncompatibleEmbeddedProcess) {
					var schemaManagerSchema = FindItemByRealUId(schema.UId) as SchemaManagerItem<TSchemaManagerSchema>;
					// The incompatibility flag becomes true only when the item is found and
					// IsNetStandard is exactly false. A missing item leaves it false.
					codeGenerator.IsNetStandardIncompatible = schemaManagerSchema?.IsNetStandard == false;
				}
				var resource = GetSchemaCodeGeneratorResource(schema, schemaId);
				return codeGenerator.GenerateSources(resource);
			} catch (Exception ex) {
				// The message is recorded as the schema's last error, and the rethrow keeps the
				// original stack trace.
				SaveSchemaLastError(userConnection, schemaId, ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Existing source rows are deleted under _schemaSourceDeleteLock before new ones are
		/// generated. If generation throws, the schema is left without stored sources and with its
		/// error recorded.
		/// </summary>
		protected virtual bool GenerateSchemaSources(TSchemaManagerSchema schema, Guid schemaId, UserConnection userConnection) {
			Delete sourceDelete = CreateSchemaSourcesDelete();
			sourceDelete.Parameters.GetByName(SchemaIdParameterName).Value = schemaId;
			lock (_schemaSourceDeleteLock) {
				sourceDelete.Execute();
			}
			EntityCollection sourcesCollection = GetSchemaSources(schema, schemaId, userConnection);
			return SaveSchemaSources(sourcesCollection);
		}

		/// <summary>
		/// Each dictionary value is XML text. It is written into a memory stream, rewound to
		/// position 0 so the reader starts at its beginning, read from the "Resources" element into
		/// a package named by the key, and added to the manager.
		/// </summary>
		protected void LoadManagerResources(SchemaResourceManager manager, Dictionary<string, string> resources) {
			foreach (string key in resources.Keys) {
				using (var ms = new MemoryStream()) {
					using (var sw = new StreamWriter(ms)) {
						sw.Write(resources[key]);
						sw.Flush();
						ms.Position = 0;
						using (var reader = new XmlResourceReader(ms)) {
							reader.ReadToNextSibling("Resources");
							var package = new ResourcePackage(key);
							package.ReadXml(reader);
							ms.Flush();
							manager.AddResource(package);
						}
					}
				}
			}
		}

		/// <summary>
		/// Expects a JSON collection whose items each hold two strings, key first and value second.
		/// Each item is entered, both strings are read, and the reader steps out before the next
		/// one.
		/// </summary>
		protected Dictionary<string, string> GetResourcesFromData(string data) {
			var result = new Dictionary<string, string>();
			using (var sr = new StringReader(data)) {
				using (var reader = new JsonDataReader(sr)) {
					reader.Read();
					reader.ReadInto();
					while (reader.ReadNextCollectionItem()) {
						reader.ReadInto();
						string key = reader.GetStringValue();
						reader.Read();
						string value = reader.GetStringValue();
						// Dictionary.Add throws ArgumentException if the data repeats a key.
						result.Add(key, value);
						reader.Read();
						reader.ReadOut();
					}
					reader.ReadOut();
				}
			}
			return result;
		}

		/// <summary>
		/// Null or empty data leaves the manager untouched. Otherwise the manager is cast to
		/// SchemaResourceManager, emptied, and refilled from the parsed packages.
		/// </summary>
		protected void UpdateResourceManager(UserConnection userConnection, string resourceData, string schemaName) {
			if (string.IsNullOrEmpty(resourceData)) {
				return;
			}
			var resourceManager = (SchemaResourceManager)Workspace.ResourceStorage.GetManager(schemaName);
			resourceManager.ReleaseAllResources();
			var resourcePackages = GetResourcesFromData(resourceData);
			LoadManagerResources(resourceManager, resourcePackages);
		}

		/// <summary>
		/// Copies identity from the item, sets the primary info and links the item, then chooses a
		/// resource manager. After that, extra properties and, when enabled, user properties are
		/// applied.
		/// </summary>
		protected void InitializeSchemaProperties(TSchemaManagerSchema schemaManagerItemSchema, ISchemaManagerItem schemaManagerItem) {
			schemaManagerItemSchema.Id = schemaManagerItem.Id;
			schemaManagerItemSchema.UId = schemaManagerItem.UId;
			schemaManagerItemSchema.RealUId = schemaManagerItem.RealUId;
			string schemaManagerItemTypeName = schemaManagerItem.TypeName;
			int index = schemaManagerItemTypeName.IndexOf('.', 0);
			schemaManagerItemSchema.IsCoreSchema = schemaManagerItem.IsCoreSchema;
			schemaManagerItemSchema.InitializePrimaryInfo();
			schemaManagerItemSchema.ManagerItem = schemaManagerItem;
			// For core schemas the manager name is the type name up to its second dot, so "A.B.C"
			// gives first dot 1, next dot 3 and "A.B". Such type names need at least two dots.
			string schemaResourceManagerName = schemaManagerItem.IsCoreSchema
				? schemaManagerItemTypeName.Remove(schemaManagerItemTypeName.IndexOf('.', index + 1))
				: schemaManagerItemSchema.GetResourceManagerName();
			// Core schemas take their manager from the general resource storage. Others take it
			// from the workspace storage.
			schemaManagerItemSchema.ResourceManager = schemaManagerItem.IsCoreSchema
				? GeneralResourceStorage.GetManager(schemaResourceManagerName)
				: Workspace.ResourceStorage.GetManager(schemaResourceManagerName);
			InitializeSchemaExtraProperties(schemaManagerItemSchema, schemaManagerItem);
			if (CanUseUserProperties) {
				InitializeSchemaUserProperties(schemaManagerItemSchema, schemaManagerItem);
			}
		}

		protected virtual Dictionary<string, LocalizableValueCollection> GetSchemaResourcesForSave(ISchemaManagerItem<TSchemaManagerSchema> designItem) {
			return GetSchemaResources(designItem.Instance);
		}

		/// <summary>
		/// Builds a localizable value set for each system culture. With a parent schema, each
		/// culture keeps only values that differ from the parent for that culture. Without one,
		/// every culture key maps to the same full collection object.
		/// </summary>
		protected Dictionary<string, LocalizableValueCollection> GetSchemaResources(TSchemaManagerSchema schema) {
			var schemaLocalizableValues = new LocalizableValueCollection();
			string resourceManagerName = schema.GetResourceManagerName();
			schema.InitializeLocalizableValues(resourceManagerName);
			schema.GetLocalizableValues(schemaLocalizableValues);
			LocalizableValueCollection parentSchemaLocalizableValues = GetParentSchemaLocalizableValues(schema);
			var resources = new Dictionary<string, LocalizableValueCollection>();
			var systemCultures = GetAllCulturesInfo(SystemUserConnectionInject);
			foreach (CultureInfo systemCulture in systemCultures) {
				resources[systemCulture.Name] = parentSchemaLocalizableValues == null
					? schemaLocalizableValues
					: schemaLocalizableValues.GetDifferenceByValues(parentSchemaLocalizableValues, systemCulture);
			}
			ActualizeDefCulture(resources);
			return resources;
		}

		/// <summary>
		/// Returns null when there is no parent, which makes GetSchemaResources keep full values.
		/// </summary>
		protected virtual LocalizableValueCollection GetParentSchemaLocalizableValues(TSchemaManagerSchema schema) {
			TSchemaManagerSchema parentSchema = schema.ParentSchema;
			if (parentSchema == null) {
				return null;
			}
			var parentSchemaLocalizableValue = new LocalizableValueCollection();
			string parentManagerName = parentSchema.GetResourceManagerName();
			parentSchema.InitializeLocalizableValues(parentManagerName);
			parentSchema.GetLocalizableValues(parentSchemaLocalizableValue);
			return parentSchemaLocalizableValue;
		}

		/// <summary>
		/// Rewinds the stream so deserialization starts at its beginning and returns only the first
		/// item. It returns null if the stream yields none.
		/// </summary>
		protected ISchemaManagerItem<TSchemaManagerSchema> DeserializeSchemaManagerItem(Stream metaData,
			UserConnection userConnection) {
			metaData.Position = 0;
			using (IMetaDataSerializer metaDataSerializer = GetMetaDataSerializer(userConnection)) {
				return (ISchemaManagerItem<TSchemaManagerSchema>)metaDataSerializer.Deserialize(metaData).FirstOrDefault();
			}
		}

		/// <summary>
		/// A non-null extra property is copied onto the schema only when the schema's property of
		/// that name carries MetaTypePropertyAttribute with IsExtraProperty true. Each such name
		/// must match a public property of the schema type.
		/// </summary>
		protected void InitializeSchemaExtraProperties(TSchemaManagerSchema schemaManagerItemSchema, ISchemaManagerItem schemaManagerItem) {
			foreach (ExtraProperty extraProperty in schemaManagerItem.ExtraProperties) {
				if (extraProperty.Value != null) {
					Attribute attribute = Attribute.GetCustomAttribute(
						schemaManagerItemSchema.GetType().GetProperty(extraProperty.Name),
						typeof(MetaTypePropertyAttribute));
					if (attribute != null && (bool)ReflectionUtilities.GetPropertyValue(attribute, "IsExtraProperty")) {
						ReflectionUtilities.SetPropertyValue(schemaManagerItemSchema, extraProperty.Name, extraProperty.Value);
					}
				}
			}
		}

		protected void InitializeSchemaUserProperties(TSchemaManagerSchema schemaManagerItemSchema, ISchemaManagerItem schemaManagerItem) {
			// Properties without a value are skipped, so they leave the schema's current value in
			// place.
			foreach (UserProperty userProperty in schemaManagerItem.UserProperties.Where(x => x.Value != null)) {
				userProperty.InitValue(schemaManagerItemSchema);
			}
		}

		/// <summary>
		/// These handlers pass collection events on unchanged to the manager's own On methods.
		/// </summary>
		protected void DoItemAdding(object sender, SchemaManagerItemBeforeAddEventArgs e) {
			OnItemAdding(e);
		}

		protected void DoItemAdded(object sender, SchemaManagerItemAfterAddEventArgs e) {
			OnItemAdded(e);
		}

		protected void DoItemRemoving(object sender, SchemaManagerItemBeforeRemoveEventArgs e) {
			OnItemRemoving(e);
		}

		protected void DoItemRemoved(object sender, SchemaManagerItemAfterRemoveEventArgs e) {
			OnItemRemoved(e);
		}

		/// <summary>
		/// Writes one SysSchemaProperty row per extra property through the system connection.
		/// </summary>
		protected virtual void SaveExtraProperties(ISchemaManagerItem<TSchemaManagerSchema> item, Guid sysSchemaId) {
			if (item.ExtraProperties.Count == 0) {
				return;
			}
			foreach (ExtraProperty extraProperty in item.ExtraProperties) {
				var type = extraProperty.Type;
				// A missing value is stored as the string of the type's default value. When the
				// type is unknown, an empty string is stored instead.
				object defValue = type != null ? ReflectionUtilities.GetDefValue(type) : string.Empty;
				var schemaProperty = new SysSchemaProperty(SystemUserConnectionInject) {
					SysSchemaId = sysSchemaId,
					Name = extraProperty.Name,
					Value = extraProperty.Value?.ToString() ?? defValue.ToString()
				};
				schemaProperty.Save();
			}
		}

		/// <summary>
		/// Stamps the package Id only on meta items that have none, so items already tied to a
		/// package keep it.
		/// </summary>
		protected void SetMetaItemsCreatedInPackage(TSchemaManagerSchema instance, Guid packageId) {
			var metaItems = new Collection<IMetaItem>();
			instance.GetMetaItems(metaItems);
			foreach (var metaItem in metaItems) {
				if (metaItem.CreatedInPackageId.IsEmpty()) {
					metaItem.CreatedInPackageId = packageId;
				}
			}
		}

		protected Collection<ISchemaManagerItem<TSchemaManagerSchema>> GetFullItemHierarchy(Guid realUId) {
			var result = new Collection<ISchemaManagerItem<TSchemaManagerSchema>>();
			AddFullItemHierarchy(realUId, result);
			return result;
		}

		/// <summary>
		/// Creates the runtime schema with resources initialized.
		/// </summary>
		protected virtual TSchemaManagerSchema CreateRuntimeSchemaFromMetaData(Guid schemaUId, UserConnection userConnection) {
			return CreateRuntimeSchemaFromMetaData(schemaUId, userConnection, true);
		}

		/// <summary>
		/// Returns null when no item has this real UId or no hierarchy rows exist. It throws for an
		/// item that extends its parent, since only a base schema UId can be used here.
		/// </summary>
		protected virtual TSchemaManagerSchema CreateRuntimeSchemaFromMetaData(Guid schemaUId, 
				UserConnection userConnection, bool initResources) {
			ISchemaManagerItem<TSchemaManagerSchema> item = FindItemByRealUId(schemaUId);
			if (item == null) {
				return null;
			}
			if (item.ExtendParent) {
				throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "SchemaManager.Exception.CannotCreateSchemaByExtendSchemaUId"),
					schemaUId.ToString());
			}
			// The Ids of the whole item hierarchy select the rows that are merged into one runtime
			// schema.
			IEnumerable<Guid> schemaIds = GetFullItemHierarchy(item.RealUId).Select(i => i.Id);
			EntityCollection schemas = GetRuntimeSchemasHierarchical(userConnection, schemaIds);
			if (schemas.Count == 0) {
				return null;
			}
			ISchemaManagerItem<TSchemaManagerSchema> schemaManagerItem = DeriveSchemaManagerItem(userConnection, schemas);
			// Both the resource manager and the localizable values are rebuilt under the item's
			// name.
			if (initResources) {
				ReInitializeRuntimeSchemaResourceManager(schemaManagerItem.Name, schemaManagerItem.Name);	
			}
			TSchemaManagerSchema instance = schemaManagerItem.Instance;
			if(initResources) {
				instance.ReInitializeLocalizableValues(schemaManagerItem.Name);
			}
			// The merged instance takes the requested UId and the item's parent. ExtendParent is
			// cleared, so it behaves as a standalone schema.
			instance.UId = schemaUId;
			instance.ParentSchemaUId = item.ParentUId;
			instance.ExtendParent = false;
			return schemaManagerItem.Instance;
		}
		
		/// <summary>
		/// Any non-null excludeSchemaUId, even Guid.Empty, skips the cache and returns false with
		/// schema null. Otherwise the lookup goes by package Id and then schema UId under
		/// _lockIndex.
		/// </summary>
		protected bool TryGetMetaDataInstanceFromCache(Guid packageId, Guid schemaUId, out TSchemaManagerSchema schema,
			Guid? excludeSchemaUId) {
			schema = null;
			if (excludeSchemaUId != null) {
				return false;
			}
			lock (_lockIndex) {
				return MetaDataInstances.TryGetValue(packageId, out var schemasForPackageId)
					&& schemasForPackageId.TryGetValue(schemaUId, out schema);
			}
		}
		#endregion

	}
}
