/*
 * Loads, caches, saves and describes client unit schemas, whose script and Less text are written
 * through a schema content saver and then cleared from the instance. Instances are built from
 * metadata with the system user connection. When AppConnection.UseClientUnitInstanceCache is on,
 * each item's instance is reused until a save marks its UId in a static set shared by all manager
 * objects; the next lookup then rebuilds it once. Saving runs InternalSaveSchema and then
 * SaveSchemaContent, which writes dependencies, then script, then Less. ActualizeItemDescriptor
 * fills the item descriptor with content hashes, type, messages and dependencies.
 */
namespace DorraVex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using DorraVex.Common;
    using DorraVex.Core.CodeGeneration;
    using DorraVex.Core.DesignMode;

    /// <summary>
    /// Менеджер схем клиентских юнитов.
    /// </summary>
    public class ClientUnitSchemaManager : FileSystemEnabledSchemaManager<ClientUnitSchema>
    {
        /// <summary>
        /// Static, so a UId marked by one manager instance is seen by every other. An entry means
        /// the instance held for that item predates a save and must be rebuilt.
        /// </summary>
        private static readonly HashSet<Guid> _cachedManagerItems = new HashSet<Guid>();

        private Func<byte[], string> _hashFunc;

        /// <summary>
        /// Chains to the public constructor, so the namespace is set before the design-mode factory
        /// is assigned.
        /// </summary>
        internal ClientUnitSchemaManager(IDesignModeFactory factory) : this() => DesignModeFactory = factory;

        public ClientUnitSchemaManager() => Namespace = "DorraVex.Configuration";

        #region Properties: Private

        private HashSet<Guid> CachedManagerItems => _cachedManagerItems;

        #endregion

        #region Properties: Protected

        protected override string ItemTypeName => "ClientUnit";

        #endregion

        #region Properties: Public

        public override string ItemCaption => new LocalizableString("DorraVex.Core", "ClientUnitSchemaManager.ItemCaption");

        /// <summary>
        /// Хеш-функция тела схемы.
        /// </summary>
        public Func<byte[], string> HashFunc
        {
            // The MD5 helper is installed on first read, so HashFunc never returns null. The
            // internal setter refuses null.
            get => _hashFunc ?? (_hashFunc = FileUtilities.GetMD5Hash);
            internal set
            {
                if (value == null)
                {
                    throw new ArgumentNullOrEmptyException("HashFunc");
                }

                _hashFunc = value;
            }
        }

        #endregion

        #region Methods: Private

        /// <summary>
        /// Rebuilds when the item has no instance yet or its UId is marked stale, then clears the
        /// mark. For example, after schema X is saved, the first lookup rebuilds X and later
        /// lookups return that same instance until the next save.
        /// </summary>
        private ClientUnitSchema GetInstance(ISchemaManagerItem<ClientUnitSchema> item)
        {
            if (!item.IsInstanceInitialized || CachedManagerItems.Contains(item.UId))
            {
                item.Instance =
                    CreateRuntimeSchemaFromMetaData(item.UId, AppConnection.SystemUserConnection);
                CachedManagerItems.Remove(item.UId);
            }

            return item.Instance;
        }

        private ClientUnitSchema GetInstanceFromCache(Guid uid)
        {
            // An unknown UId yields null rather than an exception; GetInstanceByUId turns that
            // null into ItemNotFoundException.
            ISchemaManagerItem<ClientUnitSchema> managerItem = FindItemByUId(uid);
            return managerItem == null ? null : GetInstance(managerItem);
        }

        private Dictionary<string, LocalizableValueCollection> GetResourcesDifference(Schema parentSchema,
            Schema targetSchema)
        {
            // parentResources is filled from the parent and targetResources from the target. The
            // difference is computed per culture on these filled collections.
            var parentResources = new LocalizableValueCollection();
            parentSchema.InitializeLocalizableValues();
            parentSchema.GetLocalizableValues(parentResources);
            var targetResources = new LocalizableValueCollection();
            targetSchema.InitializeLocalizableValues();
            targetSchema.GetLocalizableValues(targetResources);
            Dictionary<string, LocalizableValueCollection> result =
                new Dictionary<string, LocalizableValueCollection>();
            // One entry per culture in GeneralResourceStorage, keyed by culture name, holding
            // whatever GetDifferenceByValues returns for that culture.
            foreach (CultureInfo culture in GeneralResourceStorage.Cultures)
            {
                result[culture.Name] = parentResources.GetDifferenceByValues(targetResources, culture);
            }

            return result;
        }

        private void ApplyResourcesDifference(Schema parentSchema, Schema targetSchema)
        {
            Dictionary<string, LocalizableValueCollection> differenceResources =
                GetResourcesDifference(parentSchema, targetSchema);
            // The target's values are gathered into a fresh collection, and the per-culture
            // differences are applied to it by name.
            LocalizableValueCollection targetValues = new LocalizableValueCollection();
            targetSchema.GetLocalizableValues(targetValues);

            foreach (string cultureName in differenceResources.Keys)
            {
                // The culture is rebuilt from its name key, reversing the keying done in
                // GetResourcesDifference.
                CultureInfo culture = CultureInfo.GetCultureInfo(cultureName);
                targetValues.ApplyDifferenceByName(differenceResources[cultureName], culture);
            }
        }

        #endregion

        #region Methods: Protected

        protected override bool InitializeItems(Guid itemUId)
        {
            // Captions are initialized for the same UId whatever base returns, and the base result
            // is passed on unchanged.
            bool result = base.InitializeItems(itemUId);
            InitializeItemsCaption(itemUId);
            return result;
        }

        ///<inheritdoc/>
        protected override bool GenerateSchemaSources(ClientUnitSchema schema, Guid schemaId,
            UserConnection userConnection)
        {
            // Reports success without generating anything, matching ClientUnitSchemaGenerator,
            // whose overrides also emit no code.
            return true;
        }

        ///<inheritdoc/>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override ClientUnitSchema InitializeDefSchema()
        {
            return new ClientUnitSchema(this);
        }

        protected override bool InternalSaveSchema(ISchemaManagerItem<ClientUnitSchema> designItem, Guid packageUId,
            bool removeDesignItem, UserConnection userConnection, bool generateBundles,
            bool validateNamePrefixes = true, bool lockSchemaInSourceControlStorage = false)
        {
            // Stale marks are added only after a successful base save; a failed save leaves held
            // instances in use.
            bool result = base.InternalSaveSchema(designItem, packageUId, removeDesignItem, userConnection,
                generateBundles, validateNamePrefixes, lockSchemaInSourceControlStorage);
            if (result)
            {
                var items = new List<ISchemaManagerItem<ClientUnitSchema>>();
                // Every item with the saved name is taken from both AllItems and Items. One that
                // appears in both lists is added twice here but stored once in the set.
                items.AddRange(AllItems.Where(item => item.Name == designItem.Name));
                items.AddRange(Items.Where(item => item.Name == designItem.Name));
                foreach (var item in items)
                {
                    // Marking instead of rebuilding defers the cost: GetInstance rebuilds each
                    // marked item on its next lookup.
                    CachedManagerItems.Add(item.UId);
                }
            }

            return result;
        }

        protected override void SaveSchemaContent(ISchemaManagerItem<ClientUnitSchema> item)
        {
            // Order matters: the descriptor is taken from the instance before SaveJs and SaveLess
            // blank its Body, Less and Css.
            SaveDependencies(item);
            var descriptor = ItemDescriptor.GetFromSchema(item.Instance, SystemUserConnectionInject);
            SaveJs(item, descriptor);
            SaveLess(item, descriptor);
        }

        /// <summary>
        /// Every item gets a ClientUnitSchemaManagerItemDescriptor. SaveDependencies and
        /// ActualizeItemDescriptor cast to that type, so an item with another descriptor would fail
        /// there.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override ISchemaManagerItem<ClientUnitSchema> CreateItem() =>
            new SchemaManagerItem<ClientUnitSchema>(this)
            {
                Descriptor = new ClientUnitSchemaManagerItemDescriptor()
            };

        protected void SaveDependencies(ISchemaManagerItem<ClientUnitSchema> designItem)
        {
            var descriptor = (ClientUnitSchemaManagerItemDescriptor)designItem.Descriptor;
            WithSchemaContentSaver(designItem.PackageUId, saver =>
            {
                saver.SaveDependencies(designItem, descriptor.Dependencies);
            });
        }

        protected void SaveJs(ISchemaManagerItem<ClientUnitSchema> designItem, ItemDescriptor item)
        {
            WithSchemaContentSaver(designItem.PackageUId, saver =>
            {
                // The script text is streamed to the saver for the item's package, and the stream
                // is disposed once the saver returns.
                using (Stream stream = designItem.Instance.Body.ToStream())
                {
                    saver.SaveJs(item, stream);
                }
            });

            // Cleared after writing, so the in-memory instance no longer holds the script text.
            designItem.Instance.Body = string.Empty;
        }

        protected void SaveLess(ISchemaManagerItem<ClientUnitSchema> designItem, ItemDescriptor item)
        {
            WithSchemaContentSaver(designItem.PackageUId, saver =>
            {
                using (Stream stream = designItem.Instance.Less.ToStream())
                {
                    saver.SaveLess(item, stream);
                }
            });

            // Both the Less source and the Css text are cleared after the Less is written.
            designItem.Instance.Less = string.Empty;
            designItem.Instance.Css = string.Empty;
        }

        internal virtual ClientUnitSchema FindInstanceByUId(Guid uid, bool forceUseCache)
        {
            // Unlike the public overload, this ignores the AppConnection setting: true always goes
            // through the cache, and false always builds a fresh instance.
            if (forceUseCache)
            {
                return GetInstanceFromCache(uid);
            }

            return CreateRuntimeSchemaFromMetaData(uid, AppConnection.SystemUserConnection);
        }

        #endregion

        #region Methods: Internal

        internal virtual ClientUnitSchema ApplyParentSchema(Guid parentSchemaUId, ClientUnitSchema targetSchema)
        {
            ValidateUtilities.CheckArgumentNull(targetSchema, "targetSchema");
            ClientUnitSchema parentSchema;

            // An empty parent UId selects the manager's default schema. Otherwise the parent is
            // looked up and its localizable values are loaded before comparing.
            if (GuidUtilities.IsEmpty(parentSchemaUId))
            {
                parentSchema = DefSchema;
            }
            else
            {
                parentSchema = FindInstanceByUId(parentSchemaUId);
                parentSchema.LoadLocalizableValues();
            }

            // If the parent cannot be assigned, null is returned and the target's resources are
            // left untouched.
            if (!targetSchema.AssignParentSchema(parentSchema))
            {
                return null;
            }

            // Only after a successful assignment are resource differences between parent and
            // target applied per culture.
            ApplyResourcesDifference(parentSchema, targetSchema);
            return targetSchema;
        }

        #endregion

        protected internal override void ActualizeSchemaDifferencePackage(JsonDataDifferencePackage differencePackage)
        {
            // The presence check makes this idempotent: the Add entry for this key is appended
            // once, and later calls return early.
            string fullName = DifferencePackagePrefix + "HD12";
            if (differencePackage.HasDifferenceItem(fullName))
            {
                return;
            }

            // The value is a JSON string literal containing the text null, not a JSON null.
            differencePackage.Differences.Add(new JsonDataDifferenceItem(JsonDataDifferenceOperation.Add, fullName,
                "\"null\""));
        }

        #region Methods: Public

        public override SchemaCodeGenerator<ClientUnitSchema> GetGenerator(UserConnection userConnection) =>
            new ClientUnitSchemaGenerator(userConnection, Namespace);

        public override ClientUnitSchema FindInstanceByName(string name)
        {
            ISchemaManagerItem<ClientUnitSchema> managerItem = FindItemByName(name);
            if (managerItem == null)
            {
                return null;
            }

            // With the cache flag on, repeated lookups share one instance per item. With it off,
            // each call builds a new instance with the system user connection.
            if (AppConnection.UseClientUnitInstanceCache)
            {
                return GetInstance(managerItem);
            }

            return CreateRuntimeSchemaFromMetaData(managerItem.UId, AppConnection.SystemUserConnection);
        }

        public override ClientUnitSchema GetInstanceByName(string name)
        {
            ClientUnitSchema instance = FindInstanceByName(name);
            // Unlike FindInstanceByName, a missing schema is an error here, reported by its name.
            if (instance == null)
            {
                throw new ItemNotFoundException(name);
            }

            return instance;
        }

        public override ClientUnitSchema FindInstanceByUId(Guid uid)
        {
            if (AppConnection.UseClientUnitInstanceCache)
            {
                return GetInstanceFromCache(uid);
            }

            return CreateRuntimeSchemaFromMetaData(uid, AppConnection.SystemUserConnection);
        }

        public override ClientUnitSchema GetInstanceByUId(Guid uid)
        {
            ClientUnitSchema instance = FindInstanceByUId(uid);
            if (instance == null)
            {
                throw new ItemNotFoundException(uid.ToString());
            }

            return instance;
        }

        /// <summary>
        /// The assembly argument is not used; the instance comes from metadata by the item's UId.
        /// </summary>
        public override IManagerItemInstance InitializeSchema(ISchemaManagerItem schemaManagerItem,
            Assembly assembly)
        {
            return GetInstanceFromMetaData(schemaManagerItem.UId);
        }

        ///<inheritdoc/>
        public override void ActualizeItemDescriptor(ISchemaManagerItem item)
        {
            base.ActualizeItemDescriptor(item);
            var descriptor = (ClientUnitSchemaManagerItemDescriptor)item.Descriptor;
            var schema = (ClientUnitSchema)item.Instance;
            // Body and then Css go as UTF-8 into one buffer, null counting as empty, and are
            // hashed together, so a change to either text changes BodyHash.
            using (MemoryStream stream = new MemoryStream())
            {
                string schemaBody = schema.Body ?? string.Empty;
                stream.Write(schemaBody, s => Encoding.UTF8.GetBytes(s));
                string schemaCss = schema.Css ?? string.Empty;
                stream.Write(schemaCss, s => Encoding.UTF8.GetBytes(s));
                descriptor.BodyHash = HashFunc(stream.ToArray());
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // Each string adds "Name:" and then its value, empty when it has none. For
                // example, Caption=Save and Hint without a value give the bytes of
                // "Caption:SaveHint:", so the order of LocalizableStrings affects the hash.
                foreach (SchemaLocalizableString localizableString in schema.LocalizableStrings)
                {
                    stream.Write(localizableString.Name + ":", s => Encoding.UTF8.GetBytes(s));
                    string localizableStringValue = localizableString.Value.HasValue ?
                        localizableString.Value.Value : string.Empty;
                    stream.Write(localizableStringValue, s => Encoding.UTF8.GetBytes(s));
                }

                descriptor.LocalizableStringsHash = HashFunc(stream.ToArray());
            }

            descriptor.SchemaType = schema.SchemaType;
            // HasCss is false for null or empty Css.
            descriptor.HasCss = schema.Css.IsNotNullOrEmpty();
            descriptor.Messages = schema.Messages;
            descriptor.Dependencies = schema.Dependencies;
        }

        public override ISchemaManagerItem<ClientUnitSchema> CreateDesignSchema(UserConnection userConnection,
            Guid parentSchemaUId, Guid packageUId, bool extendParent)
        {
            ISchemaManagerItem<ClientUnitSchema> schemaManagerItem =
                base.CreateDesignSchema(userConnection, parentSchemaUId, packageUId, extendParent);
            ClientUnitSchema schema = schemaManagerItem.Instance;
            // Only an extending schema is emptied of Body, Css and Less, so it starts with no text
            // of its own. A non-extending one keeps what the base produced.
            if (schema != null && extendParent)
            {
                schema.Body = string.Empty;
                schema.Css = string.Empty;
                schema.Less = string.Empty;
            }
            // The design item is stored in session data even when its Instance is null.
            SaveDesignedItemInSessionData(userConnection, schemaManagerItem.Instance, schemaManagerItem.UId);
            return schemaManagerItem;
        }

        public ISchemaManagerItem<ClientUnitSchema> CreateDesignSchema(UserConnection userConnection, Guid packageUId, bool extendParent,
            ClientUnitSchemaType schemaType)
        {
            ISchemaManagerItem<ClientUnitSchema> schemaManagerItem =
                CreateDesignSchema(userConnection, Guid.Empty, packageUId, extendParent);
			ClientUnitSchema schema = schemaManagerItem.Instance;
            if (schema != null)
            {
                schema.SchemaType = schemaType;
            }
            // Saved to the session again because the inner overload stored the item before
            // SchemaType was assigned.
            SaveDesignedDataToSession(userConnection, schemaManagerItem, packageUId);
            return schemaManagerItem;
        }

        #endregion
    }
}
