/*
 * Manages entity schemas: it finds and creates them, saves them and keeps the database and the
 * rights caches in step with each saved schema. Lookups first search this manager's own items and
 * then fall back to the core schema manager, if there is one, so that core schemas remain
 * reachable before the database holds them. Saving runs through InternalSaveSchema and
 * SaveSchemaItem. This rewrites the schema's rows in SysEntitySchemaReference, refreshes a
 * materialized view and updates the rights caches. Instances come either from a compiled assembly
 * or from runtime metadata content, and GlobalAppSettings flags choose between the two. Virtual
 * schemas built from a parent's column paths are created on demand by ForceGetSchema.
 */
namespace DorraVex.Core.Entities
{
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Process;
	using DorraVex.Core.RuntimeEntitySchema;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using System.Threading;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.DI;

	#region Class: EntitySchemaManager

	/// <summary>
	/// Schema manager implementation for working with <see cref="EntitySchema"/>.
	/// </summary>
	public class EntitySchemaManager : FileSystemEnabledSchemaManager<EntitySchema>
	{
		#region Fields: Private
		/// <summary>
		/// Logger.
		/// </summary>
		private static readonly global::Common.Logging.ILog _log = global::Common.Logging.LogManager.GetLogger(typeof(EntitySchemaManager));

		/// <summary>
		/// Sys entity schema reference delete object.
		/// </summary>
		private Delete _entitySchemaReferencesDelete;

		/// <summary>
		/// Lock singleton object.
		/// </summary>
		private readonly object _entitySchemaManagerLockObject = new object();

		/// <summary>   The sys entity schema reference LCZ name. </summary>
		private string _sysEntitySchemaReferenceLczName;

		/// <summary>   The sys schema LCZ name. </summary>
		private string _sysSchemaLczName;

		/// <summary>
		/// Resolved lazily from CoreApiContainer by the RuntimeEntitySchemaCreator property on
		/// first use; the internal setter can replace it beforehand.
		/// </summary>
		private DorraVex.Core.RuntimeEntitySchema.IRuntimeEntitySchemaCreator _runtimeEntitySchemaCreator;
		/// <summary>
		/// Resolved lazily by the EntitySchemaRuntimeContentReader property in the same way; it
		/// supplies the metadata text that CreateRuntimeEntitySchema deserializes.
		/// </summary>
		private DorraVex.Core.RuntimeEntitySchema.IEntitySchemaRuntimeContentReader _entitySchemaRuntimeContentReader;

		/// <summary>
		/// Set in Initialize only when FeatureOptimizeManagersSynchronization is off; with the flag
		/// on and this still null, the property asks the provider on every read instead.
		/// </summary>
		private DataValueTypeManager _dataValueTypeManager;

		/// <summary>
		/// Filled under the same rule as the data value type manager: Initialize sets it when the
		/// optimization flag is off, otherwise the property getter resolves it from the provider
		/// per call.
		/// </summary>
		private SystemValueManager _systemValueManager;

		/// <summary>
		/// Backing field for HashFunc; stays null until the first read installs the MD5 default.
		/// </summary>
		private Func<byte[], string> _hashFunc;

		/// <summary>
		/// Static, so one lock guards lazy creation of the cached Delete object across all
		/// instances of the manager.
		/// </summary>
		private static readonly object _syncRootSchemaReferencesDelete = new object();
		#endregion

		#region Constants: Private

		/// <summary>
		/// Parameter names must match between the queries built here and the code that later looks
		/// parameters up by name and assigns their values.
		/// </summary>
		private const string SchemaIdParameterName = "id";
		private const string WorkspaceIdParameterName = "workspaceId";
		private const string ReferenceSchemaUIdParameterName = "referenceSchemaUId";
		private const string VwSysPrefixInSchemaNameParameterName = "vwSysPrefix";
		private const string SysPrefixInSchemaNameParameterName = "sysPrefix";
		private const string UsageTypeParameterName = "usageType";
		private const string ColumnUIdColumnAlias = "ColumnUId";
		private const string ColumnCaptionColumnAlias = "ColumnCaption";
		private const string UIdColumnAlias = "UId";
		private const string NameColumnAlias = "Name";
		private const string CaptionColumnAlias = "Caption";
		/// <summary>
		/// Metadata path whose Remove differences ActualizeSchemaDifferencePackage strips from
		/// every difference package.
		/// </summary>
		private const string EmbeddedProcessConvertedMethodsSchemaUIdListMetaDataJsonPath = "MetaData.Schema.EG1.JC1";
		/// <summary>
		/// Separate static lock that serializes setting the id parameter and executing the shared
		/// Delete, since the parameter value is mutated per call.
		/// </summary>
		private static readonly object _entitySchemaReferencesDeleteLock = new object();

		/// <summary>
		/// Counts instances of exactly this class; subclasses are excluded by the type check in the
		/// constructor.
		/// </summary>
		private static int _instanceCount = 0;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// .ctor
		/// </summary>
		public EntitySchemaManager()
		{
			// GetTypeByName composes class names as Namespace plus schema name, so changing this
			// value changes which assembly types are found.
			Namespace = "DorraVex.Configuration";
			// Only the exact type is counted, so derived managers such as
			// SystemEntitySchemaManager never trigger the warning; the second and later instances
			// log a stack trace to show who created them.
			if (GetType() == typeof (EntitySchemaManager) && Interlocked.Increment(ref _instanceCount) > 1) {
				var stackTrace = Environment.StackTrace;
				_log.WarnFormat("{0} instances of EntitySchemaManager has been instantiated; current stack trace: \r\n{1}",
					_instanceCount, stackTrace);
			}
		}
		#endregion

		#region Properties: Private
		/// <summary>
		/// Reference delete object to delete all SysSchema references in SysEntitySchemaReference-table.
		/// </summary>
		private Delete EntitySchemaReferencesDelete {
			get {
				// Double-checked locking: the unlocked test avoids taking the lock once the Delete
				// exists, and the second test inside stops two threads from both creating it.
				if (_entitySchemaReferencesDelete == null) {
					lock (_syncRootSchemaReferencesDelete) {
						if (_entitySchemaReferencesDelete == null) {
							_entitySchemaReferencesDelete = CreateEntitySchemaReferencesDelete();
						}
					}
				}
				// The same Delete object is reused for every save; SaveEntitySchemaReferences only
				// swaps its id parameter value.
				return _entitySchemaReferencesDelete;
			}
		}

		/// <summary>
		/// The manager of the core schemas, which serves the schemas that the database does not hold yet; none for that
		/// manager itself.
		/// </summary>
		private EntitySchemaManager CoreSchemaManager => this is SystemEntitySchemaManager
			? null
			: SchemaManagerProvider?.GetManager("SystemEntitySchemaManager") as EntitySchemaManager;
		#endregion

		#region Properties: Private

		private string SysEntitySchemaReferenceLczName {
			get {
				// Cached after the first read; the setting is consulted only once per instance.
				if (_sysEntitySchemaReferenceLczName != null) {
					return _sysEntitySchemaReferenceLczName;
				}
				// Default table name, replaced below by the localization schema name of
				// SysEntitySchemaReference when the setting enables schema-based naming.
				_sysEntitySchemaReferenceLczName = "SysEntitySchemaReferenceLcz";
				if (GlobalAppSettings.UseEntitySchemaLczNaming) {
					var sysEntitySchemaReferenceManagerItem = FindInstanceByName("SysEntitySchemaReference");
					_sysEntitySchemaReferenceLczName = sysEntitySchemaReferenceManagerItem.LocalizationSchemaName;
				}
				return _sysEntitySchemaReferenceLczName;
			}
		}

		/// <summary>
		/// Resolved and cached the same way as SysEntitySchemaReferenceLczName, defaulting to
		/// "SysSchemaLcz".
		/// </summary>
		private string SysSchemaLczName {
			get {
				if (_sysSchemaLczName != null) {
					return _sysSchemaLczName;
				}
				_sysSchemaLczName = "SysSchemaLcz";
				if (GlobalAppSettings.UseEntitySchemaLczNaming) {
					var sysSchemaManagerItem = FindInstanceByName("SysSchema");
					_sysSchemaLczName = sysSchemaManagerItem.LocalizationSchemaName;
				}

				return _sysSchemaLczName;
			}
		}

		/// <summary>
		/// Name of item type.
		/// </summary>
		protected override string ItemTypeName => "Entity";

