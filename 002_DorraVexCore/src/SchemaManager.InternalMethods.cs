using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using DorraVex.Common;
using DorraVex.Common.Culture;
using DorraVex.Common.Json;
using DorraVex.Core;
using DorraVex.Core.Attributes;
using DorraVex.Core.Configuration;
using DorraVex.Core.CodeGeneration;
using DorraVex.Core.Culture;
using DorraVex.Core.DB;
using DorraVex.Core.Diagnostics;
using DorraVex.Core.Entities;
using DorraVex.Core.Process;
using DorraVex.Core.Packages;
using DorraVex.Core.ResourceProviders;
using Common.Logging;
using Common.Logging.Factory;
using Environment = System.Environment;
using DorraVex.Core.Factories;

namespace DorraVex.Core
{
	#region Class: SchemaManager<TSchemaManagerSchema>

	/// <summary>
	/// Provides methods for work of the schema managers.
	/// </summary>
	public abstract partial class SchemaManager<TSchemaManagerSchema> :
		Manager<ISchemaManagerItem<TSchemaManagerSchema>, TSchemaManagerSchema>, ISchemaManager, ISourceCodeSchemaManager
		where TSchemaManagerSchema : Schema, ISchemaManagerSchema<TSchemaManagerSchema>, IManagerItemInstance, ICloneable {

		/// <summary>
		/// Adds schema model in cache.
		/// </summary>
		/// <param name="packageId">Package identifier.</param>
		/// <param name="schemaUId">Schema identifier.</param>
		/// <param name="excludeSchemaUId">Excluded schema id</param>
		/// <param name="metaDataInstance">Schema instance.</param>
		/// <returns></returns>
		protected bool AddMetaDataInstanceToCache(Guid packageId, Guid schemaUId, Guid? excludeSchemaUId, TSchemaManagerSchema metaDataInstance)
		{
			// Instances built with an excluded schema, or with no instance at all, are never
			// cached. This keeps the package cache valid for plain lookups only.
			if (excludeSchemaUId.HasValue || metaDataInstance == null) {
				return false;
			}
			// Each package gets its own inner dictionary, created on first use. A later add for
			// the same schema UId replaces the earlier instance.
			lock (_lockIndex) {
				if (!MetaDataInstances.TryGetValue(packageId, out var packageMetaDataInstances)) {
					packageMetaDataInstances = new Dictionary<Guid, TSchemaManagerSchema>();
					MetaDataInstances[packageId] = packageMetaDataInstances;
				}
				packageMetaDataInstances[schemaUId] = metaDataInstance;
			}
			return true;
		}

		/// <summary>
		/// Creates new schema item.
		/// </summary>
		/// <param name="packageUId">Package identifier.</param>
		/// <param name="name">Schema name.</param>
		/// <param name="parentSchema">Parent schema model.</param>
		/// <param name="extendParent">Flag, which shows whether extend parent.</param>
		/// <param name="userConnection">User connection.</param>
		/// <returns>Information about created schema.</returns>
		protected ISchemaManagerItem<TSchemaManagerSchema> CreateSchemaItem(Guid packageUId, string name, TSchemaManagerSchema parentSchema,
				bool extendParent, UserConnection userConnection) {
			// Each call produces a new random UId, so repeated calls never return the same schema
			// item.
			Guid uid = Guid.NewGuid();
			return CreateManagerItem(userConnection, packageUId, name, parentSchema, uid, extendParent);
		}
		
		/// <summary>
		/// Saves all the design data generated during runtime schema building in the session data.
		/// </summary>
		/// <param name="userConnection"><see cref="UserConnection"/>.</param>
		/// <param name="managerItem">Schema model.</param>
		/// <param name="packageUId">Pacagage identifier.</param>
		protected void SaveDesignedDataToSession(UserConnection userConnection, ISchemaManagerItem<TSchemaManagerSchema> managerItem,
				Guid packageUId) {
			SaveDesignedItemPackageUIdInSessionData(userConnection, managerItem.UId, packageUId);
			SaveDesignedItemInSessionData(userConnection, managerItem.Instance, managerItem.UId);
		}

		/// <summary>
		/// Creates an empty <see cref="EmbeddedProcessSchema"/> model with initialized properties.
		/// </summary>
		/// <param name="ownerSchema">Schema model, in which this model is created.</param>
		protected void AddEmptyDefaultEventsProcess(ProcessBasedSchema ownerSchema) {
			EmbeddedProcessSchema parentSchema = ownerSchema.ProcessSchemaManager.DefEmbeddedProcessSchema;
			// The name gets the suffix "EventsProcess". For example, a schema named "Order" gets
			// "OrderEventsProcess".
			ownerSchema.EventsProcessSchema = new EmbeddedProcessSchema(parentSchema) {
				UId = Guid.NewGuid(),
				OwnerSchema = ownerSchema,
				Name = ownerSchema.Name + "EventsProcess",
				ParentSchema = parentSchema,
				Caption = new LocalizableString(ProcessSchemaManager.ItemCaption)
			};
		}

		/// <summary>
		/// Reinits runtime resource manager localized strings.
		/// </summary>
		/// <param name="resourceManagerName">Resource manager name.</param>
		/// <param name="schemaName">Schema name.</param>
		protected void ReInitializeRuntimeSchemaResourceManager(string resourceManagerName, string schemaName) {
			var resourceStorage = Workspace.ResourceStorage;
			// Without a resource storage there are no resource managers to refresh, so this is a
			// no-op.
			if (resourceStorage == null) {
				return;
			}
			var resourceManager = (SchemaResourceManager)resourceStorage.GetManager(resourceManagerName);
			resourceManager.ReInitializeResourceSets(schemaName);
		}

		/// <summary>
		/// Gets string representation of the specified stream.
		/// </summary>
		/// <param name="source">Stream.</param>
		/// <param name="isJsonFormat">Flag, which shows whether text should be in JSON format.</param>
		/// <returns>Returns string text.</returns>
		protected string GetTextFromStream(Stream source, bool isJsonFormat) {
			if (source == null) {
				return null;
			}
			// The stream is rewound because callers may pass one that has already been written to.
			// The StreamReader disposes the source stream when the using block ends.
			source.Position = 0;
			using (var stream = new StreamReader(source)) {
				if (isJsonFormat) {
					return Json.FormatJsonString(stream.ReadToEnd(), Newtonsoft.Json.Formatting.Indented);
				}
				return stream.ReadToEnd();
			}
		}

		#region Methods: Internal

		internal override ManagerItemCollection<ISchemaManagerItem<TSchemaManagerSchema>> InitializeItemCollection(
				ManagerItemCollection<ISchemaManagerItem<TSchemaManagerSchema>> items) {
			// Each item's UId is reset to its RealUId before grouping, so repeated initialization
			// starts from the stored identifiers.
			foreach (var item in items) {
				item.UId = item.RealUId;
			}
			var result = new ManagerItemCollection<ISchemaManagerItem<TSchemaManagerSchema>>();
			var extendItems = items.Where(s => s.ExtendParent).ToList();
			var notExtendItems = items.Where(s => !s.ExtendParent).ToList();
			// Only items that do not extend a parent go into the result. Each one is replaced by
			// the last item in its extension chain, and that item takes over the base item's
			// RealUId as its UId. Callers therefore see one merged item per base schema.
			foreach (var item in notExtendItems) {
				item.RealParentItemUId = item.ParentUId;
				ActualizeExtendItemRealParentUIds(item);
				var lastExtendItem = GetLastExtendParentItem(item, extendItems);
				lastExtendItem.UId = item.RealUId;
				result.Add(lastExtendItem);
			}
			// This runs after the loop, because the loop has to set RealParentItemUId on every
			// base item first.
			ActualizeNotExtendItemsRealParentUIds(notExtendItems);
			return result;
		}

		/// <summary>
		/// Creates an object to generate differential data package for JSON format.
		/// </summary>
		/// <param name="schemaMetaData">Schema metadata</param>
		/// <param name="parentMetaData">Parent schema metadata</param>
		/// <returns>object to generate differential data package for JSON format.</returns>
		internal virtual JsonDataDifferencePackage CreateJsonDataDifferencePackage(string schemaMetaData, string parentMetaData) {
			return new JsonDataDifferencePackage(schemaMetaData, parentMetaData);
		}

		/// <summary>
		/// Creates the resource provider to save the schema resources in the database.
		/// </summary>
		/// <param name="userConnection"><see cref="UserConnection"/>.</param>
		/// <returns>The schema resource provider.</returns>
		internal virtual IConfigurationResourceDBWriter CreateResourceWriter(UserConnection userConnection) {
			IAppCultureProvider cultureProvider = CreateAppCultureProvider(userConnection);
			ICurrentUserInfo currentUserInfo = new CurrentUserInfo(userConnection);
			IQueryExecutor queryExecutor = CreateQueryExecutor(userConnection);
			return new ConfigurationResourceDBWriter(cultureProvider, queryExecutor, currentUserInfo);
		}

		/// <summary>
		/// Creates the app cultures provider.
		/// </summary>
		/// <param name="userConnection"><see cref="UserConnection"/>.</param>
		/// <returns>The app cultures provider.</returns>
		internal virtual IAppCultureProvider CreateAppCultureProvider(UserConnection userConnection) {
			return new AppCultureProvider(userConnection);
		}
		
		/// <summary>
		/// Gets the package position in the workspace.
		/// </summary>
		/// <param name="workspaceId">The workspace Id.</param>
		/// <returns>The dictionary containing identifier and position of the package in the workspace.</returns>
		internal virtual IDictionary<Guid, int> GetTopologyPackagePositions(Guid workspaceId) {
			return WorkspaceUtilities.GetTopologyPackagePositions(SystemUserConnectionInject, workspaceId);
		}

		/// <summary>
		/// Creates a schema locker object.
		/// </summary>
		/// <param name="userConnection">User database connection.</param>
		/// <returns>Schema locker object.</returns>
		internal virtual SchemaLocker CreateSchemaLocker(UserConnection userConnection) {
			return new SchemaLocker(userConnection);
		}

		/// <summary>
		/// Creates the manager of installed schemas.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <returns>Manager of installed schemas.</returns>
		internal virtual SysSchema CreateSysSchema(UserConnection userConnection) {
			return new SysSchema(userConnection);
		}

		/// <summary>
		/// Creates a database query object.
		/// </summary>
		/// <param name="userConnection">User database connection.</param>
		/// <returns>Database query object.</returns>
		internal virtual IQueryExecutor CreateQueryExecutor(UserConnection userConnection) {
			return new QueryExecutor(userConnection);
		}
	
		/// <summary>
		/// Creates a checksum generator.
		/// </summary>
		/// <param name="userConnection">User database connection.</param>
		/// <returns>Checksum generator.</returns>
		internal virtual IChecksumGenerator CreateChecksumGenerator(UserConnection userConnection) {
			return new ChecksumGenerator(CreateQueryExecutor(userConnection), HashProvider);
		}

		/// <summary>
		/// Saves schema content: source code, in the dataabse, metadata and culture resources.
		/// </summary>
		/// <param name="designItem">Schema manager item.</param>
		/// <param name="schemaInfo">Information about schema.</param>
		/// <param name="userConnection">User database connection.</param>
		internal virtual void SaveSchemaContent(ISchemaManagerItem<TSchemaManagerSchema> designItem, 
				SchemaManagerItemInfo schemaInfo, UserConnection userConnection) {
			// The content is saved first, then the metadata, then the resources.
			SaveSchemaContent(designItem);
			SaveSchemaMetaData(designItem.Instance, schemaInfo.SchemaId, userConnection, schemaInfo.IsSchemaNew);
			SaveSchemaResources(designItem, schemaInfo, userConnection);
		}
		
		/// <summary>
		/// Saves schema localozation resources.
		/// </summary>
		/// <param name="designItem">Schema manager item.</param>
		/// <param name="schemaItemInfo">Information about schema.</param>
		/// <param name="userConnection">User database connection.</param>
		internal virtual void SaveSchemaResources(ISchemaManagerItem<TSchemaManagerSchema> designItem, SchemaManagerItemInfo schemaItemInfo,
				UserConnection userConnection) {
			// Old resources are deleted before the new ones are written, so nothing stale remains
			// after the save.
			DeleteOldResources(designItem, schemaItemInfo);
			SaveSchemaResourcesInDB(designItem, schemaItemInfo, userConnection);
		}

		/// <summary>
		/// Saves resource recordings in database.
		/// </summary>
		/// <param name="designItem">Schema manager item.</param>
		/// <param name="schemaItemInfo">Information about schema.</param>
		/// <param name="userConnection">User database connection.</param>
		internal virtual void SaveSchemaResourcesInDB(ISchemaManagerItem<TSchemaManagerSchema> designItem, SchemaManagerItemInfo schemaItemInfo,  
				UserConnection userConnection) {
			Dictionary<string, LocalizableValueCollection> resources = GetSchemaResourcesForSave(designItem);
			SaveSchemaResourcesInDB(designItem, resources, schemaItemInfo.SchemaId, schemaItemInfo.PackageId, userConnection);
		}

		/// <summary>
		/// Create the package provider to perform operations on metadata.
		/// </summary>
		internal virtual IPackageProvider CreatePackageProvider(UserConnection userConnection) {
			return new PackageDBProvider(userConnection);
		}

		/// <summary>
		/// Gets the information about all existing app cultures.
		/// </summary>
		internal virtual IEnumerable<AppCultureInfo> GetAllAppCulturesInfo(UserConnection userConnection) {
			IAppCultureProvider cultureProvider = CreateAppCultureProvider(userConnection);
			return cultureProvider.GetAllCultures();
		}

		/// <summary>
		/// Generates the additional sources to compile schemas.
		/// </summary>
		/// <param name="schema">Schema.</param>
		/// <param name="userConnection">Instance of <see cref="DorraVex.Core.UserConnection"/> class.</param>
		internal virtual void GenerateAdditionalSources(TSchemaManagerSchema schema, UserConnection userConnection) {
		}

		/// <summary>
		/// Adds schema to metadata.
		/// </summary>
		/// <param name="uid">Schema id.</param>
		/// <param name="name">Schema name.</param>
		/// <param name="parentUId">Parent schema id.</param>
		/// <param name="isCoreSchema">is core schema flag.</param>
		/// <returns>Added schema item.</returns>
		internal ISchemaManagerItem<TSchemaManagerSchema> AddSchema(Guid uid, string name, Guid parentUId, bool isCoreSchema) {
			ISchemaManagerItem<TSchemaManagerSchema> item = CreateItem();
			// UId and RealUId start out equal. InitializeItemCollection may later change UId for
			// items that extend a parent.
			item.UId = uid;
			item.RealUId = uid;
			item.Name = name;
			item.IsCoreSchema = isCoreSchema;
			item.ParentUId = parentUId;
			Add(item);
			return item;
		}
		internal ISchemaManagerItem<TSchemaManagerSchema> AddSchema(TSchemaManagerSchema schema) {
			ISchemaManagerItem<TSchemaManagerSchema> item = CreateItem();
			item.UId = schema.UId;
			item.RealUId = schema.UId;
			item.Name = schema.Name;
			item.ParentUId = schema.ParentSchemaUId;
			item.Instance = schema;
			item.ExtendParent = schema.ExtendParent;
			item.DenyExtending = schema.DenyExtending;
			item.IsStaticContentNotGenerated = schema.IsStaticContentNotGenerated;
			SetCustomProperties(item, schema);
			Add(item);
			return item;
		}

		/// <summary>
		/// Initializes instance of schema.
		/// </summary>
		/// <param name="item">Schema manager item.</param>
		/// <returns>Initialized instance of schema.</returns>
		internal TSchemaManagerSchema InternalInitializeInstance(ISchemaManagerItem<TSchemaManagerSchema> item) {
			return InitializeInstance(item);
		}

		/// <summary>
		/// Adds core schema data to metadata.
		/// </summary>
		/// <param name="uid">System name.</param>
		/// <param name="name">Schema name.</param>
		/// <param name="assembly">Schema assembly.</param>
		/// <returns>Added schema item.</returns>
		internal ISchemaManagerItem<TSchemaManagerSchema> AddCoreSchema(Guid uid, string name, Assembly assembly) {
			// Core schemas added this way have no parent, so Guid.Empty is used as the parent UId.
			ISchemaManagerItem<TSchemaManagerSchema> item = AddSchema(uid, name, Guid.Empty, true);
			item.Assembly = assembly;
			InitializeCoreSchemaLocalizableValues(item);
			return item;
		}

		/// <summary>
		/// Adds core schema data to metadata.
		/// </summary>
		/// <param name="uid">Schema id.</param>
		/// <param name="name">Schema name.</param>
		/// <param name="parenSchemaUId">Parent schema id.</param>
		/// <param name="assembly">Schema assembly.</param>
		/// <param name="referenceSchemaUIds">Identifiers of schemas, on which schema is dependent.</param>
		/// <returns>Added schema item.</returns>
		internal ISchemaManagerItem<TSchemaManagerSchema> AddCoreSchema(Guid uid, string name, Guid parenSchemaUId, Assembly assembly,
				params Guid[] referenceSchemaUIds) {
			ISchemaManagerItem<TSchemaManagerSchema> item = AddSchema(uid, name, parenSchemaUId, true);
			item.Assembly = assembly;
			InitializeCoreSchemaLocalizableValues(item);
			foreach (Guid referenceSchemaUId in referenceSchemaUIds) {
				// Core schema references have no name, so each one is stored with an empty string.
				// A repeated id in referenceSchemaUIds would be passed to Add twice.
				item.ReferenceSchemaUIds.Add(referenceSchemaUId, string.Empty);
			}
			return item;
		}

		/// <summary>
		/// Initializes localizable values of core schema.
		/// </summary>
		internal void InitializeCoreSchemaLocalizableValues(ISchemaManagerItem<TSchemaManagerSchema> schemaManagerItem) {
			// Core schemas read strings from resource managers named "<Name>Schema" inside
			// "DorraVex.Core", not from the resource storage.
			string resourceManagerName = schemaManagerItem.Name + "Schema";
			InitializeSchemaLocalizableValues(schemaManagerItem, null, "DorraVex.Core", resourceManagerName);
		}

		/// <summary>
		/// Initializes localizable values of schema.
		/// </summary>
		internal void InitializeSchemaLocalizableValues(ISchemaManagerItem<TSchemaManagerSchema> schemaManagerItem) {
			IResourceStorage resourceStorage = Workspace.ResourceStorage;
			string resourceManagerName = Schema.GetShemaResourceManagerName(schemaManagerItem.UId);
			InitializeSchemaLocalizableValues(schemaManagerItem, resourceStorage, resourceManagerName, null);
		}

		/// <summary>
		/// Initializes and returns schema localizable strings from cache or metadata.
		/// </summary>
		internal virtual TSchemaManagerSchema InitializeSafeSchema(ISchemaManagerItem<TSchemaManagerSchema> item) {
			return InitializeSafeInstance(item);
		}

		/// <summary>
		/// Finds schema instance by UId in metadata with manager item locking.
		/// </summary>
		/// <param name="schemaUId">UId of schema.</param>
		/// <returns>Schema instance.</returns>
		internal virtual TSchemaManagerSchema FindInstanceFromMetaDataWithLock(Guid schemaUId) {
			ISchemaManagerItem<TSchemaManagerSchema> item = MetaItems.FindByUId(schemaUId);
			if (item != null) {
				return item.Instance;
			}
			// This is double-checked locking. The per-UId lock is taken only on a cache miss, and
			// the cache is checked again inside it, so concurrent callers for the same schema read
			// metadata once.
			lock (ConcurrentLocker.GetLockForResource(_resourceLocks, schemaUId)) {
					item = MetaItems.FindByUId(schemaUId);
					if (item != null) {
						return item.Instance;
					}
					// A missing schema is cached as an item with a null instance, so later lookups
					// return null without querying the database again.
					item = GetItemFromMetaData(schemaUId, AppConnection.SystemUserConnection, false) ?? 
						new SchemaManagerItem<TSchemaManagerSchema>(this) { Instance = null};
					MetaItems.AddIfNotExists(item);
					return item.Instance;
			}
		}

		/// <summary>
		/// Finds schema instance by UId in metadata.
		/// </summary>
		/// <param name="schemaUId">UId of schema.</param>
		/// <returns>Schema instance.</returns>
		internal virtual TSchemaManagerSchema FindInstanceFromMetaData(Guid schemaUId) {
			ISchemaManagerItem<TSchemaManagerSchema> item = MetaItems.FindByUId(schemaUId);
			if (item != null) {
				return item.Instance;
			}
			// Unlike the locked variant, concurrent misses here may each read metadata.
			// AddIfNotExists keeps only the first item that gets added.
			item = GetItemFromMetaData(schemaUId, AppConnection.SystemUserConnection) ?? 
				new SchemaManagerItem<TSchemaManagerSchema>(this) { Instance = null};
			MetaItems.AddIfNotExists(item);
			return item.Instance;
		}

		/// <summary>
		/// Finds schema instance by UId and package in metadata.
		/// </summary>
		/// <param name="schemaUId">UId of schema.</param>
		/// <param name="packageId">Package id.</param>
		/// <param name="workspaceId">Workspace id.</param>
		/// <param name="excludeSchemaUId">Schema id to exclude from search.</param>
		/// <returns>Schema instance.</returns>
		internal virtual TSchemaManagerSchema FindInstanceFromMetaData(Guid schemaUId, Guid packageId, Guid? workspaceId = null, Guid? excludeSchemaUId = null) {
			// The per-package cache is skipped when an excluded schema is given, because the
			// result then depends on that exclusion. AddMetaDataInstanceToCache refuses such
			// entries for the same reason.
			if (TryGetMetaDataInstanceFromCache(packageId, schemaUId, out var instance, excludeSchemaUId)) {
				return instance;
			}
			ISchemaManagerItem<TSchemaManagerSchema> item = GetItemFromMetaData(schemaUId, SystemUserConnectionInject, true, packageId, workspaceId, excludeSchemaUId);
			if (item == null) {
				return null;
			}
			// Set schema uid because it might be derived from chain of parents.
			item.Instance.UId = schemaUId;
			AddMetaDataInstanceToCache(packageId, schemaUId, excludeSchemaUId, item.Instance);
			return item.Instance;
		}

		/// <summary>
		/// Gets schema instance by UId in metadata.
		/// </summary>
		/// <param name="schemaUId">UId of schema.</param>
		/// <returns>Schema instance.</returns>
		internal virtual TSchemaManagerSchema GetInstanceFromMetaData(Guid schemaUId) {
			TSchemaManagerSchema instance = FindInstanceFromMetaData(schemaUId);
			if (instance == null) {
				throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "ManagerItemCollection.Exception.ItemNotFoundBy.UId"),
					schemaUId.ToString());
			}
			return instance;
		}

		/// <summary>
		/// Gets schema instance by UId and package in metadata.
		/// </summary>
		/// <param name="schemaUId">UId of schema.</param>
		/// <param name="packageId">Package id.</param>
		/// <param name="workspaceId">Workspace id.</param>
		/// <returns>Schema instance.</returns>
		internal virtual TSchemaManagerSchema GetInstanceFromMetaData(Guid schemaUId, Guid packageId, Guid? workspaceId = null)  {
			TSchemaManagerSchema instance = FindInstanceFromMetaData(schemaUId, packageId, workspaceId);
			if (instance == null) {
				throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "ManagerItemCollection.Exception.ItemNotFoundBy.UId"),
					schemaUId.ToString());
			}
			return instance;
		}

		/// <summary>
		/// Gets schema instance by UId and package in metadata.
		/// </summary>
		/// <param name="schemaUId">UId of schema.</param>
		/// <param name="userConnection">Instance of <see cref="DorraVex.Core.UserConnection"/> class.</param>
		/// <param name="packageUId">Package uid.</param>
		/// <param name="excludeSchemaUId">Schema id to exclude from search.</param>
		/// <returns>Schema instance.</returns>
		internal virtual TSchemaManagerSchema GetInstanceFromMetaData(Guid schemaUId, UserConnection userConnection, Guid packageUId, Guid? excludeSchemaUId = null) {
			Guid packageId = WorkspaceUtilities.GetPackageIdByUId(packageUId, userConnection);
			TSchemaManagerSchema instance = FindInstanceFromMetaData(schemaUId, packageId, userConnection.Workspace.Id, excludeSchemaUId);
			if (instance == null) {
				throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "ManagerItemCollection.Exception.ItemNotFoundBy.UId"),
					schemaUId.ToString());
			}
			return instance;
		}

		/// <summary>
		/// Finds runtime schema by UId in database.
		/// </summary>
		/// <param name="schemaUId">UId of schema.</param>
		/// <returns>Schema instance.</returns>
		internal TSchemaManagerSchema FindRuntimeInstanceFromMetadata(Guid schemaUId) {
			return CreateRuntimeSchemaFromMetaData(schemaUId, SystemUserConnectionInject);
		}

		/// <summary>
		/// Gets runtime schema by UId in database.
		/// </summary>
		/// <param name="schemaUId">UId of schema.</param>
		/// <returns>Schema instance.</returns>
		internal TSchemaManagerSchema GetRuntimeInstanceFromMetadata(Guid schemaUId) {
			return GetRuntimeInstanceFromMetadata(schemaUId, initResources: true);
		}

		internal TSchemaManagerSchema GetRuntimeInstanceFromMetadata(Guid schemaUId, bool initResources) {
			TSchemaManagerSchema instance = CreateRuntimeSchemaFromMetaData(schemaUId, SystemUserConnectionInject, initResources);
			if (instance == null) {
				throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "ManagerItemCollection.Exception.ItemNotFoundBy.UId"),
					schemaUId.ToString());
			}
			return instance;
		}

		/// <summary>
		/// Reinitializes schema resource manager
		/// </summary>
		/// <param name="schema">Schema</param>
		/// <param name="parentSchemaUId">Parent schema uid</param>
		/// <param name="packageSchemaUId">Package schema uid</param>
		/// <param name="userConnection">User connection.</param>
		internal virtual void ReInitializeDesignResources(Schema schema, Guid parentSchemaUId, Guid packageSchemaUId, UserConnection userConnection) {
			Guid packageId = WorkspaceUtilities.GetPackageIdByUId(packageSchemaUId, userConnection);
			EntityCollection parentSchemas = GetParentSchemas(parentSchemaUId, userConnection, true, packageId, userConnection.Workspace.Id);
			// With no parent rows there is nothing to rebuild, and the schema keeps its current
			// localizable values.
			if (parentSchemas.Count == 0) {
				return;
			}
			var schemaInfo = new HierarchySchemaInfo(parentSchemas);
			string resourceManagerName = ReInitializeSchemaResourceManager(schema.UId, schemaInfo, packageId).BaseName;
			schema.ReInitializeLocalizableValues(resourceManagerName);
		}

		/// <summary>
		/// Deletes old localization resources and compilation cache if it is moved in another package.
		/// </summary>
		/// <param name="designItem">Schema manager item.</param>
		/// <param name="schemaInfo">Information about schema.</param>
		/// <param name="oldPackageId">Identifier of the previous schema package.</param>
		/// <param name="oldSchemaName">Name of the previous schema.</param>
		/// <param name="packageId">Package id..</param>
		/// <param name="isSchemaMoved">Whether schema was moved into different package</param>
		internal virtual void DeleteOldSchemaResources(ISchemaManagerItem<TSchemaManagerSchema> designItem,
				SchemaManagerItemInfo schemaInfo, Guid oldPackageId, string oldSchemaName, Guid packageId, bool isSchemaMoved) {
			// An extending schema's resources are stored under its previous parent schema id, so
			// that id is the one cleaned up.
			Guid schemaId = designItem.ExtendParent ? schemaInfo.OldParentSchemaId : schemaInfo.SchemaId;
			// Both conditions are always evaluated here, since the operator is the
			// non-short-circuit &. Resources and checksum are deleted only when the schema
			// actually moved and the id is not empty.
			if (schemaId.IsNotEmpty() & isSchemaMoved) {
				DeleteResourcesAndCheksumInOldPackage(oldPackageId, schemaId);
			}
		}

		/// <summary>
		/// Finds schema item in metadata by UId and package.
		/// </summary>
		/// <param name="schemaUId">Schema uid.</param>
		/// <param name="userConnection">Instance of <see cref="DorraVex.Core.UserConnection"/> class.</param>
		/// <param name="usePackageHierarchy">Use hierarchy of packages.</param>
		/// <param name="sysPackageId">Package id.</param>
		/// <param name="workspaceId">Workspace id.</param>
		/// <param name="excludeSchemaUId">Schema id to exclude from search.</param>
		/// <returns>Schema item.</returns>
		internal virtual ISchemaManagerItem<TSchemaManagerSchema> GetItemFromMetaData(Guid schemaUId, UserConnection userConnection,
				bool usePackageHierarchy, Guid sysPackageId, Guid? workspaceId = null, Guid? excludeSchemaUId = null) {
			return GetItemFromMetaData(schemaUId, userConnection, usePackageHierarchy, sysPackageId, workspaceId, excludeSchemaUId, false, true);
		}

		/// <summary>
		/// Finds schema item in metadata by UId and package.
		/// </summary>
		/// <param name="schemaUId">Schema uid.</param>
		/// <param name="userConnection">Instance of <see cref="DorraVex.Core.UserConnection"/> class.</param>
		/// <param name="usePackageHierarchy">Use hierarchy of packages.</param>
		/// <param name="sysPackageId">Package id.</param>
		/// <param name="workspaceId">Workspace id.</param>
		/// <param name="excludeSchemaUId">Schema id to exclude from search.</param>
		/// <param name="ignoreUserProperties">Ignore user properties.</param>
		/// <param name="reinitializeLocalizableValues">Reinitialize schema localizable values.</param>
		/// <returns>Schema item.</returns>
		internal virtual ISchemaManagerItem<TSchemaManagerSchema> GetItemFromMetaData(Guid schemaUId, UserConnection userConnection,
				bool usePackageHierarchy, Guid sysPackageId, Guid? workspaceId, Guid? excludeSchemaUId, bool ignoreUserProperties,
				bool reinitializeLocalizableValues = true) {
			EntityCollection parentSchemas = GetParentSchemas(schemaUId, userConnection, usePackageHierarchy, sysPackageId, workspaceId);
			// With no rows in the hierarchy the schema does not exist, and null is returned before
			// any other step runs.
			if (parentSchemas.Count == 0) {
				return null;
			}
			// The excluded schema is removed before HierarchySchemaInfo and derivation, so neither
			// of them sees it.
			ExcludeSchemaInHierarchy(parentSchemas, excludeSchemaUId);
			var schemaInfo = new HierarchySchemaInfo(parentSchemas);
			ISchemaManagerItem<TSchemaManagerSchema> item = DeriveSchemaManagerItem(userConnection, parentSchemas);
			if (item != null) {
				if (reinitializeLocalizableValues) {
					ReInitializeSchemaLocalizableValues(userConnection, item, schemaInfo);
				}
				// User properties are applied only when the caller allows them and the manager
				// supports them. Loading for design passes ignoreUserProperties to skip them.
				if (!ignoreUserProperties && CanUseUserProperties) {
					InitializeUserPropertiesForItem(item);
					InitializeSchemaUserProperties(item.Instance, item);
				}
			}
			return item;
		}

		/// <summary>
		/// Retrieves parent entities for specified schema UId.
		/// </summary>
		/// <param name="schemaUId">Schema uid.</param>
		/// <param name="userConnection">Instance of <see cref="DorraVex.Core.UserConnection"/> class.</param>
		/// <param name="usePackageHierarchy">Use hierarchy of packages.</param>
		/// <param name="sysPackageId">Package id.</param>
		/// <param name="workspaceId">Workspace id.</param>
		/// <returns>Schema item.</returns>
		internal virtual EntityCollection GetParentSchemas(Guid schemaUId, UserConnection userConnection,
				bool usePackageHierarchy, Guid sysPackageId, Guid? workspaceId = null) {
			var entityCollection = new EntityCollection(userConnection, "SysSchema", "SystemEntitySchemaManager");
			var parameters = new QueryParameterCollection {
				new QueryParameter("StartSchemaUId", usePackageHierarchy ? Guid.NewGuid() : schemaUId),
				new QueryParameter("WorkspaceId", workspaceId ?? userConnection.Workspace.Id),
			};
			if (usePackageHierarchy) {
				parameters.Add(new QueryParameter("SchemaUId", schemaUId));
				parameters.Add(new QueryParameter("SysPackageId", sysPackageId));
			} else {
				parameters.Add(new QueryParameter("ManagerName", Name == "SystemEntitySchemaManager" ? 
					"EntitySchemaManager" : Name));
			}
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				string commandText = userConnection.DBEngine.GetSysSchemaParentsInPackageHierarchySelectSqlText(usePackageHierarchy);
				using (IDataReader dataReader = dbExecutor.InternalExecuteReader(commandText, parameters)) {
					entityCollection.Load(dataReader);
				}
			}
			var result = new EntityCollection(userConnection, "SysSchema", "SystemEntitySchemaManager");
			var idMap = new HashSet<Guid>();
			// The loaded rows may repeat a schema id. The loop walks backwards and adds each row
			// to the front, so the last occurrence of each id is kept and the original order is
			// preserved. For example, ids A,B,A give the result B,A.
			for (int i = entityCollection.Count - 1; i >= 0; i--) {
				SysSchema entity = (SysSchema)entityCollection[i];
				Guid entityId = entity.Id;
				if (!idMap.Contains(entityId)) {
					idMap.Add(entityId);
					result.AddFirst(entity);
				}
			}
			return result;
		}

		/// <summary>
		/// Finds schema item in metadata by UId.
		/// </summary>
		/// <param name="schemaUId">Schema uid.</param>
		/// <param name="userConnection">Instance of <see cref="DorraVex.Core.UserConnection"/> class.</param>
		/// <param name="reinitializeLocalizableValues">Reinitialize schema localizable values.</param>
		/// <returns>Schema manager item.</returns>
		internal ISchemaManagerItem<TSchemaManagerSchema> GetItemFromMetaData(Guid schemaUId,
				UserConnection userConnection, bool reinitializeLocalizableValues) {
			return GetItemFromMetaData(schemaUId, userConnection, false, Guid.Empty, null, null, false, reinitializeLocalizableValues);
		}

		/// <summary>
		/// Gets the schema package identifier by schema UId.
		/// </summary>
		/// <param name="schemaUId">Schema identifier in metadata.</param>
		/// <param name="userConnection">Instance of <see cref="DorraVex.Core.UserConnection"/> class.</param>
		/// <returns>Schema package identifier.</returns>
		internal Guid GetPackageIdBySchemaUId(Guid schemaUId, UserConnection userConnection) {
			var packageIdFromSchemaUIdSelectSelect = InitializePackageIdFromSchemaUIdSelect();
			QueryParameterCollection parameters = packageIdFromSchemaUIdSelectSelect.Parameters;
			parameters.GetByName(SchemaUIdParameterName).Value = schemaUId;
			parameters.GetByName(WorkspaceIdParameterName).Value = userConnection.Workspace.Id;
			return packageIdFromSchemaUIdSelectSelect.ExecuteScalar<Guid>();
		}

		/// <summary>
		/// Gets the schema package unique identifier by schema UId.
		/// </summary>
		/// <param name="schemaUId">Schema identifier in metadata.</param>
		/// <param name="userConnection">Instance of <see cref="DorraVex.Core.UserConnection"/> class.</param>
		/// <returns>Schema package unique identifier.</returns>
		internal Guid GetPackageUIdBySchemaUId(Guid schemaUId, UserConnection userConnection) {
			return (new Select(userConnection)
				.Column(SysPackageUIdParameterName)
				.From("VwSysSchemaInWorkspace")
				.Where("SysWorkspaceId").IsEqual(Column.Parameter(userConnection.Workspace.Id))
				.And(SysSchemaUIdParameterName).IsEqual(Column.Parameter(schemaUId)))
				.ExecuteScalar<Guid>();
		}

		/// <summary>
		/// Gets the schema package identifier by schema Id.
		/// </summary>
		/// <param name="schemaId">Schema identifier.</param>
		/// <param name="userConnection">Instance of <see cref="DorraVex.Core.UserConnection"/> class.</param>
		/// <returns>Schema package identifier.</returns>
		internal Guid GetPackageUIdBySchemaId(Guid schemaId, UserConnection userConnection) {
			return (new Select(userConnection)
				.Column(SysPackageUIdParameterName)
				.From("VwSysSchemaInWorkspace")
				.Where("SysWorkspaceId").IsEqual(Column.Parameter(userConnection.Workspace.Id))
				.And(SysSchemaIdParameterName).IsEqual(Column.Parameter(schemaId)))
				.ExecuteScalar<Guid>();
		}

		/// <summary>
		/// Reinitializes schema resource manager
		/// </summary>
		/// <param name="schema">Schema</param>
		/// <param name="parentSchemaUId">Parent schema uid</param>
		/// <param name="userConnection">Instance of <see cref="DorraVex.Core.UserConnection"/> class.</param>
		internal void ReInitializeDesignResources(Schema schema, Guid parentSchemaUId, UserConnection userConnection) {
			ReInitializeDesignResources(schema, parentSchemaUId, schema.PackageUId, userConnection);
		}

		/// <summary>
		/// Include the Changed event.
		/// </summary>
		internal void Invalidate() {
			OnChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Returns schema generator resource.
		/// </summary>
		/// <param name="schema">Schema model.</param>
		/// <param name="schemaId">Schema identifier.</param>
		/// <returns>Returns schema generator resource.</returns>
		internal SchemaCodeGeneratorResource<TSchemaManagerSchema> GetSchemaCodeGeneratorResource(TSchemaManagerSchema schema, Guid schemaId) {
			string parentName;
			string parentFullName;
			// Process schemas always name the default schema as their generated parent, whatever
			// their actual parent is. For other managers the default schema is used only when
			// there is no parent, or when the parent is the default itself.
			if (Name == ProcessSchemaManagerName) {
				parentName = DefSchema.Name;
				parentFullName = $"{DefSchema.GetType().Namespace}.{DefSchema.Name}";
			} else {
				parentName = schema.ParentSchema != null ? schema.ParentSchema.Name : DefSchema.Name;
				parentFullName = schema.ParentSchema != null && schema.ParentSchema != DefSchema 
					? $"{Namespace}.{schema.ParentSchema.Name}" 
					: $"{DefSchema.GetType().Namespace}.{DefSchema.Name}";
			}
			return new SchemaCodeGeneratorResource<TSchemaManagerSchema>() {
				Item = schema,
				Name = schema.Name,
				ParentName = parentName,
				ParentFullName = parentFullName,
				SchemaId = schemaId
			};
		}

		/// <summary>
		/// Trying to get the schema from metadata and create <see cref="SchemaManagerItem{TSchemaManagerSchema}"/>.
		/// </summary>
		/// <param name="userConnection">The instance of the UserConnection class.</param>
		/// <param name="realUId">The UId of the schema in metadata.</param>
		/// <param name="designItem">The <see cref="SchemaManagerItem{TSchemaManagerSchema}"/> object.</param>
		internal bool TryDesignItem(UserConnection userConnection, Guid realUId, out ISchemaManagerItem<TSchemaManagerSchema> designItem) {
			// Cached resources are released before loading, so the design item reads current
			// localized strings from metadata.
			var resourceManagerName = Schema.GetShemaResourceManagerName(realUId);
			Workspace.ResourceStorage.GetManager(resourceManagerName)?.ReleaseAllResources();
			ISchemaManagerItem<TSchemaManagerSchema> schemaItem = GetItemFromMetaData(realUId, userConnection);
			if (schemaItem == null) {
				designItem = null;
				return false;
			}
			var schema = schemaItem.Instance;
			// The schema's existing manager item is reused when there is one. Otherwise a new item
			// is created, and in both cases its fields are overwritten below.
			designItem = schema.ManagerItem as ISchemaManagerItem<TSchemaManagerSchema> ?? CreateItem();
			designItem.UId = schemaItem.UId;
			designItem.RealUId = schema.RealUId;
			designItem.UserConnection = userConnection;
			designItem.Name = schemaItem.Name;
			designItem.FolderId = schemaItem.FolderId;
			designItem.UserId = userConnection.CurrentUser.Id;
			designItem.ParentUId = schema.ParentSchemaUId;
			designItem.Instance = schema;
			designItem.PackageUId = schema.PackageUId;
			// The package UId is copied back onto the instance, so the item and the schema agree.
			designItem.Instance.PackageUId = designItem.PackageUId;
			// References are cleared and then copied from the metadata item, which avoids
			// duplicate keys when a reused item is refilled.
			designItem.ReferenceSchemaUIds.Clear();
			// A stored body in metadata is only logged. Loading still continues.
			if (schema.HasBodyInMetaData) {
				PackagesLog.Logger.Error(
					string.Format("Schema [{0}] in package [{1}] has body in metadata", schemaItem.Name, schemaItem.PackageUId));
			}
			foreach (KeyValuePair<Guid, string> referenceSchemaInfo in schemaItem.ReferenceSchemaUIds) {
				designItem.ReferenceSchemaUIds.Add(referenceSchemaInfo.Key, referenceSchemaInfo.Value);
			}
			designItem.AssignExtraProperties(schemaItem.ExtraProperties);
			InitializeSchemaExtraProperties(schema, designItem);
			return true;
		}

		/// <summary>
		/// Creates a new schema outside the package.
		/// </summary>
		/// <param name="userConnection">User database connection.</param>
		/// <param name="parentSchemaUId">Parent schema identifier.</param>
		/// <param name="packageUId">Package identifier.</param>
		/// <param name="uid">Schema identifier.</param>
		/// <param name="extendParent">Whether to extend the parent schema</param>
		/// <returns>Returns <see cref="SchemaManagerItem{TSchemaManagerSchema}"/> object.</returns>
		internal virtual ISchemaManagerItem<TSchemaManagerSchema> CreateDesignSchema(UserConnection userConnection,
				Guid parentSchemaUId, Guid packageUId, Guid uid, bool extendParent) {
			TSchemaManagerSchema parentSchema = !parentSchemaUId.IsEmpty()
				? GetInstanceFromMetaData(parentSchemaUId, userConnection, packageUId)
				: null;
			// An extending schema keeps its parent's name. Every other schema gets a generated
			// unique name.
			string name = extendParent && parentSchema != null ? parentSchema.Name : GenerateItemUniqueName(ItemName);
			ISchemaManagerItem<TSchemaManagerSchema> item = CreateManagerItem(userConnection, packageUId, name, parentSchema,
				uid, extendParent);
			TSchemaManagerSchema schema = item.Instance;
			// An extending schema also inherits the parent's caption. A schema without a parent,
			// or that does not extend one, keeps the caption from CreateManagerItem.
			if (parentSchema != null && schema != null && extendParent) {
				schema.Caption = parentSchema.Caption;
			}
			var processBasedSchema = item.Instance as ProcessBasedSchema;
			if (processBasedSchema != null) {
				AddEmptyDefaultEventsProcess(processBasedSchema);
			}
		    var processSchema = item.Instance as ProcessSchema;
            if (processSchema != null) {
                userConnection.ProcessSchemaManager.BuildDefEventHandlerSchemaProperties(processSchema,
					new DesignModeEventDescriptor());
		    }
            var processUserTaskSchema = item.Instance as ProcessUserTaskSchema;
		    if (processUserTaskSchema != null) {
		        userConnection.ProcessUserTaskSchemaManager.AddDefaultMethods(processUserTaskSchema);
		    }
		    // Design resources are reinitialized only when a parent exists, so the new schema
		    // resolves the parent hierarchy's localized strings.
		    if (parentSchema != null) {
				ReInitializeDesignResources(schema, parentSchemaUId, userConnection);
			}
			// The package UId is stored in the session before the item, and both are keyed by the
			// item's UId.
			SaveDesignedDataToSession(userConnection, item, packageUId);
			return item;
		}

		/// <summary>
		/// Returns an assembly to initialize localizable string.
		/// </summary>
		internal virtual Assembly GetAssembly(ISchemaManagerItem item) {
			var itemPackageType = PackageTypeProvider.GetPackageType(item.PackageUId);
			// The package assembly is looked up only when standalone assemblies are enabled and
			// the package is of assembly type. In every other case the shared safe assembly is
			// used.
			if (!GlobalAppSettings.AllowStandaloneAssembly || itemPackageType != PackageType.Assembly) {
				return SafeAssembly;
			}
			// This returns null when no workspace assembly has the package's name. GetAssemblyName
			// then falls back to an empty AssemblyName.
			return Workspace.WorkspaceAssemblies
				.FirstOrDefault(a => a.GetName(true).Name == item.PackageName);
		}

		internal virtual AssemblyName GetAssemblyName(ISchemaManagerItem item) {
			return GetAssembly(item)?.GetName(true) ?? new AssemblyName();
		}
		
		#endregion
		
	}
	#endregion

}
