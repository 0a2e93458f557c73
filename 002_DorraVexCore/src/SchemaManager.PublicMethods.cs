namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Security;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Common.Json;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using Newtonsoft.Json;
	using DorraVex.Core.Packages;

	#region Class: SchemaManager

	/// <summary>
	/// Provides basic interface for schema manager for schemes of certain type.
	/// </summary>
	/// <typeparam name="TSchemaManagerSchema">Schema type, handled by particular instance of manager.</typeparam>
	public abstract partial class SchemaManager<TSchemaManagerSchema> : Manager<ISchemaManagerItem<TSchemaManagerSchema>, 
			TSchemaManagerSchema>, ISchemaManager, IManager, ISourceCodeSchemaManager
			where TSchemaManagerSchema : Schema, ISchemaManagerSchema<TSchemaManagerSchema>, IManagerItemInstance, ICloneable {

		#region Methods: Internal

		internal Select InitializeSchemaIdSelect() {
			var select = (Select)new Select(SystemUserConnectionInject)
					.Column("SysSchema", SysSchemaIdParameterName)
					.From("SysSchema")
					.InnerJoin("SysPackage").On("SysPackage", SysSchemaIdParameterName).IsEqual("SysSchema", "SysPackageId")
					.Where("SysPackage", "SysWorkspaceId").IsEqual(new QueryParameter(WorkspaceIdParameterName, null,
							GuidTypeName))
					.And("SysSchema", SysSchemaUIdParameterName).IsEqual(new QueryParameter(SchemaUIdParameterName, null,
							GuidTypeName));
			select.InitializeParameters();
			return select;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Restores meta data schema from the differences package.
		/// </summary>
		/// <param name="differencePackage">Differences package.</param>
		protected internal virtual void ActualizeSchemaDifferencePackage(JsonDataDifferencePackage differencePackage) {
		}

		/// <summary>
		/// Reduces schemas meta data from collection.
		/// </summary>
		/// <param name="schemas">Schemas collection.</param>
		/// <returns>Meta data stream.</returns>
		protected internal virtual Stream ActualizeSchemaMetaData(EntityCollection schemas) {
			var lastSchema = schemas.Last;
			// A missing MetaData value on the last entity starts from an empty stream, so the fold
			// below always has a stream to work on; position is reset so the first merge reads
			// from the start.
			Stream actualSchemaMetaData = ((SysSchema) lastSchema.Value).GetStreamValue("MetaData") ?? new MemoryStream();
			actualSchemaMetaData.Position = 0;
			// Walks from the last node towards the first, merging each earlier schema's metadata
			// into the accumulated stream; the last entity's metadata is the base and earlier ones
			// are applied on top of it in reverse order. With three entities A, B, C the result
			// starts from C, then merges B, then A.
			for (LinkedListNode<Entity> schemaNode = lastSchema.Previous; schemaNode != null; schemaNode = schemaNode.Previous) {
				var schema = (SysSchema) schemaNode.Value;
				// The overload receives the stream by ref, so it may replace the stream instance;
				// the caller only ever returns the final reference.
				ActualizeSchemaMetaData(schemas, schema, ref actualSchemaMetaData);
			}
			return actualSchemaMetaData;
		}

		/// <summary>
		/// Checks if current user have enough permissions for schema editing.
		/// </summary>
		/// <param name="userConnection">User connection instance.</param>
		/// <returns>Is check successfull</returns>
		protected internal virtual bool CheckOperationUserRights(UserConnection userConnection) {
			if (userConnection.IsSystemOperationsRestricted) {
				throw new SystemOperationRestrictedException();
			}
			return userConnection.DBSecurityEngine.GetCanModifyPackageElement();
		}

		/// <summary>
		/// Removes schema instances from metadata cache.
		/// </summary>
		/// <param name="designItem">Schema manageritem design interface</param>
		protected internal void RemoveSchemaFromMetaDataCache(ISchemaManagerItem<TSchemaManagerSchema> designItem) {
			Guid realUId = designItem.UId;
			Guid parentRealUId = designItem.ParentUId;
			// The MetaItems removal and the per-workspace instance dictionaries below are guarded
			// by the index lock, which the cache's readers and writers take too.
			lock (_lockIndex) {
				ISchemaManagerItem<TSchemaManagerSchema> metaItem =  MetaItems.FindByUId(realUId);
				if (metaItem != null) {
					int itemIndex = MetaItems.IndexOf(metaItem);
					MetaItems.RemoveAt(itemIndex);
				}
				// The same schema may be cached in every workspace, so it is evicted from each
				// workspace dictionary, not only the current one.
				foreach (KeyValuePair<Guid, Dictionary<Guid, TSchemaManagerSchema>> pair in MetaDataInstances) {
					Dictionary<Guid, TSchemaManagerSchema> workspaceMetaDataInstances = pair.Value;
					workspaceMetaDataInstances.Remove(realUId);
					// A schema that extends its parent is cached under the parent UId as well, so that
					// entry is dropped too; otherwise readers would keep getting the pre-change merged
					// instance.
					if (designItem.ExtendParent) {
						workspaceMetaDataInstances.Remove(parentRealUId);
					}
				}
			}
		}

		/// <summary>
		/// Saves schema metadata to database
		/// </summary>
		/// <param name="schema">Schema instance</param>
		/// <param name="schemaId">Schema identifier</param>
		/// <param name="userConnection">User connection instance</param>
		/// <param name="isNew">True - this schema is new, False - it is alredy saved</param>
		protected internal virtual void SaveSchemaMetaData(TSchemaManagerSchema schema, Guid schemaId,
				UserConnection userConnection, bool isNew) {
			// The record is fetched with the system connection so the lookup does not depend on
			// the caller's rights; only ModifiedById is taken from the calling user.
			SysSchema metaSchema = CreateSysSchema(SystemUserConnectionInject);
			// ModifiedById is set only when the record already exists; for a record not yet in the
			// database the overload receives an unfetched entity.
			if (metaSchema.FetchFromDB(schemaId, true)) {
				metaSchema.ModifiedById = userConnection.CurrentUser.ContactId;
			}
			SaveSchemaMetaData(schema, metaSchema, userConnection, isNew);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Gets scheme items collection.
		/// </summary>
		/// <returns>Scheme items collection.</returns>
		public override IEnumerable<ISchemaManagerItem<TSchemaManagerSchema>> GetItems() {
			// Double-checked initialization: the outer check avoids taking the lock once items are
			// loaded, the inner check stops a second thread from running InitializeItems again
			// after waiting on the lock.
			if (!IsItemsInitialized) {
				lock (_getItemsLock) {
					if (!IsItemsInitialized) {
						// The flag stores the result of InitializeItems, so a failed
						// initialization leaves it false and the next call retries.
						IsItemsInitialized = InitializeItems();
					}
				}
			}
			return base.GetItems();
		}

		/// <summary>
		/// Clear manager objects' collection.
		/// </summary>
		public override void Clear() {
			base.Clear();
			MetaItems.Clear();
			MetaDataInstances.Clear();
		}

		/// <summary>
		/// Removes scheme object by real UId
		/// </summary>
		/// <param name="uid">Unique identifier</param>
		/// <param name="userConnection">User connection instance</param>
		public void RemoveItemByUId(Guid uid, UserConnection userConnection) {
			ISchemaManagerItem<TSchemaManagerSchema> designItem = FindItemByRealUId(uid);
			RemoveItem(designItem, userConnection);
		}

		/// <summary>
		/// Removes scheme object by name.
		/// </summary>
		/// <param name="packageUId">Unique package identifier</param>
		/// <param name="name">Object name</param>
		/// <param name="userConnection">User connection instance</param>
		public void RemoveItemByName(Guid packageUId, string name, UserConnection userConnection) {
			var designItem = GetRealItemByName(packageUId, name);
			RemoveItem(designItem, userConnection);
		}

		/// <summary>
		/// Return a schema from the metadata cache by UId and PackageUId.
		/// </summary>
		/// <param name="schemaUId">Unique schema identifier</param>
		/// <param name="packageUId">Unique package identifier</param>
		/// <param name="userConnection">User connection instance</param>
		/// <returns>Schema from the metadata cache</returns>
		public virtual TSchemaManagerSchema FindInstanceFromMetaDataByPackageUId(Guid schemaUId, Guid packageUId, UserConnection userConnection) {
			Guid packageId = WorkspaceUtilities.GetPackageIdByUId(packageUId, userConnection);
			return FindInstanceFromMetaData(schemaUId, packageId);
		}

		/// <summary>
		/// Gets the process schema generator.
		/// </summary>
		/// <param name="userConnection">The user connection.</param>
		/// <returns>Process schema generator instance.</returns>
		public virtual ProcessSchemaGenerator GetProcessSchemaGenerator(UserConnection userConnection) {
			return new ProcessSchemaGenerator(userConnection, userConnection.ProcessSchemaManager.Namespace);
		}

		/// <summary>
		/// Подготавливает данные менеджера и инициализирует его схемы
		/// </summary>
		/// <param name="provider">Поставщик схем</param>
		/// <param name="configuration">Конфигурационный файл веб-приложения</param>
		public virtual void Initialize(SchemaManagerProvider provider, SchemaManagerProviderConfigurationElement configuration) {
			SchemaManagerProvider = provider;
			// CompileDependencies is a comma-separated list of manager names; each entry is
			// trimmed, so "A, B" yields "A" and "B". Empty or whitespace-only configuration, or a
			// null configuration, leaves the previous dependencies unchanged.
			if (!string.IsNullOrWhiteSpace(configuration?.CompileDependencies)) {
				_compileDependencies = configuration.CompileDependencies.Split(',').Select(managerName => managerName.Trim());
			}
			// Items are loaded eagerly here, which lets GetItems skip its lazy initialization path
			// afterwards.
			IsItemsInitialized = InitializeItems();
		}

		/// <summary>
		/// Creates meta data serializer.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <returns>Meta data serializer instance.</returns>
		public virtual IMetaDataSerializer GetMetaDataSerializer(UserConnection userConnection) {
			return new JsonMetaDataSerializer(userConnection, new JsonDataWriterSettings());
		}

		/// <summary>
		/// Актуализирует поля дескриптора - ид, набор ссылок, иерархическое имя
		/// </summary>
		/// <param name="item"></param>
		public virtual void ActualizeItemDescriptor(ISchemaManagerItem item) {		
		}

		/// <summary>
		/// Возвращает схему по заданному имени.
		/// </summary>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <param name="uid">Уникальный идентификатор схемы.</param>
		/// <returns>Схема.</returns>
		public virtual ISchemaManagerItem DesignItem(UserConnection userConnection, Guid uid) {
			return DesignSchema(userConnection, uid);
		}
		
		/// <summary>
		/// Gets item from meta data.
		/// </summary>
		/// <param name="schemaUId">Schema unique identifier.</param>
		/// <param name="userConnection">The <see cref="UserConnection"/> instance.</param>
		/// <param name="workspaceId">Workspace ID to which schema belongs</param>
		/// <returns></returns>
		public virtual ISchemaManagerItem<TSchemaManagerSchema> GetItemFromMetaData(Guid schemaUId, UserConnection userConnection,
				Guid? workspaceId = null) {
			return GetItemFromMetaData(schemaUId, userConnection, false, Guid.Empty, workspaceId);
		}

		/// <summary>
		/// Refreshes provider schemas and clears cache.
		/// </summary>
		public void RefreshItems() {
			// With the synchronization option on, caches are not cleared before reloading, so
			// existing items stay visible while InitializeItems runs.
			if (!GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				Clear();
			}
			InitializeItems();
			// A new token is generated after every refresh, even when nothing changed.
			GenerateToken();
		}

		void ISchemaManager.SetProvider(SchemaManagerProvider schemaManagerProvider) {
			SchemaManagerProvider = schemaManagerProvider;
		}

		ISchemaManagerItem ISchemaManager.CreateSchema(string name, ISchemaManagerItem baseSchema, UserConnection userConnection,
				bool fromMetaData) {
			return InternalCreateSchema(name, baseSchema, userConnection, fromMetaData);
		}

		ISchemaManagerItem ISchemaManager.CreateSchema(string name, ISchemaManagerItem baseSchema, UserConnection userConnection,
				Guid uid, bool addToDesignItems) {
			// A base schema of another schema type becomes null here rather than raising a cast
			// error, and the new schema is then created without a base.
			var baseInstance = baseSchema?.Instance as TSchemaManagerSchema;
			return CreateSchema(name, baseInstance, userConnection, uid, addToDesignItems);
		}

		ISchemaManagerItem ISchemaManager.CreateDesignSchema(UserConnection userConnection, Guid parentSchemaUId, Guid packageUId, bool extendParent) {
			return CreateDesignSchema(userConnection, parentSchemaUId, packageUId, extendParent);
		}

		public ISchemaManagerItem DesignItemInCustomPackage(UserConnection userConnection, Guid uid) {
			// The custom package UId is resolved first because the dependency on the schema's
			// package has to exist before a schema in that package can reference it.
			Guid customPackageUId = ForceGetCustomPackageUId(userConnection);
			SetPackageDependency(userConnection, customPackageUId, uid);
			ISchemaManagerItem designItem;
			Guid realSchemaUId = WorkspaceUtilities.GetSchemaUIdInCustomPackage(userConnection, uid, out var schemaId);
			// When the custom package already holds a version of this schema, that record is
			// opened for design and its database Id is copied onto both the item and its instance
			// so a later save updates that row.
			if (realSchemaUId.IsNotEmpty()) {
				designItem = DesignItem(userConnection, realSchemaUId);
				designItem.Id = schemaId;
				((Schema)designItem.Instance).Id = schemaId;
			} else {
				// Otherwise a new replacing schema is built from the runtime metadata under a
				// fresh UId and is not placed in the session collection yet;
				// SaveDesignedItemAdditionalData below does the storing.
				ISchemaManagerItem<TSchemaManagerSchema> schema = FindItemByUId(uid);
				TSchemaManagerSchema runtimeSchema = CreateRuntimeSchemaFromMetaData(uid, userConnection);
				designItem = CreateSchema(schema.Name, runtimeSchema, userConnection, Guid.NewGuid(), false);

				// caption must be taken from base schema
				LocalizableString caption = schema.Caption;
				caption.LoadCultureValues();
				designItem.Caption = caption;
				((Schema)designItem.Instance).Caption = caption;
			}
			Guid designedItemId = designItem.UId;
			var schemaInstance = (Schema) designItem.Instance;
			if (schemaInstance != null) {
				// A schema whose package is not the custom package becomes a replacement
				// (ExtendParent) of its parent.
				if (schemaInstance.PackageUId != customPackageUId) {
					schemaInstance.ExtendParent = true;
				}
				// For a replacing entity schema the hierarchy column is pointed at the parent
				// schema so self-references resolve to the base entity, except when the parent is
				// virtual.
				if (schemaInstance is EntitySchema entitySchema && entitySchema.HierarchyColumn != null &&
						!entitySchema.ParentSchema.IsVirtual) {
					entitySchema.HierarchyColumn.ReferenceSchema = entitySchema.ParentSchema;
				}
			}
			SaveDesignedItemAdditionalData(userConnection, designItem, customPackageUId);
			// The result is reread from the session by the designed UId, so callers get the stored
			// copy rather than the local object.
			return GetDesignItem(userConnection, designedItemId);
		}

		/// <summary>
		/// Возвращает идентификатор элемента схемы по реальному UId
		/// </summary>
		/// <param name="itemUId">Реальный UId</param>
		public Guid GetItemIdByUId(Guid itemUId) {
			return GetItemByRealUId(itemUId).Id;
		}

		/// <summary>
		/// Реинициализирует один элемент схемы
		/// </summary>
		/// <param name="itemUId">UId элемента</param>
		/// <returns>Результат инициализации</returns>
		public virtual bool InitializeItem(Guid itemUId) {
			// An empty UId is rejected here because InitializeItems with an empty value may be
			// treated as a full reload.
			if (itemUId.IsEmpty()) {
				throw new ArgumentEmptyException("itemUId");
			}
			return InitializeItems(itemUId);
		}

		/// <summary>
		/// Инициализирует схему по призданному дескриптору менеджера
		/// </summary>
		/// <param name="schemaManagerItem">Дескриптор менеджера</param>
		/// <param name="assembly">Сборка для создания</param>
		/// <returns></returns>
		public virtual IManagerItemInstance InitializeSchema(ISchemaManagerItem schemaManagerItem, Assembly assembly) {
			string metaItemClassName = schemaManagerItem.TypeName;
			TSchemaManagerSchema schemaInstance = CreateSchemaInstance(schemaManagerItem, assembly);
			// A null instance is turned into an exception naming the type that could not be
			// created.
			if (schemaInstance == null) {
				throw new NullOrEmptyException(string.Format(
						new LocalizableString("DorraVex.Core", "SchemaManager.Exception.SchemaInstanceIsNull"), metaItemClassName),
						metaItemClassName);
			}
			InitializeSchemaProperties(schemaInstance, schemaManagerItem);
			InitializeSchemaResourceManager(schemaInstance);
			// Localizable values are initialized only on this path; InitializeSafeSchema below
			// skips this step.
			schemaInstance.InitializeLocalizableValues();
			return schemaInstance;
		}

		/// <summary>
		/// Инициализирует схему по призданному дескриптору менеджера безопасным способом, игнорируя ошибки
		/// </summary>
		/// <param name="schemaManagerItem">Дескриптор менеджера</param>
		/// <param name="assembly">Сборка для создания</param>
		/// <returns></returns>
		public virtual IManagerItemInstance InitializeSafeSchema(ISchemaManagerItem schemaManagerItem, Assembly assembly) {
			// The safe variant reports every failure as null: no assembly, a missing constructor,
			// or a null instance. Other exceptions from creation are not caught.
			if (assembly == null) {
				return null;
			}
			TSchemaManagerSchema schemaInstance;
			try {
				schemaInstance = CreateSchemaInstance(schemaManagerItem, assembly);
			} catch (MissingMethodException) {
				return null;
			}
			if (schemaInstance == null) {
				return null;
			}
			InitializeSchemaProperties(schemaInstance, schemaManagerItem);
			InitializeSchemaResourceManager(schemaInstance);
			return schemaInstance;
		}

		/// <summary>
		/// Collects schemas (include base schemas) from begining to end and checks that there are not duplicate schemas.
		/// Duplicate schemas are those that have the same name and are in the packages with the same name.
		/// </summary>
		/// <param name="compileCollection">Empty collection for schemas that need to compile</param>
		/// <param name="item">Schema reference</param>
		public void FillSourceCollection(Collection<ISchemaManagerItem> compileCollection, ISchemaManagerItem item) {
			// A schema already present is skipped by UId; this also stops endless recursion
			// through cyclic references or parent chains.
			foreach (var schema in compileCollection) {
				if (schema.UId.Equals(item.UId)) {
					// Already added.
					return;
				}
			}
			// The item is added before its references and parent are walked, so the collection
			// lists the requested schema first and its dependencies after it.
			compileCollection.Add(item);

			// Searching base schemas
			foreach (var referenceId in item.ReferenceSchemaUIds.Keys) {
				ISchemaManagerItem refItem = FindItemByUId(referenceId);
				// A reference not known to this manager is looked up in the manager named by the
				// reference map value; a reference no manager knows is silently skipped.
				if (refItem == null) {
					refItem = SchemaManagerProvider.GetManager(item.ReferenceSchemaUIds[referenceId]).FindItemByUId(referenceId) as ISchemaManagerItem;
				}
				if (refItem != null) {
					FillSourceCollection(compileCollection, refItem);
				}
			}

			var realParentUId = item.ParentUId;
			// Searching parent schemas
			ISchemaManagerItem parent = FindItemByUId(realParentUId);
			if (parent == null) {
				// The parent is looked up in the manager named by ManagerName when this manager
				// lacks it; an empty parent UId simply finds nothing and ends the walk.
				parent = SchemaManagerProvider.GetManager(item.ManagerName).FindItemByUId(realParentUId) as ISchemaManagerItem;
			}
			if (parent != null) {
				FillSourceCollection(compileCollection, parent);
			}
		}

		/// <summary>
		/// Собирает схему (совместно со всеми базовыми схемами) с начала оснований и до текущей и проверяет нет ли в ней
		/// дублирующих элементов. Дублирующими считаются элементы с одинаковыми именами и находящиеся в пакетах с одинаковыми
		/// именами.
		/// </summary>
		/// <param name="compileCollection">Пустая коллекция для схем, требующих компиляции.</param>
		/// <param name="uid">Ссылка на схему.</param>
		public void FillSourceCollection(Collection<ISchemaManagerItem> compileCollection, Guid uid) {
			ISchemaManagerItem<TSchemaManagerSchema> item = FindItemByUId(uid);
			if (item != null) {
				FillSourceCollection(compileCollection, item);
			}
		}

		/// <summary>
		/// Создает схему ядра.
		/// </summary>
		/// <param name="uid">Глобальный идентификатор схемы.</param>
		/// <param name="name">Название схемы.</param>
		/// <returns>Схема.</returns>
		public ISchemaManagerItem AddCoreSchema(Guid uid, string name) {
			return AddCoreSchema(uid, name, GetType().Assembly);
		}
		
		/// <summary>
		/// Создает схему ядра.
		/// </summary>
		/// <param name="uid">Глобальный идентификатор схемы.</param>
		/// <param name="name">Название схемы.</param>
		/// <param name="parentSchemaUId">Глобальный идентификатор родительской схемы.</param>
		/// <param name="referenceSchemaUIds">Массив глобальных идентификаторов схем ссылок.</param>
		/// <returns>Схема.</returns>
		public ISchemaManagerItem AddCoreSchema(Guid uid, string name, Guid parentSchemaUId, params Guid[] referenceSchemaUIds) {
			return AddCoreSchema(uid, name, parentSchemaUId, GetType().Assembly, referenceSchemaUIds);
		}

		/// <summary>
		/// Регистрирует схему
		/// </summary>
		/// <param name="uid">Код схемы</param>
		/// <param name="name">Название схемы</param>
		/// <param name="caption">Отображаемый заголовок</param>
		/// <param name="description">Описание схемы</param>
		/// <param name="parentUId">Ссылка на базовую схему</param>
		public ISchemaManagerItem AddSchema(Guid uid, string name, LocalizableString caption, LocalizableString description,
				Guid parentUId) {
			ISchemaManagerItem<TSchemaManagerSchema> item = AddSchema(uid, name, parentUId, false);
			item.Caption = caption;
			item.Description = description;
			return item;
		}

		/// <summary>
		/// Deletes schema by identifier.
		/// </summary>
		/// <param name="schemaId">Identifier that should be removed.</param>
		/// <param name="userConnection">User connection instance.</param>
		/// <returns>Removed schema identifier.</returns>
		public Guid RemoveSchema(Guid schemaId, UserConnection userConnection) {
			// CheckOperationUserRights throws when system operations are restricted and returns
			// false when the user lacks modify rights; the latter becomes a SecurityException
			// here.
			if (!CheckOperationUserRights(userConnection)) {
				throw new SecurityException(string.Format(
						new LocalizableString("DorraVex.Core", "SchemaManager.Exception.NoRightForDelete"), schemaId));
			}
			RemoveSchema(schemaId);
			// Listeners are notified only after the removal finished without an exception.
			OnChanged(EventArgs.Empty);
			return schemaId;
		}

		/// <summary>
		/// Creates new instance for schema referenced by UId <paramref name="uid"/>.
		/// Instance is not stored in database.
		/// Parent schema must be in database.
		/// </summary>
		/// <param name="name">New schema name.</param>
		/// <param name="baseSchema">Base(parent) schema.</param>
		/// <param name="userConnection">Schema UId.</param>
		/// <param name="uid">New schema UId.</param>
		/// <param name="addToDesignItems">Flag that indicates if schema must be also placed to DesignItem collection.</param>
		public ISchemaManagerItem<TSchemaManagerSchema> CreateSchema(string name, TSchemaManagerSchema baseSchema,
				UserConnection userConnection, Guid uid, bool addToDesignItems) {
			var schema = InternalCreateSchema(name, baseSchema, userConnection, uid, false);
			if (addToDesignItems) {
				// Both the serialized schema and its Id are stored, because the Id is not part of
				// what the session copy restores on its own.
				SaveDesignedItemInSessionData(schema);
				SaveDesignedItemIdInSessionData(schema.UserConnection, schema.UId, schema.Id);
			}
			return schema;
		}

		/// <summary>
		/// Creates new instance for schema referenced by UId <paramref name="uid"/>.
		/// Instance is not stored in database.
		/// Parent schema must be in database.
		/// </summary>
		/// <param name="userConnection">Schema UId.</param>
		/// <param name="uid">New schema UId.</param>
		/// <param name="addToDesignItems">Flag that indicates if schema must be also placed to DesignItem collection.</param>
		public ISchemaManagerItem<TSchemaManagerSchema> CreateSchema(UserConnection userConnection, Guid uid, bool addToDesignItems) {
			return CreateSchema(GenerateItemUniqueName(ItemName), null, userConnection, uid, addToDesignItems);
		}

		/// <summary>
		/// Creates new instance for schema referenced by UId <paramref name="uid"/>.
		/// Instance is not stored in database.
		/// Parent schema must be in database.
		/// </summary>
		/// <param name="userConnection">Schema UId.</param>
		public ISchemaManagerItem<TSchemaManagerSchema> CreateSchema(UserConnection userConnection) {
			return CreateSchema(userConnection, Guid.NewGuid(), false);
		}

		/// <summary>
		/// Создает схему, но не помещает её в коллекцию редактируемых в данной сессии схем.
		/// </summary>
		/// <param name="userConnection">Экземпляр подключения пользователя.</param>
		/// <param name="parentSchemaUId">Глобальный идентификатор родительской схемы.</param>
		/// <param name="packageUId">Глобальный идентификатор родительской схемы.</param>
		/// <returns>Схема.</returns>
		public virtual ISchemaManagerItem<TSchemaManagerSchema> CreateDesignSchema(UserConnection userConnection, Guid parentSchemaUId,
				Guid packageUId, bool extendParent) {
			var realUId = Guid.NewGuid();
			return CreateDesignSchema(userConnection, parentSchemaUId, packageUId, realUId, extendParent);
		}

		/// <summary>
		/// Создает самоопределенную схему.
		/// </summary>
		/// <param name="userConnection">Экземпляр подключения пользователя.</param>
		/// <param name="realUId">Глобальный идентификатор схемы.</param>
		/// <returns>Схема.</returns>
		public ISchemaManagerItem DesignSchema(UserConnection userConnection, Guid realUId) {
			return InternalDesignSchema(userConnection, realUId);
		}

		/// <summary>
		/// Сохраняет схему с заданным идентификатором.
		/// </summary>
		/// <param name="uid">Глобальный идентификатор схемы.</param>
		/// <param name="removeDesignItem">Флаг очищения хранилища схемы.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <param name="generateBundles">Генерировать бандлы. По умолчанию - да.</param>
		/// <param name="lockSchemaInSourceControlStorage">Требуется заблокировать схему с убрать ее с контроля версий.</param>
		/// <returns>Результат сохранения схемы.</returns>
		public bool SaveSchema(Guid uid, bool removeDesignItem, UserConnection userConnection, bool generateBundles = true,
				bool lockSchemaInSourceControlStorage = false) {
			var designItem = GetSchemaDesignItem(userConnection, uid);
			// The design item's own package is used as the target; SaveSchemaInCustomPackage below
			// forces the custom package instead.
			Guid packageUId = designItem.Instance.PackageUId;
			return InternalSaveSchema(designItem, packageUId, removeDesignItem, userConnection, generateBundles, true, lockSchemaInSourceControlStorage);
		}

		/// <summary>
		/// Сохраняет схему используя предоставленный design item.
		/// </summary>
		/// <param name="designItem">Design item, связанный с сохраняемой схемой.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <param name="generateBundles">Генерировать бандлы. По умолчанию - да.</param>
		/// <param name="lockSchemaInSourceControlStorage">Требуется заблокировать схему с убрать ее с контроля версий.</param>
		/// <returns>Результат сохранения схемы.</returns>
		public bool SaveSchema(ISchemaManagerItem<TSchemaManagerSchema> designItem, UserConnection userConnection,
				bool generateBundles = true, bool lockSchemaInSourceControlStorage = false) {
			Guid packageUId = designItem.Instance.PackageUId;
			return InternalSaveSchema(designItem, packageUId, false, userConnection, generateBundles, true,
					lockSchemaInSourceControlStorage);
		}

		/// <summary>
		/// Сохраняет схему с заданным идентификатором.
		/// </summary>
		/// <param name="uid">Глобальный идентификатор схемы.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <param name="generateBundles">Генерировать бандлы. По умолчанию - да.</param>
		/// <param name="lockSchemaInSourceControlStorage">Требуется заблокировать схему с убрать ее с контроля версий.</param>
		/// <returns>Результат сохранения схемы.</returns>
		public bool SaveSchema(Guid uid, UserConnection userConnection, bool generateBundles = true, bool lockSchemaInSourceControlStorage = false) {
			return SaveSchema(uid, false, userConnection, generateBundles, lockSchemaInSourceControlStorage);
		}

		/// <summary>
		/// Сохраняет схему в пакет пользователя.
		/// </summary>
		/// <param name="uid">Глобальный идентификатор схемы.</param>
		/// <param name="removeDesignItem">Флаг очищения хранилища схемы.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <param name="generateBundles">Генерировать бандлы. По умолчанию - да.</param>
		/// <returns>Результат сохранения схемы.</returns>
		public bool SaveSchemaInCustomPackage(Guid uid, bool removeDesignItem, UserConnection userConnection, bool generateBundles = true) {
			var designItem = GetSchemaDesignItem(userConnection, uid);
			Guid customPackageUId = ForceGetCustomPackageUId(userConnection);
			return InternalSaveSchema(designItem, customPackageUId, removeDesignItem, userConnection, generateBundles);
		}

		/// <summary>
		/// Сохраняет схему в пакет пользователя.
		/// </summary>
		/// <param name="uid">Глобальный идентификатор схемы.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <param name="generateBundles">Генерировать бандлы. По умолчанию - да.</param>
		/// <returns>Результат сохранения схемы.</returns>
		public bool SaveSchemaInCustomPackage(Guid uid, UserConnection userConnection, bool generateBundles = true) {
			return SaveSchemaInCustomPackage(uid, false, userConnection, generateBundles);
		}

		/// <summary>
		/// Gets schema source stream.
		/// </summary>
		/// <param name="schemaUId">Schema unique identifier.</param>
		/// <param name="userConnection">User connection.</param>
		/// <returns>Schema source stream.</returns>
		public virtual Stream GetSchemaSource(Guid schemaUId, UserConnection userConnection) {
			Select select = InitializeSchemaSourcesSelect();
			QueryParameterCollection parameters = select.Parameters;
			// The select is built with empty parameters, so both values must be set on every call
			// before executing it.
			parameters.GetByName(SchemaUIdParameterName).Value = schemaUId;
			parameters.GetByName(WorkspaceIdParameterName).Value = userConnection.Workspace.Id;
			var schemaSource = new SysSchemaSource(userConnection);
			using (DBExecutor executor = userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(executor)) {
					// Only the first row is read; no rows, or a row without a loaded Source
					// column, both give null.
					if (dataReader.Read()) {
						schemaSource.Load(dataReader);
						return schemaSource.GetIsColumnValueLoaded("Source") ? schemaSource.GetStreamValue("Source") : null;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Возвращает поток для десериализации схемы.
		/// </summary>
		/// <param name="schemaUId">Глобальный идентификатор схемы.</param>
		/// <param name="userConnection">User connection</param>
		/// <returns>Поток содержащий мета данные схемы.</returns>
		public Stream GetSchemaMetaDataDifferencePackage(Guid schemaUId, UserConnection userConnection) {
			Select select = InitializeSchemaMetaDataSelect();
			QueryParameterCollection parameters = select.Parameters;
			parameters.GetByName(SchemaUIdParameterName).Value = schemaUId;
			parameters.GetByName(WorkspaceIdParameterName).Value = userConnection.Workspace.Id;
			var sysSchema = new SysSchema(userConnection);
			using (DBExecutor executor = userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(executor)) {
					if (dataReader.Read()) {
						sysSchema.Load(dataReader);
						return sysSchema.GetIsColumnValueLoaded("MetaData") ? sysSchema.GetStreamValue("MetaData") : null;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Возвращает поток для десериализации схемы.
		/// </summary>
		/// <param name="schemaUId">Глобальный идентификатор схемы.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <returns>Поток содержащий мета данные схемы.</returns>
		public Stream GetSchemaMetaData(Guid schemaUId, UserConnection userConnection) {
			EntityCollection schemas = GetParentSchemas(schemaUId, userConnection, false, Guid.Empty);
			// No parent chain found means no metadata, so null is returned instead of an empty
			// stream.
			if (schemas.Count == 0) {
				return null;
			}
			return ActualizeSchemaMetaData(schemas);
		}

		/// <summary>
		/// Возвращает текст метаданных схемы.
		/// </summary>
		/// <param name="schemaUId">Уникальный идентификатор схемы.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <returns>Текст метаданных схемы.</returns>
		public string GetSchemaMetaDataText(Guid schemaUId, UserConnection userConnection) {
			ValidateUtilities.CheckArgumentEmpty(schemaUId, SchemaUIdParameterName);
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			// The stream may be null when the schema has no metadata; GetTextFromStream receives
			// it as is.
			using (Stream schemaMetaDataStream = GetSchemaMetaData(schemaUId, userConnection)) {
				return GetTextFromStream(schemaMetaDataStream, true);
			}
		}

		/// <summary>
		/// Возвращает UId схемы высокого уровня (Def)
		/// </summary>
		/// <returns>UId схемы или Guid.Empty, если ее нет</returns>
		public Guid GetDefSchemaUId() {
			// Gives Guid.Empty when there is no Def schema, never null.
			return DefSchema?.UId ?? Guid.Empty;
		}

		/// <summary>
		/// Генерирует имя для новой схемы, которое еще не существует в этом менеджере.
		/// </summary>
		/// <param name="prefix">Префикс имени схемы.</param>
		/// <returns>Уникальное имя нового объекта</returns>
		public string GenerateItemUniqueName(string prefix) {
			Guid workspaceId = GetWorkspaceId();
			return SchemaUniqueNameGenerator.CreateName(prefix, Name, workspaceId);
		}

		/// <summary>
		/// Генерирует заголовок для новой схемы, который еще не существует в этом менеджере.
		/// </summary>
		/// <param name="prefix">Префикс заголовка схемы.</param>
		/// <returns>Уникальный заголовок нового объекта</returns>
		public string GenerateItemUniqueCaption(string prefix) {
			Guid workspaceId = GetWorkspaceId();
			return SchemaUniqueNameGenerator.CreateCaption(prefix, Name, workspaceId);
		}

		/// <summary>
		/// Возвращает поток содержащий мета данные схемы в формате JSON. В метаданных не выполняется замена UId объектов с
		/// значениями, недоступными для чтения пользователем на соответствующее readableValue .
		/// </summary>
		/// <param name="schemaUId">Уникальный идентификатор схемы.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <returns>Поток содержащий мета данные схемы в формате JSON.</returns>
		public Stream GetReadableSchemaMetaData(Guid schemaUId, UserConnection userConnection) {
			MetaSchema schema = GetInstanceFromMetaData(schemaUId);
			return GetReadableSchemaMetaData(schema, userConnection);
		}

		/// <summary>
		/// Возвращает поток содержащий мета данные схемы в формате JSON. В метаданных не выполняется замена UId объектов с
		/// значениями, недоступными для чтения пользователем на соответствующее readableValue .
		/// </summary>
		/// <param name="schema">Схема.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <param name="toLowerCamelCase">Преобразование имен тегов в  lowerCamelCase.</param>
		/// <returns>Поток содержащий мета данные схемы в формате JSON.</returns>
		public Stream GetReadableSchemaMetaData(MetaSchema schema, UserConnection userConnection, bool toLowerCamelCase) {
			string schemaMetaData = GetReadableSchemaMetaDataText(schema, userConnection, toLowerCamelCase, false);
			var stream = new MemoryStream();
			// The writer is not disposed, since closing it would also close the returned stream.
			var writer = new StreamWriter(stream);
			writer.Write(schemaMetaData);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}

		/// <summary>
		/// Возвращает поток содержащий мета данные схемы в формате JSON. В метаданных не выполняется замена UId объектов с
		/// значениями, недоступными для чтения пользователем на соответствующее readableValue .
		/// </summary>
		/// <param name="schema">Схема.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <param name="toLowerCamelCase">Преобразование имен тегов в  lowerCamelCase.</param>
		/// <param name="formatJson">Форматирование json.</param>
		/// <returns>Текст содержащий мета данные схемы в формате JSON.</returns>
		public string GetReadableSchemaMetaDataText(MetaSchema schema, UserConnection userConnection, bool toLowerCamelCase, bool formatJson) {
			string schemaMetaData;
			using (IMetaDataSerializer serializer = GetMetaDataSerializer(userConnection)) {
				using (var metaDataStream = new MemoryStream()) {
					serializer.Serialize(schema, metaDataStream);
					metaDataStream.Position = 0;
					// Position is reset because Serialize leaves the stream at its end and
					// GetContent would otherwise read nothing.
					schemaMetaData = StreamUtilities.GetContent(metaDataStream);
				}
			}
			// The readable conversion uses the runtime type of the schema, so subclasses get their
			// own property mapping.
			schemaMetaData = MetaUtilities.GetReadableMetaData(userConnection, schemaMetaData, schema.GetType(), toLowerCamelCase);
			if (formatJson) {
				schemaMetaData =  Json.FormatJsonString(schemaMetaData, Formatting.Indented);
			}
			return schemaMetaData;
		}

		/// <summary>
		/// Возвращает текст метаданных схемы, недоступных для чтения пользователем на соответствующее readableValue
		/// </summary>
		/// <param name="schemaUId">Уникальный идентификатор схемы.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <returns>Текст метаданных схемы.</returns>
		public string GetReadableSchemaMetaDataText(Guid schemaUId, UserConnection userConnection) {
			ValidateUtilities.CheckArgumentEmpty(schemaUId, SchemaUIdParameterName);
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			MetaSchema schema = GetInstanceFromMetaData(schemaUId);
			return GetReadableSchemaMetaDataText(schema, userConnection, false, true);
		}

		/// <summary>
		/// Возвращает поток содержащий мета данные схемы в формате JSON. В метаданных не выполняется замена UId объектов с
		/// значениями, недоступными для чтения пользователем на соответствующее readableValue .
		/// </summary>
		/// <param name="schema">Схема.</param>
		/// <param name="userConnection">Объект подключения пользователя.</param>
		/// <returns>Поток содержащий мета данные схемы в формате JSON.</returns>
		public Stream GetReadableSchemaMetaData(MetaSchema schema, UserConnection userConnection) {
			return GetReadableSchemaMetaData(schema, userConnection, false);
		}

		/// <summary>
		/// Sabe schema sources.
		/// </summary>
		/// <param name="sources">Schema sources collection.</param>
		/// <returns>Sources saving result.</returns>
		public virtual bool SaveSchemaSources(EntityCollection sources) {
			foreach (Entity source in sources) {
				// Saving stops at the first failed source and returns false; sources saved before
				// it stay saved.
				if (!source.Save(true, true)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Возвращает закешированный или загружает из БД экземпляр схемы.
		/// </summary>
		/// <param name="schemaUId">UId схемы.</param>
		/// <param name="schemaId">Id схемы.</param>
		/// <param name="userConnection">The <see cref="UserConnection"/> instance.</param>
		/// <param name="errorMessage">Описание ошибки.</param>
		/// <returns>Schemas Sources.</returns>
		public EntityCollection GetSchemaSources(Guid schemaUId, Guid schemaId, UserConnection userConnection, out string errorMessage) {
			errorMessage = null;
			try {
				TSchemaManagerSchema schema = GetItemFromMetaData(schemaUId, userConnection).Instance;
				EntityCollection schemaSources = GetSchemaSources(schema, schemaId, userConnection);
				// Every source is rebound to the given schemaId, so the collection can be saved
				// against another schema record.
				foreach (SysSchemaSource schemaSource in schemaSources) {
					schemaSource.SysSchemaId = schemaId;
				}
				return schemaSources;
			} catch (Exception ex) {
				errorMessage = ex.ToString();
				return null;
			}
		}

		/// <summary>
		/// Очищает текущие экземпляры метаданных менеджера, удаляет кеширование.
		/// </summary>
		public void DropInstances() {
			foreach (var designItem in SchemaManagerItems) {
				designItem.DropInstance();
			}
		}

		/// <summary>
		/// Возвращает коллекцию идентификаторов родительских схем включая указанную схему.
		/// </summary>
		/// <param name="schemaUId">Идентификатор схемы</param>
		/// <returns>Иерархия идентификаторов схем</returns>
		public Collection<Guid> GetSchemaHierarchy(Guid schemaUId) {
			var hierarchy = new Collection<Guid>();
			var item = FindItemByRealUId(schemaUId);
			// For a replacing schema the hierarchy starts at its parent and the given UId is
			// passed along so it can be taken into the result.
			if (item.ExtendParent) {
				AddSchemaHierarchyRealUIds(item.ParentUId, hierarchy, schemaUId);
			} else {
				AddSchemaHierarchyRealUIds(schemaUId, hierarchy, Guid.Empty);
			}
			return hierarchy;
		}

		/// <summary>
		/// Ищет в сессии данного пользователя элемент схемы, если не найден, то ищет в кеше схем.
		/// </summary>
		/// <param name="userConnection">Строка подключения.</param>
		/// <param name="uid">UId.</param>
		/// <returns>Схема.</returns>
		public virtual ISchemaManagerItem FindDesignItem(UserConnection userConnection, Guid uid) {
			Guid userId = userConnection.CurrentUser.Id;
			string designItemDataKey = GetDesignItemSessionDataKey(userId, uid);
			// The request cache is checked first so one request deserializes the session copy at
			// most once.
			var designedItem = userConnection.RequestData[designItemDataKey] as ISchemaManagerItem;
			if (designedItem != null) {
				return designedItem;
			}
			string key = userConnection.SessionData[designItemDataKey] as string;
			// No serialized copy in the session means the schema is not being designed by this
			// user.
			if (string.IsNullOrEmpty(key)) {
				return null;
			}
			string designItemResourceDataKey = GetDesignItemResourceSessionDataKey(userId, uid);
			string designItemNameKey = GetDesignItemNameSessionDataKey(userId, uid);
			string designItemInstanceResourceStoage = userConnection.SessionData[designItemResourceDataKey] as string;
			string designItemInstanceResourceManager = userConnection.SessionData[designItemNameKey] as string;
			// The resource manager must be restored before deserializing, because localized values
			// of the schema are read through it.
			UpdateResourceManager(userConnection, designItemInstanceResourceStoage, designItemInstanceResourceManager);
			using (var reader = new StringReader(key)) {
				using (IMetaDataSerializer serializer = GetMetaDataSerializer(userConnection)) {
					designedItem = serializer.Deserialize(reader).FirstOrDefault();
				}
				// A failed deserialization is cached as null for the rest of the request, yet the
				// session value stays and is retried by the next request.
				if (designedItem == null) {
					userConnection.RequestData[designItemDataKey] = designedItem;
					return null;
				}
				// Folder, Id and package are kept in separate session keys and overlay the
				// deserialized copy; empty values leave what the copy contained.
				Guid designedItemFolderId = GetDesignedItemFolderIdFromSessionData(userConnection, uid);
				if (designedItemFolderId.IsNotEmpty()) {
					designedItem.FolderId = designedItemFolderId;
				}
				Guid designedItemId = GetDesignedItemIdFromSessionData(userConnection, uid);
				if (designedItemId.IsNotEmpty()) {
					designedItem.Id = designedItemId;
					((Schema)designedItem.Instance).Id = designedItemId;
				}
				Guid designedItemPackageUId = GetDesignedItemPackageUIdFromSessionData(userConnection, uid);
				if (designedItemPackageUId.IsNotEmpty()) {
					var schema = designedItem.Instance as TSchemaManagerSchema;
					if (schema != null) {
						schema.PackageUId = designedItemPackageUId;
					}
					designedItem.PackageUId = designedItemPackageUId;
				}
				userConnection.RequestData[designItemDataKey] = designedItem;
			}
			return designedItem;
		}

		/// <summary>
		/// Ищет схему в сессии пользователя, если не находит, то создает новую схему в кеше схем
		/// </summary>
		/// <param name="userConnection">Текущее подключение</param>
		/// <param name="uid">UId создаваемой схемы</param>
		/// <returns></returns>
		public ISchemaManagerItem GetDesignItem(UserConnection userConnection, Guid uid) {
			ISchemaManagerItem item = FindDesignItem(userConnection, uid);
			if (item == null) {
				throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "SchemaManagerItemCollection.Exception.ItemNotFoundBy.UId"), new[] {
					uid.ToString(), userConnection.CurrentUser.Id.ToString()
				});
			}
			return item;
		}

		/// <summary>
		/// Ищет схему в сессии пользователя, если не находит, то создает новую схему в кеше схем
		/// </summary>
		/// <param name="userConnection">Текущее подключение</param>
		/// <param name="uid">UId создаваемой схемы</param>
		/// <returns></returns>
		public ISchemaManagerItem<TSchemaManagerSchema> GetSchemaDesignItem(UserConnection userConnection, Guid uid) {
			return GetDesignItem(userConnection, uid) as ISchemaManagerItem<TSchemaManagerSchema>;
		}

		/// <summary>
		/// Возвращает экземпляра схемы из мета данных для переданного соединения с бд.
		/// </summary>
		/// <param name="userConnection">Подключение с бд.</param>
		/// <param name="uid">ИД схемы.</param>
		/// <returns>Экземпляра схемы из мета данных в конкретном соединении с бд.</returns>
		public virtual TSchemaManagerSchema FindDesignInstance(UserConnection userConnection, Guid uid) {
			// The Def schema is returned directly and never goes through the session; DefSchema
			// must be set before this is called.
			if (uid.Equals(DefSchema.UId)) {
				return DefSchema;
			}
			ISchemaManagerItem designItem = FindDesignItem(userConnection, uid);
			if (designItem == null) {
				return null;
			}
			// The safe initializer is used here so a schema that cannot be built yields null
			// instead of an exception.
			if (designItem.SafeInstance == null) {
				InitializeSafeSchema(designItem, Workspace.WorkspaceAssembly);
			}
			return designItem.Instance as TSchemaManagerSchema;
		}

		/// <summary>
		/// Возвращает экземпляр схемы для переданного соединения с бд.
		/// </summary>
		/// <param name="userConnection">Подключение с бд.</param>
		/// <param name="uid">UID схемы.</param>
		/// <returns>Экземпляр схемы.</returns>
		public virtual TSchemaManagerSchema GetDesignInstance(UserConnection userConnection, Guid uid) {
			ISchemaManagerItem designItem = GetDesignItem(userConnection, uid);
			// Unlike FindDesignInstance this path uses the throwing initializer, so a schema that
			// cannot be built raises an error.
			if (designItem.Instance == null) {
				InitializeSchema(designItem, Workspace.WorkspaceAssembly);
			}
			return (TSchemaManagerSchema)designItem.Instance;
		}

		/// <summary>
		/// Локализует схему и положительно кеширует в Session-е пользователя.
		/// </summary>
		/// <param name="designItem">Схема</param>
		public void SaveDesignedItemInSessionData(ISchemaManagerItem designItem) {
			SaveDesignedItemFolderIdInSessionData(designItem.UserConnection, designItem.UId, designItem.FolderId);
			SaveDesignedItemPackageUIdInSessionData(designItem.UserConnection, designItem.UId, designItem.PackageUId);
			// A design item whose instance is not a MetaSchema stores only its folder and package;
			// the serialized copy is skipped.
			SaveDesignedItemInSessionData(designItem.UserConnection, designItem.Instance as MetaSchema, designItem.UId);
		}

		/// <summary>
		/// Локализует схему и положительно кеширует в Session-е пользователя.
		/// </summary>
		/// <param name="designItem">Схема</param>
		public void SaveDesignedItemInSessionData(ISchemaManagerItem<TSchemaManagerSchema> designItem) {
			SaveDesignedItemFolderIdInSessionData(designItem.UserConnection, designItem.UId, designItem.FolderId);
			SaveDesignedItemPackageUIdInSessionData(designItem.UserConnection, designItem.UId, designItem.PackageUId);
			SaveDesignedItemInSessionData(designItem.UserConnection, designItem.Instance, designItem.UId);
		}

		/// <summary>
		/// Локализует схему и положительно кеширует в Session-е пользователя.
		/// </summary>
		/// <param name="userConnection"></param>
		/// <param name="designedItem">Схема</param>
		/// <param name="designedItemId">ИД схемы</param>
		public void SaveDesignedItemInSessionData(UserConnection userConnection, MetaSchema designedItem, Guid designedItemId) {
			if (designedItem == null) {
				return;
			}
			Guid userId = userConnection.CurrentUser.Id;
			string designItemDataKey = GetDesignItemSessionDataKey(userId, designedItemId);
			using (IMetaDataSerializer serializer = GetMetaDataSerializer(userConnection)) {
				using (var metaDataStream = new MemoryStream()) {
					serializer.Serialize(designedItem, metaDataStream);
					// The session holds the schema as UTF-8 JSON text; FindDesignItem deserializes
					// it from this key.
					userConnection.SessionData[designItemDataKey] = metaDataStream.ToString(Encoding.UTF8);
				}
			}
			string designItemNameDataKey = GetDesignItemNameSessionDataKey(userId, designedItemId);
			string designItemResourceDataKey = GetDesignItemResourceSessionDataKey(userId, designedItemId);
			// Resource manager name and serialized resources are stored next to the schema so
			// FindDesignItem can restore localization before deserializing.
			userConnection.SessionData[designItemNameDataKey] = designedItem.GetResourceManagerName();
			userConnection.SessionData[designItemResourceDataKey] = GetSerializedSchemaResource(designedItem as TSchemaManagerSchema);
		}

		/// <summary>
		/// Локализует папку, куда должна быть добавлена схема, и положительно кеширует в Session-е пользователя.
		/// </summary>
		/// <param name="userConnection"></param>
		/// <param name="designedItemId">ИД схемы</param>
		/// <param name="designedItemFolderId">ИД папки, куда должна быть включена схема</param>
		public void SaveDesignedItemFolderIdInSessionData(UserConnection userConnection, Guid designedItemId,
				Guid designedItemFolderId) {
			string designItemFolderIdDataKey = GetDesignItemFolderIdSessionDataKey(userConnection.CurrentUser.Id, designedItemId);
			// Ids are stored in the 32-digit "N" form, for example
			// 00000000000000000000000000000001 without dashes or braces.
			userConnection.SessionData[designItemFolderIdDataKey] = designedItemFolderId.ToString("N");
		}

		/// <summary>
		/// Локализует UId схемы, и положительно кеширует в Session-е пользователя.
		/// </summary>
		/// <param name="userConnection">Строка подключения</param>
		/// <param name="uid">Ид создаваемой схемы</param>
		/// <param name="designedItemId">ИД схемы</param>
		public void SaveDesignedItemIdInSessionData(UserConnection userConnection, Guid uid, Guid designedItemId) {
			string designItemIdDataKey = GetDesignItemIdSessionDataKey(userConnection.CurrentUser.Id, uid);
			userConnection.SessionData[designItemIdDataKey] = designedItemId.ToString("N");
		}

		#endregion

	}

	#endregion
}