		internal IRuntimeEntitySchemaCreator RuntimeEntitySchemaCreator {
			// Resolved from the container on first read and kept; assigning through the setter
			// first lets a different creator be used.
			get => _runtimeEntitySchemaCreator ?? (_runtimeEntitySchemaCreator = CoreApiContainer.Resolve<IRuntimeEntitySchemaCreator>());
			set => _runtimeEntitySchemaCreator = value;
		}

		internal IEntitySchemaRuntimeContentReader EntitySchemaRuntimeContentReader {
			get => _entitySchemaRuntimeContentReader ?? (_entitySchemaRuntimeContentReader = CoreApiContainer.Resolve<IEntitySchemaRuntimeContentReader>());
			set => _entitySchemaRuntimeContentReader = value;
		}

		/// <summary>
		/// Created on demand by InitializeEntityBackReferencePropertiesGenerator with the
		/// connection of the first caller, unless set beforehand.
		/// </summary>
		internal IEntityBackReferencePropertiesGenerator EntityBackReferencePropertiesGenerator { get; set; }
		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override string ItemCaption => new LocalizableString("DorraVex.Core", "EntitySchemaManager.ItemCaption");

		/// <inheritdoc />
		public override string ResourceManagerName => "DorraVex.Core";

		/// <summary>
		/// Data type manager.
		/// </summary>
		public DataValueTypeManager DataValueTypeManager {
			get {
				// With the optimization flag on, the manager is fetched from the provider each
				// time and not stored, so the field stays null and every read repeats the lookup.
				if (GlobalAppSettings.FeatureOptimizeManagersSynchronization && _dataValueTypeManager == null) {
					return (DataValueTypeManager) SchemaManagerProvider?.AppConnection.AppManagerProvider.GetManager("DataValueTypeManager");
				}

				return _dataValueTypeManager;
			}
			protected internal set => _dataValueTypeManager = value;
		}

		/// <summary>
		/// System value manager.
		/// </summary>
		public SystemValueManager SystemValueManager {
			get {
				// Mirrors DataValueTypeManager: with the flag on and no assigned value, it asks
				// the provider on every read.
				if (GlobalAppSettings.FeatureOptimizeManagersSynchronization && _systemValueManager == null) {
					return (SystemValueManager) SchemaManagerProvider?.AppConnection.AppManagerProvider.GetManager("SystemValueManager");
				}

				return _systemValueManager;
			}
			internal set => _systemValueManager = value;
		}

		/// <summary>
		/// Returns metadata hash func.
		/// </summary>
		public Func<byte[], string> HashFunc {
			// Defaults to FileUtilities.GetMD5Hash on first read; ActualizeItemDescriptor uses it
			// to hash serialized metadata.
			get => _hashFunc ?? (_hashFunc = FileUtilities.GetMD5Hash);
			internal set {
				// A null hash function is rejected, so the getter's fallback only applies while
				// nothing has been assigned.
				if (value == null) {
					throw new ArgumentNullOrEmptyException(nameof(HashFunc));
				}

				_hashFunc = value;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Returns <see cref="Type"/> of instance for schema.
		/// </summary>
		/// <param name="assembly">Assembly instance.</param>
		/// <param name="entitySchema">Entity schema instance.</param>
		/// <param name="getFullyQualifiedName">Method defining a full-qualified name by schema.</param>
		private static Type GetTypeByName(Assembly assembly, EntitySchema entitySchema, Func<EntitySchema, string> getFullyQualifiedName) {
			// Walks up the parent chain until the assembly holds a matching type. With the default
			// namespace, a schema UsrOrder whose parent is Order tries
			// "DorraVex.Configuration.UsrOrder" first, then "DorraVex.Configuration.Order"; null
			// comes back when no schema in the chain has a type.
			var instanceType = (Type) null;
			for (; instanceType == null && entitySchema != null; entitySchema = entitySchema.ParentSchema) {
				var className = getFullyQualifiedName(entitySchema);
				instanceType = assembly.GetType(className);
			}
			return instanceType;
		}

		/// <summary>   Fills provided collection with information about schemas extended from the provided one. </summary>
		/// <param name="schemaUId">   Schema UId. </param>
		/// <param name="children">    Collection of child schemas. </param>
		/// <seealso cref="FillSchemaChildrenCollection"/>
		/// <seealso cref="EntitySchemaOppositeReferenceInfoCollection"/>
		private void FillSchemaChildrenCollection(Guid schemaUId, EntitySchemaOppositeReferenceInfoCollection children) {
			// Depth-first over GetItems, which also yields core items. The Contains check skips
			// UIds already collected, so each child appears once and a parent cycle cannot recurse
			// forever.
			foreach (var schema in GetItems()) {
				if (!schema.ParentUId.Equals(schemaUId) || children.Contains(schema.UId)) {
					continue;
				}
				children.Add(new EntitySchemaOppositeReferenceInfo {SchemaUId = schema.UId, SchemaName = schema.Name});
				FillSchemaChildrenCollection(schema.UId, children);
			}
		}

		/// <summary>
		/// Creates and saves reference in SysEntitySchemaReference-table.
		/// </summary>
		/// <param name="sysSchemaId">UId of SysSchema referencing other schema.</param>
		/// <param name="referenceSchemaId">UId of referenced SysSchema.</param>
		/// <param name="column">Column containing the reference.</param>
		private void SaveEntitySchemaReference(Guid sysSchemaId, Guid referenceSchemaId, EntitySchemaColumn column) {
			// One row is written per lookup column; ColumnUId, name and usage type come straight
			// from the column, and the caption is set separately below.
			var reference = new DorraVex.Core.Configuration.SysEntitySchemaReference(SystemUserConnectionInject) {
				SysSchemaId = sysSchemaId,
				ColumnUId = column.UId,
				ColumnName = column.Name,
				UsageType = (SysEntitySchemaReferenceUsageType)column.UsageType
			};
			// A referenced schema with no row of its own (a core schema) is saved as a null ReferenceSchemaId.
			reference.SetColumnValue("ReferenceSchemaId", referenceSchemaId.IsEmpty() ? null : (object)referenceSchemaId);
			reference.SetColumnValue(ColumnCaptionColumnAlias, column.Caption);
			reference.Save(true, true);
		}

		/// <summary>
		/// Creates delete object to delete all SysSchema references in SysEntitySchemaReference-table.
		/// </summary>
		private Delete CreateEntitySchemaReferencesDelete() {
			// The id parameter is created with no value and registered by InitializeParameters so
			// later callers can find it by name and assign the schema id before each execution.
			var delete = (Delete) new Delete(SystemUserConnectionInject)
				.From("SysEntitySchemaReference")
				.Where("SysSchemaId").IsEqual(new QueryParameter(SchemaIdParameterName, (Stream)null));
			delete.InitializeParameters();
			return delete;
		}

		/// <summary>
		/// Creates select object for <see cref="GetSchemaOppositeReferences"/> to get list of references to some schema.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="includeSysTable">If need to include references from Sys-tables.</param>
		private Select CreateEntitySchemaOppositeReferencesSelect(UserConnection userConnection, bool includeSysTable = false) {
			// Lists referencing columns whose owning schema lives in a package of the requested
			// workspace and whose referenced schema has the requested UId. Names starting with the
			// VwSys prefix and, unless requested, the Sys prefix are excluded. Values are bound
			// afterwards by GetSchemaOppositeReferences.
			var select = (Select) new Select(userConnection).Distinct()
				.Column("SysEntitySchemaReference", ColumnUIdColumnAlias).As(ColumnUIdColumnAlias)
				.Column("SysSchema", NameColumnAlias).As(NameColumnAlias)
				.From("SysEntitySchemaReference")
				.InnerJoin("SysSchema").On("SysSchema", "Id").IsEqual("SysEntitySchemaReference", "SysSchemaId")
				.InnerJoin("SysSchema").As("ReferenceSchema").On("ReferenceSchema", "Id")
					.IsEqual("SysEntitySchemaReference", "ReferenceSchemaId")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(new QueryParameter(WorkspaceIdParameterName, null, "Guid"))
				.And("ReferenceSchema", UIdColumnAlias).IsEqual(new QueryParameter(ReferenceSchemaUIdParameterName, null, "Guid"))
				.And("SysSchema", NameColumnAlias).Not().StartsWith(new QueryParameter(VwSysPrefixInSchemaNameParameterName, (Stream)null))
				.And("SysEntitySchemaReference", "UsageType").IsEqual(new QueryParameter(UsageTypeParameterName, (Stream)null));
			// The Sys-prefix parameter exists only when this filter is added, so
			// GetSchemaOppositeReferences must assign it under exactly the same condition.
			if (!includeSysTable) {
				select.And("SysSchema", NameColumnAlias).Not().StartsWith(new QueryParameter(SysPrefixInSchemaNameParameterName, (Stream)null));
			}
			var defaultCultureId = GeneralResourceStorage.DefCultureId;
			var currentCultureId = GetCurrentCultureId(userConnection);
			// Plain captions are used when either culture is unknown or the user already works in
			// the default culture; any other culture gets localized captions through left joins.
			if (GuidUtilities.IsEmpty(currentCultureId) || GuidUtilities.IsEmpty(defaultCultureId) || currentCultureId.Equals(defaultCultureId)) {
				select.Column("SysSchema", CaptionColumnAlias).As(CaptionColumnAlias);
				select.Column("SysEntitySchemaReference", ColumnCaptionColumnAlias).As(ColumnCaptionColumnAlias);
			} else {
				AddLocalizationJoin(select, "SysSchema", SysSchemaLczName, CaptionColumnAlias,
					currentCultureId, CaptionColumnAlias);
				AddLocalizationJoin(select, "SysEntitySchemaReference", SysEntitySchemaReferenceLczName,
					ColumnCaptionColumnAlias, currentCultureId, ColumnCaptionColumnAlias);
			}
			select.InitializeParameters();
			return select;
		}

		/// <summary>
		/// Adds the caption column as IsNull(localized, base), so a missing translation falls back
		/// to the base caption; the left outer join keeps rows that have no localization record for
		/// the culture.
		/// </summary>
		private void AddLocalizationJoin(Select select, string schemaName, string lczSchemaName, string columnName,
				Guid cultureId, string columnAlias) {
			var queryLocalizationColumn = new QueryColumnExpression(lczSchemaName, columnName);
			var queryColumn = new QueryColumnExpression(schemaName, columnName);
			select.Column(Func.IsNull(queryLocalizationColumn, queryColumn))
				.As(columnAlias);

			select.LeftOuterJoin(lczSchemaName).On(lczSchemaName, "RecordId").IsEqual(schemaName, "Id")
				.And(lczSchemaName, "SysCultureId").IsEqual(Column.Parameter(cultureId));
		}

		private void AddSchemaColumnTrackChangesItem(JsonDataDifferencePackage package, EntitySchema schema) {
			// Template for the difference path of one column's change-tracking flag; the column
			// UId fills the placeholder.
			var chamgesForUpdatePathTemplate = DifferencePackagePrefix + "D2" + ".[\"{0}\"]."
				+ "E16";
			foreach (var itemColumn in schema.Columns) {
				// Only inherited columns get an entry; columns declared on this schema are
				// skipped.
				if (!itemColumn.IsInherited) {
					continue;
				}
				package.Differences.Add(new JsonDataDifferenceItem(JsonDataDifferenceOperation.Add,
					string.Format(chamgesForUpdatePathTemplate, itemColumn.UId),
					GeneratorUtilities.GenerateValue(itemColumn.IsTrackChangesInDB)));
			}
		}

		/// <summary>
		/// Keys are the UIds to give the new columns, values are meta paths into the parent schema.
		/// Each column copies the parent column found at that path, is renamed to the cleaned path
		/// and gets the full caption joined with ".".
		/// </summary>
		private void CreateVirtualSchemaColumns(EntitySchema schema, EntitySchema parentSchema,
				Dictionary<Guid, string> parentSchemaColumnMetaPath) {
			var columnCollection = schema.Columns;
			foreach (var kvp in parentSchemaColumnMetaPath) {
				var parentColumn = parentSchema.GetSchemaColumnByMetaPath(kvp.Value);
				var parentColumnPath = parentSchema.GetSchemaColumnPathByMetaPath(kvp.Value);
				var columnName = StringUtilities.CleanUpColumnName(parentColumnPath);
				// Checked against the virtual schema's own columns, so a path whose cleaned name
				// already exists there adds no virtual column.
				if (columnCollection.FindByName(columnName) == null) {
					var column = new EntitySchemaColumn(parentColumn) {UId = kvp.Key};
					column.SetName(columnName);
					column.Caption = parentSchema.GetSchemaColumnFullCaptionByPath(parentColumnPath, ".");
					columnCollection.Add(column);
				}
			}
		}

		/// <summary>
		/// Name choice: index 0 asks GenerateItemUniqueName for a free name based on the parent's;
		/// any other index is appended, so parent Contact with index 3 gives Contact3. An empty UId
		/// gets a fresh Guid.
		/// </summary>
		private EntitySchema CreateVirtualSchema(Guid schemaUId, Guid parentSchemaUId, int schemaNameUniqueIndex,
			Dictionary<Guid, string> parentSchemaColumnMetaPath) {
			var parentSchema = GetInstanceByUId(parentSchemaUId);
			string schemaName;
			if (schemaNameUniqueIndex == 0) {
				schemaName = GenerateItemUniqueName(parentSchema.Name);
			} else {
				schemaName = parentSchema.Name + schemaNameUniqueIndex.ToString();
			}

			if (GuidUtilities.IsEmpty(schemaUId)) {
				schemaUId = Guid.NewGuid();
			}
			// The virtual schema is created as a descendant of the parent schema, using the chosen
			// UId twice, and flagged below as virtual and dynamically created.
			var result = InternalCreateSchema(default(Guid), schemaUId, schemaUId, schemaName, parentSchema, false);
			result.IsVirtual = true;
			result.IsDynamicallyCreated = true;
			result.AutoInitializeColumns = false; // Columns will be empty, there is no need for initializing system and hierarchy columns.
			string virtualSchemaCaption;
			if (string.IsNullOrEmpty(parentSchema.Caption)) {
				virtualSchemaCaption = schemaName;
			} else {
				// The caption keeps the parent's caption and appends whatever the name adds after
				// the parent name: parent Contact captioned "Contacts" with name Contact3 gives
				// "Contacts3". Substring requires schemaName to be at least as long as the parent
				// name.
				virtualSchemaCaption = parentSchema.Caption + schemaName.Substring(parentSchema.Name.Length, schemaName.Length - parentSchema.Name.Length);
			}
			result.Caption = virtualSchemaCaption;
			CreateVirtualSchemaColumns(result, parentSchema, parentSchemaColumnMetaPath);
			return result;
		}

		/// <summary>
		/// Builds the virtual schema, registers it through AddSchema, copies its caption onto the
		/// item and links the schema back to its manager item.
		/// </summary>
		private ISchemaManagerItem<EntitySchema> CreateVirtualSchemaManagerItem(Guid schemaUId, Guid parentSchemaUId, int schemaNameUniqueIndex,
			Dictionary<Guid, string> parentSchemaColumnMetaPath) {
			var virtualSchema = CreateVirtualSchema(schemaUId, parentSchemaUId, schemaNameUniqueIndex, parentSchemaColumnMetaPath);
			ISchemaManagerItem<EntitySchema> managerItem = AddSchema(virtualSchema);
			managerItem.Caption = virtualSchema.Caption;
			virtualSchema.ManagerItem = managerItem;
			return managerItem;
		}

		/// <summary>
		/// Keeps the workspace lists free of duplicates when items are processed more than once.
		/// </summary>
		private void AddIfNotExists<T>(List<T> list, T element) {
			if (!list.Contains(element)) {
				list.Add(element);
			}
		}

		/// <summary>
		/// Adds the item's UId and name to the workspace lists only when the extra property exists
		/// and is true; a false or missing flag leaves the lists unchanged.
		/// </summary>
		private void SetItemAdministratedByOperationsProperties(ISchemaManagerItem<EntitySchema> item) {
			var extraProperty = item.ExtraProperties.FindByName("AdministratedByOperations");
			if (extraProperty != null && extraProperty.Value != null && (bool)extraProperty.Value) {
				AddIfNotExists(Workspace.AdministratedByOperationsSchemaUIds, item.UId);
				AddIfNotExists(Workspace.AdministratedByOperationsSchemaNames, item.Name);
			}
		}

		private void SetItemAdministratedByColumnsProperties(ISchemaManagerItem<EntitySchema> item) {
			var extraProperty = item.ExtraProperties.FindByName("AdministratedByColumns");
			if (extraProperty != null && extraProperty.Value != null && (bool)extraProperty.Value) {
				AddIfNotExists(Workspace.AdministratedByColumnsSchemaUIds, item.UId);
				AddIfNotExists(Workspace.AdministratedByColumnsSchemaNames, item.Name);
			}
		}

		private void SetItemAdministratedByRecordsProperties(ISchemaManagerItem<EntitySchema> item) {
			var extraProperty = item.ExtraProperties.FindByName("AdministratedByRecords");
			if (extraProperty?.Value != null && (bool)extraProperty.Value) {
				AddIfNotExists(Workspace.AdministratedByRecordsSchemaUIds, item.UId);
				AddIfNotExists(Workspace.AdministratedByRecordsSchemaNames, item.Name);
			}
		}

		/// <summary>
		/// Only active under UseMasterRecordRights. A non-empty MasterRecordSchemaName marks the
		/// item as administered by master records and also records the named master schema as one
		/// in use.
		/// </summary>
		private void SetMasterRecordSchemaNameProperties(ISchemaManagerItem<EntitySchema> item) {
			if (!GlobalAppSettings.UseMasterRecordRights) {
				return;
			}
			var extraProperty = item.ExtraProperties.FindByName("MasterRecordSchemaName");
			var value = extraProperty?.Value == null ? string.Empty : extraProperty.Value.ToString();
			if (CollectionUtilities.IsEmpty(value)) {
				return;
			}
			AddIfNotExists(Workspace.AdministratedByMasterRecordsSchemaUIds, item.UId);
			AddIfNotExists(Workspace.AdministratedByMasterRecordsSchemaNames, item.Name);
			AddIfNotExists(Workspace.UsedAsMasterRecordsSchemaNames, value);
		}

		/// <summary>
		/// Unlike the workspace-list variants, these write the flag whether it is true or false, so
		/// a cleared extra property also clears the cache entry keyed by UId.
		/// </summary>
		private void SetItemUIdAdministratedByRecordsInCache(ISchemaManagerItem<EntitySchema> item, UserConnection userConnection) {
			var extraProperty = item.ExtraProperties.FindByName("AdministratedByRecords");
			var setValue = extraProperty?.Value != null && (bool)extraProperty.Value;
			userConnection.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(item.UId, setValue, false);
		}

		private void SetItemUIdAdministratedByOperationsInCache(ISchemaManagerItem<EntitySchema> item, UserConnection userConnection) {
			var extraProperty = item.ExtraProperties.FindByName("AdministratedByOperations");
			var setValue = extraProperty?.Value != null && (bool) extraProperty.Value;
			userConnection.DBSecurityEngine.SetEntitySchemaAdministratedByOperations(item.UId, setValue, false);
		}

		private void SetItemUIdAdministratedByColumnsInCache(ISchemaManagerItem<EntitySchema> item, UserConnection userConnection) {
			var extraProperty = item.ExtraProperties.FindByName("AdministratedByColumns");
			var setValue = extraProperty?.Value != null && (bool) extraProperty.Value;
			userConnection.DBSecurityEngine.SetEntitySchemaAdministratedByColumns(item.UId, setValue, false);
		}

		/// <summary>
		/// Writes only true and returns early on an empty value, so this method does not reset the
		/// master-record flag of an item that lost its property.
		/// </summary>
		private void SetItemUIdAdministratedByMasterRecordsInCache(ISchemaManagerItem<EntitySchema> item,
				UserConnection userConnection) {
			if (!GlobalAppSettings.UseMasterRecordRights) {
				return;
			}
			var extraProperty = item.ExtraProperties.FindByName("MasterRecordSchemaName");
			var value = extraProperty?.Value == null ? string.Empty : extraProperty.Value.ToString();
			if (CollectionUtilities.IsEmpty(value)) {
				return;
			}
			userConnection.DBSecurityEngine.SetEntitySchemaAdministratedByMasterRecords(item.UId, true);
			AddIfNotExists(Workspace.UsedAsMasterRecordsSchemaNames, value);
		}

		/// <summary>
		/// Name-keyed counterparts of the UId-keyed cache setters, with the same true-or-false
		/// write.
		/// </summary>
		private void SetItemNameAdministratedByRecordsInCache(ISchemaManagerItem<EntitySchema> item, UserConnection userConnection) {
			var extraProperty = item.ExtraProperties.FindByName("AdministratedByRecords");
			var setValue = extraProperty?.Value != null && (bool)extraProperty.Value;
			userConnection.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(item.Name, setValue, false);
		}

		private void SetItemNameAdministratedByOperationsInCache(ISchemaManagerItem<EntitySchema> item, UserConnection userConnection) {
			var extraProperty = item.ExtraProperties.FindByName("AdministratedByOperations");
			var setValue = extraProperty?.Value != null && (bool)extraProperty.Value;
			userConnection.DBSecurityEngine.SetEntitySchemaAdministratedByOperations(item.Name, setValue, false);
		}

		private void SetItemNameAdministratedByColumnsInCache(ISchemaManagerItem<EntitySchema> item, UserConnection userConnection) {
			var extraProperty = item.ExtraProperties.FindByName("AdministratedByColumns");
			var setValue = extraProperty?.Value != null && (bool)extraProperty.Value;
			userConnection.DBSecurityEngine.SetEntitySchemaAdministratedByColumns(item.Name, setValue, false);
		}

		/// <summary>
		/// Name-keyed master-record flag; like the UId variant it writes only true.
		/// </summary>
		private void SetItemNameAdministratedByMasterRecordsInCache(ISchemaManagerItem<EntitySchema> item,
				UserConnection userConnection) {
			if (!GlobalAppSettings.UseMasterRecordRights) {
				return;
			}
			var extraProperty = item.ExtraProperties.FindByName("MasterRecordSchemaName");
			var value = extraProperty?.Value == null ? string.Empty : extraProperty.Value.ToString();
			if (CollectionUtilities.IsEmpty(value)) {
				return;
			}
			userConnection.DBSecurityEngine.SetEntitySchemaAdministratedByMasterRecords(item.Name, true);
		}

		/// <summary>
		/// Creates runtime entity schema using serialized metadata from <see cref="ISchemaManagerItem.MetaDataStream"/>.
		/// <paramref name="assembly"/> using specified <see cref="IRuntimeEntitySchemaCreator"/>.
		/// </summary>
		/// <param name="schemaManagerItem">   Schema manager item who's serialized metadata will be used by
		/// <see cref="RuntimeEntitySchemaCreator"/> to create runtime schema. </param>
		/// <param name="assembly">            <param name="assembly"/> that defines <see cref="EntitySchema"/> to create. </param>
		/// <returns>   Created runtime entity schema. </returns>
		private EntitySchema CreateRuntimeEntitySchema(ISchemaManagerItem schemaManagerItem, Assembly assembly) {
			// No assembly or blank metadata content gives null. InitializeSchema turns that into
			// an exception, while InitializeSafeSchema passes the null on.
			if (assembly == null) {
				return null;
			}

			string content = EntitySchemaRuntimeContentReader.Read(schemaManagerItem.UId);
			if (string.IsNullOrWhiteSpace(content)) {
				return null;
			}

			// The content is re-encoded as UTF-8 bytes because the creator reads from a stream.
			using (MemoryStream serializedMetadata = new MemoryStream(Encoding.UTF8.GetBytes(content))) {
				var schema = RuntimeEntitySchemaCreator.Create(serializedMetadata, this);
				if (schema != null) {
					// Type handles are set before extra and user properties; user properties are
					// applied only when CanUseUserProperties allows them.
					InitializeRuntimeEntitySchemaProperties(schema, assembly);
					InitializeSchemaExtraProperties(schema, schemaManagerItem);

					if (CanUseUserProperties) {
						InitializeSchemaUserProperties(schema, schemaManagerItem);
					}
				}

				return schema;
			}
		}

		/// <summary>
		/// Initializes <see cref="EntitySchema"/>s operation class properties using class types from
		/// <paramref name="assembly"/>.
		/// </summary>
		/// <param name="entitySchema">   Schema to fill. </param>
		/// <param name="assembly">       Assembly containing class types. </param>
		private void InitializeRuntimeEntitySchemaProperties(EntitySchema entitySchema, Assembly assembly) {
			// Each handle falls back to a general base type when no schema in the parent chain has
			// a generated class: Entity, EmptyEmbeddedProcess and EmbeddedProcessSchema.
			var entityType = GetTypeByName(assembly, entitySchema, schema => $"{Namespace}.{schema.Name}") ?? typeof (Entity);
			var eventsProcessType = GetTypeByName(assembly, entitySchema, schema => $"{Namespace}.{schema.Name}EventsProcess") ??
			                     typeof (EmptyEmbeddedProcess);
			var eventsProcessSchemaType = GetTypeByName(assembly, entitySchema, schema => $"{Namespace}.{schema.Name}EventsProcessSchema") ??
										 typeof(EmbeddedProcessSchema);

			entitySchema.EntityTypeHandle = entityType.TypeHandle;
			entitySchema.EventsProcessTypeHandle = eventsProcessType.TypeHandle;
			entitySchema.EventsProcessSchemaTypeHandle = eventsProcessSchemaType.TypeHandle;

			// Entity has been created from metadata content, so it's runtime.
			entitySchema.IsRuntimeSchema = true;
		}

		/// <summary>
		/// Resolves the schema's row id in the current workspace and deletes its existing
		/// back-reference sources before generating new ones, so stale sources are replaced and not
		/// duplicated. It then creates the generator if needed and saves the result.
		/// </summary>
		private void GenerateAdditionalSources(Guid schemaUId, EntitySchema schema, UserConnection userConnection) {
			var schemaId = GetSchemaIdBySchemaUId(schemaUId, userConnection.Workspace.Id);
			var codeGeneratorResource = EntityBackRefPropertiesGenerationHelper.GetCodeGeneratorResource(schema, schemaId);
			DeleteSchemaAdditionalSources(schemaId, userConnection);
			InitializeEntityBackReferencePropertiesGenerator(userConnection);
			var entityCollection = EntityBackReferencePropertiesGenerator.GenerateSources(codeGeneratorResource);
			SaveSchemaSources(entityCollection);
		}

		private void InitializeEntityBackReferencePropertiesGenerator(UserConnection userConnection) {
			if (EntityBackReferencePropertiesGenerator == null) {
				EntityBackReferencePropertiesGenerator = new EntityBackReferencePropertiesGenerator(userConnection);
			}
		}

		/// <summary>
		/// Distinct UIds of schemas referenced by the given schema's lookup columns; CreatedBy and
		/// ModifiedBy are left out, matching the exclusion in the internal
		/// GenerateAdditionalSources.
		/// </summary>
		private Select GetSchemaReferenceUIdSelect(Guid schemaId, UserConnection userConnection) {
			return new Select(userConnection).Distinct()
				.Column("SysSchema", UIdColumnAlias)
				.From("SysEntitySchemaReference")
				.InnerJoin("SysSchema").On("SysSchema", "Id").IsEqual("SysEntitySchemaReference", "ReferenceSchemaId")
				.Where("SysEntitySchemaReference", "SysSchemaId").IsEqual(Column.Parameter(schemaId))
				.And("SysEntitySchemaReference", "ColumnName").Not().In(Column.Parameters("CreatedBy",
					"ModifiedBy")) as Select;
		}

		private void RefreshMVwSysSchemaExtending(UserConnection userConnection) {
			if (!GlobalAppSettings.RefreshMVwSysSchemaExtendingOnSave) {
				return;
			}

			// The view is refreshed only on MSSQL and PostgreSQL, and only when the setting
			// enables it; other engines are skipped.
			if (userConnection.DBEngine.DBEngineType == DBEngineType.MSSQL ||
				userConnection.DBEngine.DBEngineType == DBEngineType.PostgreSql) {
				using (var dbExecutor = userConnection.EnsureDBConnection()) {
					dbExecutor.RefreshMaterializedView("MVwSysSchemaExtending");
				}
			}
		}

		/// <summary>
		/// Runs the four name-keyed cache setters for one item; the UId-keyed group below mirrors
		/// it.
		/// </summary>
		private void SetItemNameAdministratedInRightCaches(ISchemaManagerItem<EntitySchema> item, UserConnection userConnection) {
			SetItemNameAdministratedByOperationsInCache(item, userConnection);
			SetItemNameAdministratedByColumnsInCache(item, userConnection);
			SetItemNameAdministratedByRecordsInCache(item, userConnection);
			SetItemNameAdministratedByMasterRecordsInCache(item, userConnection);
		}

		private void SetItemUIdAdministratedInRightCaches(ISchemaManagerItem<EntitySchema> item, UserConnection userConnection) {
			SetItemUIdAdministratedByOperationsInCache(item, userConnection);
			SetItemUIdAdministratedByColumnsInCache(item, userConnection);
			SetItemUIdAdministratedByRecordsInCache(item, userConnection);
			SetItemUIdAdministratedByMasterRecordsInCache(item, userConnection);
		}
		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override bool InitializeItems() {
			// With FeatureOptimizeManagersSynchronization on, rights are initialized here after
			// the items load; with it off, Initialize does it instead, so exactly one of the two
			// places runs them.
			var result = base.InitializeItems();
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				InitializeEntitySchemaRights();
				InitializeEntitySchemaColumnRights();
			}

			return result;
		}

		/// <inheritdoc/>
		protected override bool InitializeItems(Guid itemUId) {
			var result = base.InitializeItems(itemUId);
			// Captions are refreshed for the reinitialized item after the base reload.
			InitializeItemsCaption(itemUId);
			return result;
		}

		/// <summary>
		/// Generates default schema.
		/// </summary>
		protected override EntitySchema InitializeDefSchema() {
			return new EntitySchema(this);
		}

		/// <inheritdoc />
		protected override bool InternalSaveSchema(ISchemaManagerItem<EntitySchema> designItem, Guid packageUId, bool removeDesignItem,
			UserConnection userConnection, bool generateBundles, bool validateNamePrefixes = true, bool lockSchemaInSourceControlStorage = false) {
			// The base save runs first; the view refresh and the cache update depend on the rows
			// it writes.
			var saveResult = base.InternalSaveSchema(designItem, packageUId, removeDesignItem, userConnection, generateBundles,
				validateNamePrefixes, lockSchemaInSourceControlStorage);
			RefreshMVwSysSchemaExtending(userConnection);
			// Under the fix flag, both the UId-keyed and the name-keyed rights caches are brought
			// up to date for the saved item.
			if (GlobalAppSettings.UseRightCachesManagementFix) {
				ActualizeRightsCachesOnItemSave(designItem, userConnection);
			}
			return saveResult;
		}

		protected override SchemaManagerItemInfo SaveSchemaItem(ISchemaManagerItem<EntitySchema> item, Guid packageId,
				bool validateNamePrefixes, UserConnection userConnection = null, bool lockSchemaInSourceControlStorage = false) {
			// Names are validated before the base save writes anything.
			item.Instance.ValidateNames(validateNamePrefixes);
			var schemaManagerItemInfo = base.SaveSchemaItem(item, packageId, validateNamePrefixes, userConnection, lockSchemaInSourceControlStorage);
			var schemaId = schemaManagerItemInfo.SchemaId;
			// Rewrites the schema's SysEntitySchemaReference rows using the SysSchema id returned
			// by the base save.
			SaveEntitySchemaReferences(schemaId, item.Instance);
			return schemaManagerItemInfo;
		}

		protected override void SaveSchemaContent(ISchemaManagerItem<EntitySchema> item) {
			// User code of the events process is saved only with the new embedded process
			// designer; the cast requires the events process schema to be an
			// EmbeddedProcessSchema.
			if (!GlobalAppSettings.FeatureUseNewEmbeddedProcessDesigner) {
				return;
			}
			((EmbeddedProcessSchema) item.Instance.EventsProcessSchema).SaveUserDefinedCode(savingAction =>
			{
				// Saving is routed through a content saver bound to the item's package.
				WithSchemaContentSaver(item.PackageUId, savingAction);
			});
		}

		/// <inheritdoc />
		protected override EntitySchema CreateRuntimeSchemaFromMetaData(Guid schemaUId, UserConnection userConnection) {
			// Delegates with initResources set to true.
			return CreateRuntimeSchemaFromMetaData(schemaUId, userConnection, true);
		}

		/// <inheritdoc />
		protected override EntitySchema CreateRuntimeSchemaFromMetaData(Guid schemaUId, UserConnection userConnection, bool initResources) {
			var schema = base.CreateRuntimeSchemaFromMetaData(schemaUId, userConnection, initResources);
			// Runtime-generated columns are added to the schema built by the base class.
			InitializeRuntimeSchemaProperties(schema);
			return schema;
		}

		/// <inheritdoc />
		protected override ISchemaManagerItem<EntitySchema> InternalCreateSchema(string name, EntitySchema baseSchema,
			UserConnection userConnection, Guid uid, bool fromMetaData = false) {
			var managerItem = base.InternalCreateSchema(name, baseSchema, userConnection, uid, fromMetaData);
			var schema = managerItem.Instance;
			// Applies only when the new schema has a different name from its base, that is, when
			// it is a new schema derived from the base and not a replacement of it.
			if (schema != null && schema.HierarchyColumn != null && schema.Name != baseSchema.Name) {
				// Reference schema of hierarchy column should be extended schema and cannot be ParentSchema
				// (the ability to use virtual schema - ParentSchema setter fix). 
				schema.HierarchyColumn.ReferenceSchema = schema;
			}

			// Schemas made through this path are always ordinary ones; only CreateVirtualSchema
			// marks a schema virtual after creating it.
			schema.IsVirtual = false;
			return managerItem;
		}

		/// <summary>
		/// Modifies metadata property value that defines meta-path in difference package item.
		/// </summary>
		/// <param name="package">Difference package.</param>
		/// <param name="schema">Actual entity schema.</param>
		protected override void ModifyMetaDataProperty(JsonDataDifferencePackage package, EntitySchema schema) {
			base.ModifyMetaDataProperty(package, schema);
			// Adds the change-tracking entries of inherited columns after the base modifications.
			AddSchemaColumnTrackChangesItem(package, schema);
		}

		/// <inheritdoc />
		protected override ISchemaManagerItem<EntitySchema> CreateItem() {
			// ActualizeItemDescriptor casts the descriptor to EntitySchemaManagerItemDescriptor,
			// so items must be created with that type.
			return new EntitySchemaManagerItem(this) {
				Descriptor = new EntitySchemaManagerItemDescriptor()
			};
		}

		/// <inheritdoc />
		protected override void GenerateReferenceSchemaSources(IEnumerable<Guid> referenceSchemaUIds, UserConnection userConnection) {
			// With OData v4 back-reference properties disabled, nothing is generated.
			if (!GlobalAppSettings.FeatureUseODataV4BackRefProperties) {
				return;
			}
			foreach (var referenceSchemaUId in referenceSchemaUIds) {
				// The referenced schema is rebuilt from metadata, then its back-reference sources
				// are regenerated.
				var referenceSchema = GetRuntimeInstanceFromMetadata(referenceSchemaUId);
				GenerateAdditionalSources(referenceSchemaUId, referenceSchema, userConnection);
			}
		}

		/// <inheritdoc />
		protected override EntityCollection GetSchemaSources(EntitySchema schema, Guid schemaId, UserConnection userConnection) {
			// Standalone packages get a SourceCodeSchema-based collection unless the entity schema
			// generator is in use; a missing descriptor falls back to the base sources.
			if (GlobalAppSettings.UseEntitySchemaGenerator) {
				return base.GetSchemaSources(schema, schemaId, userConnection);
			}
			var packageDescriptor = CreatePackageProvider(userConnection).FindPackageDescriptorByUId(schema.PackageUId);
			if (packageDescriptor == null || !packageDescriptor.IsStandalone) {
				return base.GetSchemaSources(schema, schemaId, userConnection);
			}
			return SchemaCodeGenerator<SourceCodeSchema>.CreateSourcesEntityCollection(userConnection);
		}

		/// <inheritdoc />
		protected override IEnumerable<Guid> GetItemReferenceSchemaUIds(Guid schemaId, UserConnection userConnection) {
			if (!GlobalAppSettings.FeatureUseODataV4BackRefProperties) {
				return base.GetItemReferenceSchemaUIds(schemaId, userConnection);
			}
			var referenceSchemas = new List<Guid>();
			// The select is distinct, so each referenced UId is listed once.
			GetSchemaReferenceUIdSelect(schemaId, userConnection).ExecuteReader(dataReader =>
			{
				var schemaUId = dataReader.GetColumnValue<Guid>(UIdColumnAlias);
				referenceSchemas.Add(schemaUId);
			});
			return referenceSchemas;
		}

		protected virtual void InitializeEntitySchemaRights() {
			if (GlobalAppSettings.UseRightCachesManagementFix) {
				// AllItems feeds the UId-keyed caches while Items feeds the name-keyed ones; the
				// two collections are walked separately.
				foreach (var item in AllItems) {
					SetItemUIdAdministratedInRightCaches(item, SystemUserConnectionInject);
				}

				foreach (var item in Items) {
					SetItemNameAdministratedInRightCaches(item, SystemUserConnectionInject);
				}
			} else {
				// Without the fix flag, the flags go into the workspace lists instead of the
				// security engine caches.
				foreach (var item in AllItems) {
					SetItemAdministratedByOperationsProperties(item);
					SetItemAdministratedByColumnsProperties(item);
					SetItemAdministratedByRecordsProperties(item);
					SetMasterRecordSchemaNameProperties(item);
				}
			}
		    // Logs the name lists only; the UId lists and the master-record lists are not logged.
		    if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
				_log.Warn("EntitySchemaManager.InitializeEntitySchemaRights()");
		        _log.WarnFormat("AdministratedByOperationsSchemaNames: {0}", string.Join(",", Workspace.AdministratedByOperationsSchemaNames));
		        _log.WarnFormat("AdministratedByColumnsSchemaNames: {0}", string.Join(",", Workspace.AdministratedByColumnsSchemaNames));
		        _log.WarnFormat("AdministratedByRecordsSchemaNames: {0}", string.Join(",", Workspace.AdministratedByRecordsSchemaNames));
		    }
		}

		/// <summary>
		/// Adds two fixed column names to the workspace list if missing, so repeated calls do not
		/// grow it.
		/// </summary>
		protected virtual void InitializeEntitySchemaColumnRights() {
		    List<string> items = Workspace.AdministratedColumnNames;
			if (!items.Contains("SecurityContact.Name")) {
				items.Add("SecurityContact.Name");
			}
			if (!items.Contains("ESQContactA.Name")) {
				items.Add("ESQContactA.Name");
			}
		}

		protected virtual void InitializeEvents() {
			if (!GlobalAppSettings.FeatureReinitializeManagersOnWorkspaceAssemblyChanged) {
				return;
			}

			// Items are cleared whenever the workspace assembly changes; this subscription is
			// added on each call.
			Workspace.WorkspaceAssemblyChanged += ClearItems;
		}
		#endregion

		#region Methods: Internal

		/// <inheritdoc/>
		internal override EntitySchema FindInstanceFromMetaData(Guid schemaUId) {
			var schema = base.FindInstanceFromMetaData(schemaUId);
			// InitializeRuntimeSchemaProperties tolerates a null schema, so a schema not found
			// passes through as null.
			InitializeRuntimeSchemaProperties(schema);
			return schema;
		}

		/// <inheritdoc />
		internal override EntitySchema FindInstanceFromMetaData(Guid schemaUId, Guid packageId, Guid? workspaceId = null,
			Guid? excludeSchemaUId = null) {
			var schema = base.FindInstanceFromMetaData(schemaUId, packageId, workspaceId, excludeSchemaUId);
			InitializeRuntimeSchemaProperties(schema);
			return schema;
		}

		internal override void GenerateAdditionalSources(EntitySchema schema, UserConnection userConnection) {
			if (!GlobalAppSettings.FeatureUseODataV4BackRefProperties) {
				return;
			}
			
			// A schema that extends its parent generates sources under the parent's UId.
			var rootSchemaUId = schema.ExtendParent ? schema.ParentSchema.UId : schema.UId;
			GenerateAdditionalSources(rootSchemaUId, schema, userConnection);
			
			var excludedColumns = new[] { "CreatedBy", "ModifiedBy" };
			var lookupColumns = schema.Columns
				.Where(c => c.IsLookupType && !excludedColumns.Contains(c.Name));
			// Distinct reference UIds of all lookup columns except CreatedBy and ModifiedBy;
			// GenerateReferenceSchemaSources then regenerates the sources of each one.
			var referenceSchemaUIds = lookupColumns.Select(c => c.ReferenceSchemaUId).Distinct();
			GenerateReferenceSchemaSources(referenceSchemaUIds, userConnection);
		}

		/// <summary>
		/// Initializes runtime properties of <paramref name="schema"/>.
		/// </summary>
		/// <param name="schema">Schema to initialize properties.</param>
		internal virtual void InitializeRuntimeSchemaProperties(EntitySchema schema) {
			schema?.InitializeRuntimeGeneratedColumns();
		}

		/// <summary>
		/// Return user language LCZ id or default LCZ id if user's is unset.
		/// </summary>
		/// <param name="userConnection"></param>
		internal virtual Guid GetCurrentCultureId(UserConnection userConnection) {
			var currentUser = userConnection.CurrentUser;
			// The user's culture is used only when that column was loaded; a loaded but empty
			// value is returned as it is and handled by callers such as the caption select.
			if (currentUser.IsColumnValueLoaded("SysCultureId")) {
				return currentUser.SysCultureId;
			}
			return GeneralResourceStorage.DefCultureId;
		}

		internal virtual EntitySchemaOppositeReferenceInfoCollection GetSchemaChildrenInternal(Guid schemaUId) {
			var children = new EntitySchemaOppositeReferenceInfoCollection();
			FillSchemaChildrenCollection(schemaUId, children);
			// Children are collected depth-first, then sorted with the collection comparer and
			// written back into the same collection.
			var childInfos = new List<EntitySchemaOppositeReferenceInfo>(children);
			childInfos.Sort(new EntitySchemaOppositeReferenceInfoCollectionComparer());
			children.Clear();
			children.AddRange(childInfos);
			return children;
		}

		internal virtual IManagerItemInstance InitializeSafeSchema(ISchemaManagerItem schemaManagerItem, Assembly assembly, bool forceInitializeFromAssembly) {
			// "&&" binds tighter than "||": the assembly path is taken when forced with class
			// generation on, or whenever runtime metadata is off. Otherwise the runtime schema is
			// built, which may be null.
			if (forceInitializeFromAssembly && GlobalAppSettings.FeatureGenerateEntitySchemaClasses || !GlobalAppSettings.FeatureUseRuntimeEntitySchemaMetadata) {
				return base.InitializeSafeSchema(schemaManagerItem, assembly);
			}

			return CreateRuntimeEntitySchema(schemaManagerItem, assembly);
		}

		internal void DeleteSchemaAdditionalSources(Guid schemaId, UserConnection userConnection) {
			if (!GlobalAppSettings.FeatureUseODataV4BackRefProperties) {
				return;
			}
			// LIKE pattern that matches every source whose name contains BackReferences, so all
			// back-reference sources of the schema are removed.
			var sourcesNameTemplate = "%BackReferences%";
			new Delete(userConnection).From("SysSchemaSource")
				.Where("SysSchemaId").IsEqual(Column.Parameter(schemaId))
				.And(NameColumnAlias).IsLike(Column.Parameter(sourcesNameTemplate))
				.Execute();
		}

		internal virtual void ActualizeRightsCachesOnItemSave(ISchemaManagerItem<EntitySchema> designItem, UserConnection userConnection) {
			// The UId caches come from the design item, while the name caches come from the
			// registered item found by name, which may come from the core manager.
			SetItemUIdAdministratedInRightCaches(designItem, userConnection);
			var item = GetItemByName(designItem.Name);
			SetItemNameAdministratedInRightCaches(item, userConnection);
		}

		/// <inheritdoc />
		internal override ISchemaManagerItem<EntitySchema> FindItemByRealUId(Guid itemUId) {
			// Looks in this manager first and then in the core manager.
			return base.FindItemByRealUId(itemUId) ?? CoreSchemaManager?.FindItemByRealUId(itemUId);
		}

		/// <inheritdoc />
		internal override ISchemaManagerItem<EntitySchema> GetItemByRealUId(Guid itemUId) {
			// The base getter is reached only when neither manager finds the item.
			return FindItemByRealUId(itemUId) ?? base.GetItemByRealUId(itemUId);
		}

		/// <inheritdoc />
		internal override ISchemaManagerItem<EntitySchema> GetItemFromMetaData(Guid schemaUId, UserConnection userConnection,
				bool usePackageHierarchy, Guid sysPackageId, Guid? workspaceId, Guid? excludeSchemaUId, bool ignoreUserProperties,
				bool reinitializeLocalizableValues = true) {
			// A schema designed from a core parent is the parent's clone and keeps the core manager, which finds the core
			// schemas among its own.
			return base.GetItemFromMetaData(schemaUId, userConnection, usePackageHierarchy, sysPackageId, workspaceId,
				excludeSchemaUId, ignoreUserProperties, reinitializeLocalizableValues)
				?? (CoreSchemaManager ?? this).FindItemByUId(schemaUId);
		}
		#endregion
		
		#region Methods: Protected Internal
		
		/// <inheritdoc />
		protected internal override void ActualizeSchemaDifferencePackage(JsonDataDifferencePackage differencePackage) {
			base.ActualizeSchemaDifferencePackage(differencePackage);
			// Remove differences at this path are dropped, so those entries survive actualization.
			differencePackage.RemoveMatchedDifferences(diff => diff.Operation == JsonDataDifferenceOperation.Remove && diff.Path == EmbeddedProcessConvertedMethodsSchemaUIdListMetaDataJsonPath);
		}
		
		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override IEnumerable<ISchemaManagerItem<EntitySchema>> GetItems() {
			IEnumerable<ISchemaManagerItem<EntitySchema>> items = base.GetItems();
			// Own items come first; a core item is added only when this manager has no item with
			// the same UId, so an own item shadows its core counterpart.
			return CoreSchemaManager == null ? items
				: items.Concat(CoreSchemaManager.GetItems().Where(item => base.FindItemByUId(item.UId) == null));
		}

		/// <inheritdoc />
		public override ISchemaManagerItem<EntitySchema> FindItemByUId(Guid uid) {
			// The Find and Get pairs below follow one rule: this manager first, then the core
			// manager; Get methods reach the base getter only when both finds fail.
			return base.FindItemByUId(uid) ?? CoreSchemaManager?.FindItemByUId(uid);
		}

		/// <inheritdoc />
		public override ISchemaManagerItem<EntitySchema> GetItemByUId(Guid uid) {
			return FindItemByUId(uid) ?? base.GetItemByUId(uid);
		}

		/// <inheritdoc />
		public override ISchemaManagerItem<EntitySchema> FindItemByName(string name) {
			return base.FindItemByName(name) ?? CoreSchemaManager?.FindItemByName(name);
		}

		/// <inheritdoc />
		public override ISchemaManagerItem<EntitySchema> GetItemByName(string name) {
			return FindItemByName(name) ?? base.GetItemByName(name);
		}

		/// <inheritdoc />
		public override EntitySchema FindInstanceByUId(Guid uid) {
			return base.FindInstanceByUId(uid) ?? CoreSchemaManager?.FindInstanceByUId(uid);
		}

		/// <inheritdoc />
		public override EntitySchema GetInstanceByUId(Guid uid) {
			// The core manager builds the instance only when it alone holds the item; otherwise
			// the base getter runs, including when neither has it.
			return base.FindItemByUId(uid) == null && CoreSchemaManager?.FindItemByUId(uid) != null
				? CoreSchemaManager.GetInstanceByUId(uid)
				: base.GetInstanceByUId(uid);
		}

		/// <inheritdoc />
		public override EntitySchema FindInstanceByName(string name) {
			return base.FindInstanceByName(name) ?? CoreSchemaManager?.FindInstanceByName(name);
		}

		/// <inheritdoc />
		public override EntitySchema GetInstanceByName(string name) {
			// Same choice as GetInstanceByUId, keyed by name.
			return base.FindItemByName(name) == null && CoreSchemaManager?.FindItemByName(name) != null
				? CoreSchemaManager.GetInstanceByName(name)
				: base.GetInstanceByName(name);
		}

		/// <inheritdoc />
		public override SchemaCodeGenerator<EntitySchema> GetGenerator(UserConnection userConnection) {
			return new EntitySchemaGenerator(userConnection, Namespace);
		}

		/// <inheritdoc />
		public override ProcessSchemaGenerator GetProcessSchemaGenerator(UserConnection userConnection) {
			return new EntitySchemaProcessGenerator(userConnection, ProcessSchemaManager.Namespace);
		}

		/// <inheritdoc />
		public override IMetaDataSerializer GetMetaDataSerializer(UserConnection userConnection) {
			return new ProcessJsonMetaDataSerializer(userConnection, new JsonDataWriterSettings());
		}

		/// <inheritdoc/>
		public override void Initialize(SchemaManagerProvider provider, SchemaManagerProviderConfigurationElement configuration) {
			base.Initialize(provider, configuration);
			// With the optimization flag off, dependent managers are taken from the provider here
			// and rights are initialized immediately; with it on, the properties and
			// InitializeItems handle this.
			if(!GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				var appManagerProvider = provider.AppConnection.AppManagerProvider;
				DataValueTypeManager = appManagerProvider.GetManager("DataValueTypeManager") as DataValueTypeManager;
				SystemValueManager = appManagerProvider.GetManager("SystemValueManager") as SystemValueManager;
				InitializeEntitySchemaRights();
				InitializeEntitySchemaColumnRights();
			}
			InitializeEvents();
		}

		/// <inheritdoc />
		public override void ActualizeItemDescriptor(ISchemaManagerItem item) {
			base.ActualizeItemDescriptor(item);
			var descriptor = (EntitySchemaManagerItemDescriptor) item.Descriptor;
			using (var stream = new MemoryStream()) {
				// The serializer gets no user connection here.
				GetMetaDataSerializer(null).Serialize((EntitySchema) item.Instance, stream);
				// The current culture name is appended before hashing, so the same metadata hashed
				// under two cultures yields two different hashes.
				stream.Write(GeneralResourceStorage.CurrentCulture.Name, Encoding.UTF8.GetBytes);
				descriptor.MetaDataHash = HashFunc.Invoke(stream.ToArray());
			}
		}

		/// <inheritdoc />
		public override IManagerItemInstance InitializeSchema(ISchemaManagerItem schemaManagerItem, Assembly assembly) {
			// With runtime metadata off, the assembly-based base initialization is used.
			if (!GlobalAppSettings.FeatureUseRuntimeEntitySchemaMetadata) {
				return base.InitializeSchema(schemaManagerItem, assembly);
			}

			// A null result means no assembly or no metadata content and ends in the exception
			// below.
			var schema = CreateRuntimeEntitySchema(schemaManagerItem, assembly);
			if (schema != null) {
				return schema;
			}
			
			string typeName = schemaManagerItem.TypeName;
			string exceptionMessage = string.Format(
				new LocalizableString("DorraVex.Core", "SchemaManager.Exception.ServerMetadataForSchemaInstanceIsNull"), typeName);

			// Exceptions formatted in this manner are checked on client side. Do not change if there is no real need.
			throw new NullOrEmptyException(exceptionMessage, typeName);
		}

		/// <inheritdoc />
		public override IManagerItemInstance InitializeSafeSchema(ISchemaManagerItem schemaManagerItem, Assembly assembly) {
			return InitializeSafeSchema(schemaManagerItem, assembly, false);
		}

		public bool SaveSchema(Guid uid, UserConnection userConnection, bool validateNamePrefixes, bool generateBundles = true, 
				bool lockSchemaInSourceControlStorage = false) {
			// Saves the design item into its own package and keeps the design item.
			var designItem = GetSchemaDesignItem(userConnection, uid);
			var packageUId = designItem.Instance.PackageUId;
			return InternalSaveSchema(designItem, packageUId, removeDesignItem: false, userConnection, generateBundles, validateNamePrefixes, lockSchemaInSourceControlStorage);
		}

		/// <summary>
		/// Returns references to entity schema by its UId.
		/// </summary>
		/// <param name="schemaUId">UId of schema to find references to.</param>
		/// <param name="usageType">Usage type of schema in entity schemas.</param>
		/// <param name="userConnection">The user connection that will be used to retrieve the references information.</param>
		/// <param name="includeSysTable">If includeSysTable is true - need to include references from Sys-tables.</param>
		/// <returns>Collection of references to specified schema.</returns>
		public EntitySchemaOppositeReferenceInfoCollection GetSchemaOppositeReferences(Guid schemaUId,
			EntitySchemaColumnUsageType usageType, UserConnection userConnection, bool includeSysTable = false) {
			// The select is rebuilt on every call and then its named parameters are bound.
			var select = CreateEntitySchemaOppositeReferencesSelect(userConnection, includeSysTable);
			var parameters = select.Parameters;
			parameters.GetByName(WorkspaceIdParameterName).Value = Workspace.Id;
			parameters.GetByName(ReferenceSchemaUIdParameterName).Value = schemaUId;
			parameters.GetByName(VwSysPrefixInSchemaNameParameterName).Value = "VwSys";
			// Bound under the same condition that added the Sys-prefix filter in
			// CreateEntitySchemaOppositeReferencesSelect.
			if (!includeSysTable) {
				parameters.GetByName(SysPrefixInSchemaNameParameterName).Value = "Sys";
			}
			parameters.GetByName(UsageTypeParameterName).Value = usageType;
			var referencesCollection = new EntitySchemaOppositeReferenceInfoCollection();
			select.ExecuteReader(dataReader =>
			{
				var schemaName = dataReader.GetColumnValue<string>(NameColumnAlias);
				// A row is kept only when its schema name resolves to an item with a non-empty
				// UId, so rows for schemas unknown to this manager are dropped.
				var schemaItem = FindItemByName(schemaName);
				if (schemaItem != null && GuidUtilities.IsNotEmpty(schemaItem.UId)) {
					var item = new EntitySchemaOppositeReferenceInfo {
						SchemaUId = schemaItem.UId,
						SchemaName = schemaName,
						SchemaCaption = dataReader.GetColumnValue < string>(CaptionColumnAlias),
						ColumnUId = dataReader.GetColumnValue<Guid>(ColumnUIdColumnAlias),
						ColumnCaption = dataReader.GetColumnValue<string>(ColumnCaptionColumnAlias)
					};
					referencesCollection.Add(item);
				}
			});
			return referencesCollection;
		}

		/// <summary>
		/// Deletes references of sys schema from DB table, creates and saves new references in DB table.
		/// References in DB tables creates for all columns with lookup type.
		/// Thread-safe.
		/// </summary>
		/// <param name="sysSchemaId">UId of SysSchema containing references.</param>
		/// <param name="schema"><see cref="EntitySchema"/> containing references.</param>
		public void SaveEntitySchemaReferences(Guid sysSchemaId, EntitySchema schema) {
			// Delete and insert are not one unit: the lock covers only binding and running the
			// shared Delete, and the rows are inserted after it is released.
			lock (_entitySchemaReferencesDeleteLock) {
				EntitySchemaReferencesDelete.Parameters.GetByName(SchemaIdParameterName).Value = sysSchemaId;
				EntitySchemaReferencesDelete.Execute();
			}
			// A virtual schema still has its old rows deleted but gets no new ones.
			if (schema.IsVirtual) {
				return;
			}
			foreach (var column in schema.Columns) {
				if (!column.IsLookupType) {
					continue;
				}
				// The referenced item is resolved through the schema's own manager, which can fall
				// back to the core manager; a core item without a row gives an empty Id stored as
				// null.
				var referencedSchema = schema.EntitySchemaManager.GetItemByRealUId(column.ReferenceSchemaUId);
				SaveEntitySchemaReference(sysSchemaId, referencedSchema.Id, column);
			}
		}

		/// <summary>
		/// Gets list of child schemas for specified schema.
		/// </summary>
		/// <param name="schemaUId">Schema unique identifier.</param>
		/// <seealso cref="GetSchemaChildrenInternal"/>
		public EntitySchemaOppositeReferenceInfoCollection GetSchemaChildren(Guid schemaUId) {
			return GetSchemaChildrenInternal(schemaUId);
		}

		/// <summary>
		/// Force return schema. If the schema does not exist, it creates a virtual schema.
		/// </summary>
		/// <param name="processData">Client schema save action.</param>
		/// <param name="shouldRecreateSchema">The parameter that indicates the need to recreate the schema.</param>
		public EntitySchema ForceGetSchema(EntitySchemaProcessData processData, bool shouldRecreateSchema = false) {
			if (processData == null) {
				throw new ArgumentNullOrEmptyException(nameof(processData));
			}
			// Fast path without the lock: an existing item is returned unless recreation is
			// requested, in which case it is removed first.
			var managerItem = FindItemByUId(processData.SchemaUId);
			if (managerItem != null) {
			    if (shouldRecreateSchema)
			    {
			        Remove(managerItem);
			        managerItem = null;
			    }
			    else
			    {
			        return managerItem.Instance;
			    }
			}
			// Checked again under the instance lock, so concurrent callers create the virtual
			// schema once and share it.
			lock (_entitySchemaManagerLockObject) {
				managerItem = FindItemByUId(processData.SchemaUId);
				if (managerItem == null) {
					managerItem = CreateVirtualSchemaManagerItem(processData.SchemaUId, processData.ParentSchemaUId,
						processData.SchemaNameUniqueIndex, processData.ParentSchemaColumnMetaPath);
				}
				return managerItem.Instance;
			}
		}

		/// <summary>
		/// Returns text representation of JSON schema metadata difference package. 
		/// </summary>
		/// <param name="schemaUId">UId of schema to retrieve metadata from.</param>
		/// <param name="userConnection">User connection.</param>
		public virtual string GetSchemaMetaDataDifferencePackageText(Guid schemaUId, UserConnection userConnection) {
			ValidateUtilities.CheckArgumentEmpty(schemaUId, "schemaUId");
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			// The difference package stream is disposed once its text has been read.
			using (var stream = GetSchemaMetaDataDifferencePackage(schemaUId, userConnection)) {
				return GetTextFromStream(stream, false);
			}
		}
		#endregion
	}

	#endregion
}
