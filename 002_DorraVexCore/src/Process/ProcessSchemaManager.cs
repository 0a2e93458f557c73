/*
 * Manages process schemas: it creates them, saves them to and loads them from SysSchema rows of
 * the current workspace, picks versions by parent, and decides whether a process runs on the flow
 * engine or from a compiled assembly. ProcessSchemaManager saves a schema inside a system-user
 * transaction. It serializes the schema into the MetaData column, refreshes extra properties and
 * resources, and regenerates sources before committing. ProcessSchemaManagerItem decides on each
 * access whether its instance comes from metadata, and before a run it checks that a compiled
 * instance exists when one is needed. ProcessSchemaMapping and its collection read and write
 * parameter mappings under short metadata keys, and the collection attaches each mapping to its
 * parent process schema.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security;
using System.Linq;
using System.Threading;

using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.Configuration;
using DorraVex.Core.CodeGeneration;
using DorraVex.Core.DB;
using DorraVex.Core.Entities;
using DorraVex.Core.DI;

namespace DorraVex.Core.Process
{
	using global::Common.Logging;

	public class ProcessSchemaManager : BaseProcessSchemaManager<ProcessSchema>
	{

		#region Constructors: Public
		private static readonly ILog _log = LogManager.GetLogger(typeof(ProcessSchemaManager));

		/// <summary>
		/// Sets the namespace that GetProcessFullTypeName prefixes to class names, and creates the
		/// converter and content generator used by the convert and event-handler methods.
		/// </summary>
		public ProcessSchemaManager()
		{
			Namespace = "DorraVex.Core.Process";
			OldProcessDesignerSchemaConverter = new OldProcessDesignerSchemaConverter();
			SchemaContentGenerator = new ProcessSchemaContentGenerator();
			// Only exact ProcessSchemaManager instances are counted, because the type test runs
			// before the increment and short-circuits it for subclasses. The first instance brings
			// the count to 1 with no warning; the second brings it to 2 and logs the warning with
			// the current stack trace.
			if (GetType() == typeof(ProcessSchemaManager) && Interlocked.Increment(ref _instanceCount) > 1) {
				string stackTrace = Environment.StackTrace;
				_log.WarnFormat("{0} instances of ProcessSchemaManager has been instantiated; current stack trace: \r\n{1}",
					_instanceCount, stackTrace);
			}
		}
		#endregion

		#region Constants: Private
		private const string GuidTypeName = "Guid";
		#endregion

		#region Fields: Private
		/// <summary>
		/// Shared by every instance of the class and changed only through Interlocked, so
		/// concurrent constructors each see a distinct count.
		/// </summary>
		private static int _instanceCount;
		/// <summary>
		/// Built once by GetSysSchemaUIdsByParentIdSelect and reused; only its parameter values
		/// change between calls.
		/// </summary>
		private Select _sysSchemaUIdsByParentIdSelect;
		private ProcessManagerCompositeSynchronizer _metaDataSynchronizer;
		#endregion

		#region Properties: Protected
		protected override string ItemTypeName {
			get {
				return "Process";
			}
		}
		protected override bool CanUseUserProperties {
			get {
				return true;
			}
		}
		protected override string[] SysSchemaUserPropertyRightsOperations {
			get {
				return new[] { "CanManageProcessDesign" };
			}
		}
		#endregion

		#region Properties: Internal
		internal ProcessManagerCompositeSynchronizer MetaDataSynchronizer
		{
			// Created on first read from the injected system connection and query executor;
			// Initialize reads it, so its subscriptions use whatever instance is set at that
			// point.
			get =>
				_metaDataSynchronizer ??
				(_metaDataSynchronizer = new ProcessManagerCompositeSynchronizer(SystemUserConnectionInject, QueryExecutor));
			set => _metaDataSynchronizer = value;
		}
		internal OldProcessDesignerSchemaConverter OldProcessDesignerSchemaConverter { get; set; }
		internal ProcessSchemaContentGenerator SchemaContentGenerator { get; set; }
		#endregion

		#region Properties: Public
		public override string ItemCaption {
			get {
				return new LocalizableString("DorraVex.Core", "ProcessSchemaManager.ItemCaption");
			}
		}
		public override string ResourceManagerName {
			get {
				return "DorraVex.Core";
			}
		}

		#region Property: DefEmbeddedProcessSchema
		/// <summary>
		/// A separate flag is used instead of a null check, so a value assigned through the setter
		/// is returned as is and never replaced by a freshly built default.
		/// </summary>
		private bool _isDefEmbeddedProcessSchemaInitialized;
		private EmbeddedProcessSchema _defEmbeddedProcessSchema;
		/// <summary>
		///  Lazy-initialized instance of <see cref="EmbeddedProcessSchema" /> for the def schema
		/// </summary>
		public EmbeddedProcessSchema DefEmbeddedProcessSchema {
			get {
				if (_isDefEmbeddedProcessSchemaInitialized) {
					return _defEmbeddedProcessSchema;
				}
				// Built once per manager; InitializePrimaryInfo runs before the flag is set, so if
				// it throws, the next read builds the schema again.
				_defEmbeddedProcessSchema = new EmbeddedProcessSchema(this);
				_defEmbeddedProcessSchema.InitializePrimaryInfo();
				_isDefEmbeddedProcessSchemaInitialized = true;
				return _defEmbeddedProcessSchema;
			}
				protected set {
					ValidateUtilities.CheckArgumentNull(value, nameof(DefEmbeddedProcessSchema));
					_defEmbeddedProcessSchema = value;
					_isDefEmbeddedProcessSchemaInitialized = true;
				}
		}
		#endregion
		#endregion

		#region Methods: Private
		private Select GetSysSchemaUIdsByParentIdSelect(UserConnection userConnection) {
			// The query is bound to the connection passed on the first call, and later calls reuse
			// that cached query. Both parameters are declared with null values and must be filled
			// in before each execution, as GetItemsFromMetaDataByParentId does.
			if (_sysSchemaUIdsByParentIdSelect == null) {
				_sysSchemaUIdsByParentIdSelect = new Select(userConnection)
					.Column("UId").Column("PackageUId")
					.From("VwSysSchemaInWorkspace")
					.Where("VwSysSchemaInWorkspace", "ParentId")
						.IsEqual(new QueryParameter("ParentId", null, GuidTypeName))
					.And("VwSysSchemaInWorkspace", "SysWorkspaceId")
						.IsEqual(new QueryParameter("SysWorkspaceId", null, GuidTypeName)) as Select;
				_sysSchemaUIdsByParentIdSelect.InitializeParameters();
			}
			return _sysSchemaUIdsByParentIdSelect;
		}
		private void AssignSysSchemaProperties(UserConnection userConnection, SysSchema sysSchema,
			ISchemaManagerItem<ProcessSchema> managerItem) {
			// Meta items are marked with the process's CreatedInPackageId before the base
			// assignment, so that the serialized MetaData written next carries that package for
			// every item.
			ProcessSchema process = managerItem.Instance;
			Guid createdInPackageId = process.CreatedInPackageId;
			SetMetaItemsCreatedInPackage(process, createdInPackageId);
			base.AssignSysSchemaProperties(sysSchema, managerItem, createdInPackageId);
			byte[] metaData = GetSchemaMetaData(userConnection, process);
			sysSchema.SetBytesValue("MetaData", metaData);
		}
		private SysPackage GetSysPackage(UserConnection userConnection, Guid packageUId, Guid workspaceId) {
			// Reads the package as the system user, keyed by package UId and workspace together,
			// so the same package UId in another workspace is not matched.
			var sysPackage = new SysPackage(userConnection.AppConnection.SystemUserConnection);
			var primaryColumnValues = new Dictionary<string, object> {
				{ "UId", packageUId },
				{ "SysWorkspace", workspaceId }
			};
			sysPackage.FetchFromDB(primaryColumnValues, true);
			return sysPackage;
		}
		#endregion

		#region Methods: Protected
		protected override IInterpretationValidator<ProcessSchema> CreateInterpretationValidator(UserConnection userConnection) {
			return new ProcessInterpretationValidator(userConnection);
		}
		protected override void RemoveProcessRights(Guid processSchemaId) {
			// Operation grantees are deleted only for a root schema; for other schemas this method
			// does nothing.
			ISchemaManagerItem<ProcessSchema> item = GetItemById(processSchemaId);
		    if (IsRootSchema(item))
		    {
                var schemaOperationGranteesStorageService = CoreApiContainer.Resolve<IProcessRightsStorage>();
                schemaOperationGranteesStorageService.DeleteSchemaOperationGrantees(item.UId);
			}
		}
		#endregion

		#region Methods: Internal
		internal override ProcessSchema GetCopiedSchemaInstance(ISchemaManagerItem<ProcessSchema> designItem) {
			((ProcessSchemaManagerItem)designItem).ForceUseInstanceFromMetaData = true;
			return base.GetCopiedSchemaInstance(designItem);
		}
		internal string GetProcessFullTypeName(ProcessSchema schema) {
			// Schemas with script tasks compile into a wrapper class, and others use the schema
			// name. For example, a schema "Foo" without script tasks gives
			// "DorraVex.Core.Process.Foo".
			string className = schema.CheckSchemaContainsScriptTasks()
				? FlowSchemaGeneratorUtilities.GetClassNameProcessMethodsWrapper(schema)
				: schema.Name;
			return Namespace + '.' + className;
		}
		#endregion

		#region Methods: Protected
		protected override ISchemaManagerItem<ProcessSchema> InternalCreateSchema(string name, ProcessSchema baseSchema,
			UserConnection userConnection, Guid uid, bool fromMetaData = false) {
			ISchemaManagerItem<ProcessSchema> result = base.InternalCreateSchema(name, baseSchema, userConnection, uid, fromMetaData);
			// Stamps the creating user's culture name on the new schema after the base creation.
			var cultureInfo = userConnection.CurrentUser.Culture;
			result.Instance.CultureName = cultureInfo.Name;
			return result;
		}
		protected override ISchemaManagerItem<ProcessSchema> CreateItem() {
			return new ProcessSchemaManagerItem(this);
		}
		#endregion

		#region Methods: Internal
		protected internal override Stream ActualizeSchemaMetaData(EntityCollection schemas) {
			// Assumes the collection holds at least one entity. Trailing entities are removed
			// until only the first is left, and that entity's MetaData stream is returned.
			Entity schemaEntity = schemas.First.Value;
			while (schemas.Count != 1) {
				schemas.RemoveLast();
			}
			return schemaEntity.GetStreamValue("MetaData");
		}
		protected internal override bool CheckOperationUserRights(UserConnection userConnection) {
			SysUserInfo userInfo = userConnection.CurrentUser;
			DBSecurityEngine dbSecurityEngine = userConnection.DBSecurityEngine;
			// The restriction check comes first, so a restricted connection gets
			// SystemOperationRestrictedException even when the user has the design right.
			if (userConnection.IsSystemOperationsRestricted) {
				throw new SystemOperationRestrictedException();
			}
			// Never returns false. It either throws or returns true, and the user must be of the
			// General type and hold the CanManageProcessDesign operation.
			if (userInfo.ConnectionType != UserType.General
				|| !dbSecurityEngine.GetCanExecuteOperation("CanManageProcessDesign")) {
				throw new SecurityException(new LocalizableString("DorraVex.Core", "ProcessSchemaManager.Exception.NoRightForModify"));
			}
			return true;
		}
		public static bool GetCanUseFlowEngine(UserConnection userConnection, ProcessSchema processSchema) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNull(processSchema, "processSchema");
			return CommonProcessUtilities.GetCanUseFlowEngine(processSchema);
		}
		/// <summary>
		/// Any BaseProcessSchema that is not a ProcessSchema is treated as runnable on the flow
		/// engine.
		/// </summary>
		public static bool GetCanUseFlowEngine(UserConnection userConnection, BaseProcessSchema schema) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			var processSchema = schema as ProcessSchema;
			if (processSchema == null) {
				return true;
			}
			return CommonProcessUtilities.GetCanUseFlowEngine(processSchema);
		}
		public static bool GetCanUseFlowEngine(UserConnection userConnection, ISchemaManagerItem<ProcessSchema> item) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNull(item, "managerItem");
			return CommonProcessUtilities.GetCanUseFlowEngine(item);
		}
		protected override void SaveFlowSchema(ProcessSchema schema, UserConnection userConnection) {
			// Schemas that cannot use the flow engine are not passed to the base flow-schema save.
			if (!GetCanUseFlowEngine(userConnection, schema)) {
				return;
			}
			base.SaveFlowSchema(schema, userConnection);
		}
		#endregion

		#region Methods: Public

		#region Methods: Override
		public override SchemaCodeGenerator<ProcessSchema> GetGenerator(UserConnection userConnection) {
			return new ProcessSchemaGeneratorNew(userConnection, Namespace);
		}
		public override void Initialize(SchemaManagerProvider provider,
			SchemaManagerProviderConfigurationElement configuration) {
			base.Initialize(provider, configuration);
			// Only when the feature setting is on does a workspace assembly change clear the
			// cached items. This subscription runs after base initialization.
			if (GlobalAppSettings.FeatureReinitializeManagersOnWorkspaceAssemblyChanged) {
				Workspace.WorkspaceAssemblyChanged += ClearItems;
			}
			MetaDataSynchronizer.InitializeSubscriptions(this);
		}
		public override ProcessValidationResult GetProcessValidationResult(ProcessSchema process, UserConnection userConnection) {
			// Embedded processes skip base validation and get an empty result.
			if (process.IsEmbedded) {
				return new ProcessValidationResult();
			}
			return base.GetProcessValidationResult(process, userConnection);
		}
		private protected override void RemoveSchema(Guid schemaId) {
			base.RemoveSchema(schemaId);
			RemoveProcessRights(schemaId);
		}
		#endregion

		#region Methods: Protected
		protected override ProcessSchema InitializeDefSchema()
		{
			return new ProcessSchema(this, null);
		}
		#endregion

		#region Methods: Public
		public bool GetIsProcessExistsInAssembly(ProcessSchema processSchema)
		{
			ValidateUtilities.CheckArgumentNull(processSchema, "processSchema");
			// A schema that needs no generated code counts as present. Otherwise the type is
			// looked up by name without throwing, in the assembly returned for the schema's item,
			// and the result is false when no manager assembly is loaded.
			if (!processSchema.GetNeedSourceCodeGeneration()) {
				return true;
			}
			if (Assembly == null) {
				return false;
			}
			string fullTypeName = GetProcessFullTypeName(processSchema);
			return GetAssembly(processSchema.SchemaManagerItem).GetType(fullTypeName, false) != null;
		}
		public EmbeddedProcessSchema CreateDefEventHandlerSchema(ProcessBasedSchema ownerSchema,
			DesignModeEventDescriptor eventDescriptor) {
			// Each call creates a schema with a new UId under the fixed name "EventsProcess",
			// owned by ownerSchema, and then fills it from the event descriptor.
			var schema = new EmbeddedProcessSchema(this, ownerSchema) {
				UId = Guid.NewGuid(),
				Name = "EventsProcess",
				Caption = new LocalizableString("DorraVex.Core", "ProcessSchema.Caption")
			};
			BuildDefEventHandlerSchemaProperties(schema, eventDescriptor);
			return schema;
		}
		public List<ISchemaManagerItem<ProcessSchema>> GetItemsFromMetaDataByParentId(UserConnection userConnection,
			Guid parentSchemaId) {
			Select select = GetSysSchemaUIdsByParentIdSelect(userConnection);
			// The cached query's parameters are overwritten on each call with the parent id and
			// the connection's workspace.
			select.Parameters.GetByName("ParentId").Value = parentSchemaId;
			select.Parameters.GetByName("SysWorkspaceId").Value = userConnection.Workspace.Id;
			var items = new List<ISchemaManagerItem<ProcessSchema>>();
			using (var dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				DBTypeConverter converter = userConnection.DBTypeConverter;
				while (reader.Read()) {
					// Columns are read by position in the order they were selected: UId first,
					// then PackageUId. Each item is loaded from metadata, and its PackageUId is
					// then set from the row. When no rows match, the list is empty.
					ISchemaManagerItem<ProcessSchema> item = GetItemFromMetaData(converter.DBValueToGuid(reader[0]), userConnection);
					item.PackageUId = converter.DBValueToGuid(reader[1]);
					items.Add(item);
				}
			}
			return items;
		}
		public void AddEventHandler(ProcessSchema processSchema, string eventName) {
			AddEventHandler(processSchema, eventName, false);
		}
		public void AddEventHandler(ProcessSchema processSchema, string eventName, bool isOverride) {
			SchemaContentGenerator.GenerateEventHandler(processSchema, eventName, isOverride);
		}
		public void BuildDefEventHandlerSchemaProperties(ProcessSchema processSchema,
			DesignModeEventDescriptor eventDescriptor) {
			SchemaContentGenerator.GenerateDefaultEventHandlerSchema(processSchema, eventDescriptor,
				Workspace.SystemUserConnection);
		}
		public void SaveDesignedSchema(UserConnection userConnection, ProcessSchema processSchema) {
			SysPackage sysPackage = GetSysPackage(userConnection, processSchema.PackageUId, userConnection.Workspace.Id);
			// Finds the workspace's SysSchema row for this UId that is not a parent extension. An
			// empty Guid means no such row exists.
			Guid id = new Select(userConnection)
				.Column("Id").From("VwSysSchemaInWorkspace")
				.Where("SysWorkspaceId")
					.IsEqual(Column.Parameter(userConnection.Workspace.Id))
				.And("UId")
					.IsEqual(Column.Parameter(processSchema.UId))
				.And("ExtendParent")
					.IsEqual(Column.Parameter(false))
				.ExecuteScalar<Guid>();
			var sysSchema = new SysSchema(userConnection);
			if (id.IsEmpty()) {
				// A new row gets a fresh Id but keeps the schema's UId and this manager's name, so
				// later lookups by UId find it.
				sysSchema.Id = Guid.NewGuid();
				sysSchema.UId = processSchema.UId;
				sysSchema.ManagerName = this.Name;
			} else {
				sysSchema.FetchFromDB(id, true);
			}
			sysSchema.Name = processSchema.Name;
			// Marks the row locked and changed and moves it to the schema's package before
			// SaveMetaData writes the metadata.
			sysSchema.IsLocked = true;
			sysSchema.IsChanged = true;
			sysSchema.SysPackageId = sysPackage.Id;
			sysSchema.SysPackageName = sysPackage.Name;
			SaveMetaData(processSchema, sysSchema, userConnection);
		}
		public void Save(UserConnection userConnection, ISchemaManagerItem<ProcessSchema> managerItem, bool isNewSchema) {
			// Throws before any database work when the user lacks design rights. The save itself
			// then runs as the system user in one transaction.
			CheckOperationUserRights(userConnection);
			SystemUserConnection sysUserConnection = (SystemUserConnection)SchemaManagerProvider.AppConnection.SystemUserConnection;
			using (var dbExecutor = sysUserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				try {
					var sysSchema = new SysSchema(sysUserConnection);
					// An existing row is loaded only for a schema that is not new and has an Id.
					// Otherwise a blank SysSchema is filled and inserted.
					if (!isNewSchema && managerItem.Id.IsNotEmpty()) {
						sysSchema.FetchFromDB(managerItem.Id, true);
					}
					AssignSysSchemaProperties(userConnection, sysSchema, managerItem);
					sysSchema.Save(true, true);
					ProcessSchema processSchema = managerItem.Instance;
					// The extra properties are stored with the values of the schema being saved.
					foreach (ExtraProperty extraProperty in managerItem.ExtraProperties) {
						extraProperty.Value = ReflectionUtilities.GetPropertyValue(processSchema, extraProperty.Name);
					}
					SaveExtraProperties(managerItem, managerItem.Id);
					SaveSysSchemaResources(sysUserConnection, processSchema, managerItem);
					// The resource manager is replaced and its cached resources released before
					// localizable values are initialized again, so they are read from the
					// resources just saved.
					var resourceStorage = Workspace.ResourceStorage.GetManager(managerItem.Instance.GetResourceManagerName());
					managerItem.Instance.ResourceManager = resourceStorage;
					resourceStorage.ReleaseAllResources();
					managerItem.Instance.InitializeLocalizableValues();
					if (isNewSchema) {
						Add(managerItem);
					}
					// Source generation runs before commit, so a generation failure rolls back the
					// rows already saved in this transaction.
					GenerateSchemaSources(managerItem.Instance, managerItem.Id, sysUserConnection);
					dbExecutor.CommitTransaction();
				} catch {
					dbExecutor.RollbackTransaction();
					// A new schema may already have been added to the manager before the failure,
					// so it is removed again to match the rolled-back database.
					if (isNewSchema) {
						if (FindItemByUId(managerItem.UId) != null) {
							Remove(managerItem);
						}
					}
					throw;
				} finally {
					// Runs on success and on failure: any metadata-loaded item with this UId is
					// dropped, so the next lookup reloads it.
					ISchemaManagerItem<ProcessSchema> metaItemByUid = MetaItems.FindByUId(managerItem.UId);
					if (metaItemByUid != null) {
						MetaItems.Remove(metaItemByUid);
					}
				}
			}
		}
		public ProcessSchema LoadDesignedSchema(UserConnection userConnection, Guid schemaUId) {
			// The query is scoped to the current workspace through the package join, but it is
			// executed on the system user's connection.
			var metaDataSelect = new Select(userConnection)
				.Column("SysSchema", "MetaData")
				.From("SysSchema")
					.InnerJoin("SysPackage").On("SysPackage", "Id")
			 				.IsEqual("SysSchema", "SysPackageId")
				.Where("SysSchema", "UId")
					.IsEqual(Column.Parameter(schemaUId))
				.And("SysPackage", "SysWorkspaceId")
					.IsEqual(Column.Parameter(userConnection.Workspace.Id));
			byte[] metaData = null;
			using (var dbExecutor = userConnection.AppConnection.SystemUserConnection.EnsureDBConnection())
			using (IDataReader reader = metaDataSelect.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					metaData = reader.GetColumnValue("MetaData") as byte[];
				}
			}
			if (metaData != null) {
				using (var metaDataStream = new MemoryStream(metaData)) {
					IEnumerable<ISchemaManagerItem> managerItems;
					using (IMetaDataSerializer serializer = GetMetaDataSerializer(userConnection)) {
						managerItems = serializer.Deserialize(metaDataStream);
					}
					using (IEnumerator<ISchemaManagerItem> schemaManagerEnumerator = managerItems.GetEnumerator()) {
						// Only the first deserialized item is used. A missing row, null metadata,
						// no item, or an instance that is not a ProcessSchema gives null.
						schemaManagerEnumerator.MoveNext();
						ISchemaManagerItem schemaManagerItem = schemaManagerEnumerator.Current;
						if (schemaManagerItem != null) {
							// A safe instance is initialized from the workspace assembly only when
							// deserialization did not provide one.
							if (schemaManagerItem.SafeInstance == null) {
								InitializeSafeSchema(schemaManagerItem, Workspace.WorkspaceAssembly);
							}
							return schemaManagerItem.Instance as ProcessSchema;
						}
					}
				}
			}
			return null;
		}
		public int GetMaxVersionByParentUId(Guid parentUId) {
			int maxVersion = 0;
			// Scans every item whose ParentUId matches. The result is 0 when there are none or
			// none carries a version.
			foreach (ISchemaManagerItem<ProcessSchema> item in GetItems()) {
				if (item.ParentUId == parentUId) {
					int tItemVersion = this.GetVersion(item);
					if (maxVersion < tItemVersion) {
						maxVersion = tItemVersion;
					}
				}
			}
			return maxVersion;
		}
		public int GetVersion(ISchemaManagerItem<ProcessSchema> schemaManagerItem) {
			// The version is read from the extra property named by VersionPropertyName. A missing
			// property or null value gives 0; otherwise Convert.ToInt32 parses it, so a value of
			// "3" gives 3.
			ExtraProperty drawElementsPositionExtraProperty = schemaManagerItem.ExtraProperties.FindByName(VersionPropertyName);
			if (drawElementsPositionExtraProperty?.Value != null) {
				return Convert.ToInt32(drawElementsPositionExtraProperty.Value);
			}
			return 0;
		}
		public ISchemaManagerItem<ProcessSchema> GetMaxVersionSchemaManagerItemByParentUId(Guid parentUId) {
			int maxVersion = 0;
			ISchemaManagerItem<ProcessSchema> result = null;
			foreach (ISchemaManagerItem<ProcessSchema> item in GetItems()) {
				if (item.ParentUId != parentUId) {
					continue;
				}
				int tItemVersion = GetVersion(item);
				// Because maxVersion starts at 0 and equal versions are skipped, items with
				// version 0 are never chosen and ties keep the first item found. For versions 0,
				// 2, 2 the first version-2 item wins; when every child has version 0, the parent
				// itself is returned.
				if (maxVersion >= tItemVersion) {
					continue;
				}
				maxVersion = tItemVersion;
				result = item;
			}
			return result ?? GetItemByUId(parentUId);
		}
		public void ConvertProcessSchema(ProcessSchema designedItem) {
			OldProcessDesignerSchemaConverter.Convert(designedItem);
		}
		public void ConvertPolylinePointPositions(ProcessSchema designedItem){
			// Every point of every sequence flow is shifted by (-34, -5), so (100, 50) becomes
			// (66, 45). Other flow elements are left as they are. Each call shifts the points
			// again.
			const int offsetX = 34;
			const int offsetY = 5;
			foreach (var flowElement in designedItem.FlowElements) {
				if (!(flowElement is ProcessSchemaSequenceFlow item)) {
					continue;
				}
				Collection<Point> positions = item.PolylinePointPositions;
				for (var i = 0; i < positions.Count; i++) {
					var x = positions[i].X - offsetX;
					var y = positions[i].Y - offsetY;
					positions[i] = new Point(x, y);
				}
			}
		}

		public ProcessSchema CopyProcessSchema(UserConnection userConnection, Guid sourceSchemaUId, string name,
			string caption, Guid packageUId) {
			// Delegates to the base copy with the new name, caption and target package.
			return CreateSchemaCopy(userConnection, sourceSchemaUId, name, caption, packageUId);
		}
		#endregion

		#endregion
	}
	public class ProcessSchemaManagerItem : BaseProcessSchemaManagerItem<ProcessSchema>
	{
		#region Constructors: Public
		public ProcessSchemaManagerItem(SchemaManager<ProcessSchema> manager) : base(manager) {
		}
		public ProcessSchemaManagerItem(ISchemaManagerItem<ProcessSchema> source, bool isShallowClone = false)
			: base(source, isShallowClone) {
		}
		#endregion

		#region Properties: Internal
		internal bool ForceUseInstanceFromMetaData { get; set; }
		#endregion

		#region Properties: Public
		/// <summary>
		/// Checks in order: the copy flag, the flow-engine setting known for this item, and then
		/// the schema loaded from metadata. The result is false when no metadata schema is found.
		/// </summary>
		public override bool UseInstanceFromMetaData {
			get {
				if (ForceUseInstanceFromMetaData) {
					return true;
				}
				bool result;
				if (CommonProcessUtilities.TryGetCanUseFlowEngine(this, out result)) {
					return result;
				}
				ProcessSchema processInMetaData = Manager.FindInstanceFromMetaData(UId);
				if (processInMetaData == null) {
					return false;
				}
				return CommonProcessUtilities.GetCanUseFlowEngine(processInMetaData);
			}
		}
		#endregion

		#region Methods: Public
		public override void Verify(ProcessStartType startType) {
			// A compiled instance is needed when the flow-engine setting cannot be determined or
			// is false.
			bool needsCompiledInstance = !CommonProcessUtilities.TryGetCanUseFlowEngine(this, out var useFlowEngine) || !useFlowEngine;
			if (needsCompiledInstance && SafeInstance == null) {
				// The manager assembly is passed only once it is initialized; otherwise
				// initialization runs without an assembly.
				Assembly assemblyForInitialize = Manager.IsAssemblyInitialized ? Manager.Assembly : null;
				Instance = (ProcessSchema)Manager.InitializeSafeSchema(this, assemblyForInitialize);
			}
			if (needsCompiledInstance && Instance == null) {
				// When no compiled instance could be built, invalid elements in the metadata
				// schema are reported first; otherwise the process is reported as not published.
				List<string> invalidElementNames = Manager.GetInstanceFromMetaData(UId).GetInvalidElementNames();
				if (invalidElementNames.IsNotEmpty()) {
					throw new ProcessSchemaNotValidException(invalidElementNames);
				}
				throw new ProcessSchemaIsNotPublishedException(this.GetNameOrCaption());
			}
			base.Verify(startType);
		}
		public override bool GetIsEnabled() {
			// Requires the item's manager to be a ProcessSchemaManager, and looks up the enabled
			// state by the item's Id.
			return ((ProcessSchemaManager)Manager).GetIsProcessEnabled(Id);
		}
		#endregion

		#region Methods: Public, Override
		public override object Clone() {
			return new ProcessSchemaManagerItem(this);
		}
		public override object CloneShallow() {
			// Same type as Clone, but built by the shallow-copy path of the base constructor.
			return new ProcessSchemaManagerItem(this, isShallowClone: true);
		}
		#endregion
	}
	/// <summary>
	/// Each MetaPropertyName here must match the constants below, because ApplyMetaDataValue and
	/// WriteMetaData use those constants as the metadata keys.
	/// </summary>
	[DesignModeProperty(Name = "Source", MetaPropertyName = "GT1")]
	[DesignModeProperty(Name = "TargetMetaPath", MetaPropertyName = "GT2")]
	[DesignModeProperty(Name = "TargetUId", MetaPropertyName = "GT3")]
	[DesignModeProperty(Name = "SourceSchemaUId", MetaPropertyName = "GT4", UsageType =
		DesignModeUsageType.None)]
	[DesignModeProperty(Name = "SourceParameterUId", MetaPropertyName = "GT5", UsageType =
		DesignModeUsageType.None)]
	public class ProcessSchemaMapping : ProcessSchemaBaseElement
	{
		#region Constructors: Public
		public ProcessSchemaMapping() : base() { }
		public ProcessSchemaMapping(ProcessSchemaMapping source) : base(source) {
			TargetMetaPath = source.TargetMetaPath;
			// Source is copied through its own copy constructor, so the copy does not share the
			// parameter value object with the original.
			Source = new ProcessSchemaParameterValue(source.Source);
			TargetUId = source.TargetUId;
			SourceSchemaUId = source.SourceSchemaUId;
			SourceParameterUId = source.SourceParameterUId;
		}
		#endregion

		#region Constants: Private
		private const string SourcePropertyName = "GT1";
		private const string TargetMetaPathPropertyName = "GT2";
		private const string TargetUIdPropertyName = "GT3";
		private const string SourceSchemaUIdPropertyName = "GT4";
		private const string SourceParameterUIdPropertyName = "GT5";
		#endregion

		#region Properties: Public
		public ProcessSchemaParameterValue Source { get; set; }
		public string TargetMetaPath { get; set; }
		public Guid TargetUId { get; set; }
		public Guid SourceSchemaUId { get; set; }
		public Guid SourceParameterUId { get; set; }
		#endregion

		#region Methods: Protected
		protected override void ApplyMetaDataValue(DataReader reader) {
			// Base properties are applied first. Names not listed here are left to the base, and
			// because the switch matches by name, the order in which keys were written does not
			// matter.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case SourcePropertyName:
					// Source is stored as a nested object, so the reader steps into it, reads the
					// value, and steps out again to continue with the next sibling key.
					reader.ReadInto();
					Source = new ProcessSchemaParameterValue();
					Source.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case TargetMetaPathPropertyName:
					TargetMetaPath = reader.GetStringValue();
					break;
				case TargetUIdPropertyName:
					TargetUId = reader.GetGuidValue();
					break;
				case SourceParameterUIdPropertyName:
					SourceParameterUId = reader.GetGuidValue();
					break;
				case SourceSchemaUIdPropertyName:
					SourceSchemaUId = reader.GetGuidValue();
					break;
			}
		}
		#endregion

		#region Methods: Public
		public override object Clone() {
			return new ProcessSchemaMapping(this);
		}
		public override void AddToProcessSchema() {
			// Do not remove, empty body of inherited abstract method
		}
		#endregion

		#region Methods: Public

		#region Methods: Override
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Each scalar is written together with its default value, and Source is written last
			// as a nested object under its own key.
			writer.WriteValue(TargetMetaPathPropertyName, TargetMetaPath, string.Empty);
			writer.WriteValue(TargetUIdPropertyName, TargetUId, Guid.Empty);
			writer.WriteValue(SourceParameterUIdPropertyName, SourceParameterUId, Guid.Empty);
			writer.WriteValue(SourceSchemaUIdPropertyName, SourceSchemaUId, Guid.Empty);
			writer.WriteStartObject(SourcePropertyName);
			Source.WriteMetaData(writer);
			writer.WriteFinishObject();
		}
		#endregion
		#endregion
	}
	public class ProcessSchemaMappingCollection : ProcessSchemaFactoryMetaItemCollection<ProcessSchemaMapping>
	{
		#region Constructors: Public
		public ProcessSchemaMappingCollection()	: base () { }

		/// <summary>
		/// ParentMetaSchema is set before the items are added, so InsertItem attaches each copied
		/// mapping to the same parent schema.
		/// </summary>
		public ProcessSchemaMappingCollection(ProcessSchemaMappingCollection source) {
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (ProcessSchemaMapping item in source) {
				Add(new ProcessSchemaMapping(item));
			}
		}
		#endregion

		#region Methods: Protected
		protected override void InsertItem(int index, ProcessSchemaMapping item) {
			// A parent is assigned only when the collection's ParentMetaSchema is a ProcessSchema;
			// otherwise the item's own parent is left unchanged.
			var processSchemaParamentSchema = ParentMetaSchema as ProcessSchema;
			if (processSchemaParamentSchema != null) {
				item.ParentMetaSchema = processSchemaParamentSchema;
			}
			base.InsertItem(index, item);
		}
		protected override void RemoveItem(int index) {
			// The item is read before removal because the index no longer refers to it afterwards,
			// and it is detached from the schema only once it has left the collection.
			ProcessSchemaMapping item = this[index];
			base.RemoveItem(index);
			item.ParentMetaSchema = null;
		}
		#endregion

		#region Methods: Public

		#region Methods: Override
		public object Clone() {
			return new ProcessSchemaMappingCollection(this);
		}
		#endregion
		#region Methods: Public
		public bool ExistsByName(string name) {
			foreach (ProcessSchemaMapping parameterValue in this) {
				// Ordinal comparison, so names differing only in case count as distinct.
				if (string.Equals(parameterValue.Name, name, StringComparison.Ordinal)) {
					return true;
				}
			}
			return false;
		}
		public string GetUniqueName(string name) {
			string resultName = name;
			var index = 0;
			while (ExistsByName(resultName)) {
				// Indices are appended to the name built so far, not to the original name. If
				// "Map" and "Map1" both exist, the loop goes "Map" to "Map1" to "Map12".
				resultName = resultName + (++index).ToString();
			}
			return resultName;
		}
		public ProcessSchemaMapping FindByTargetUId(Guid targetUId) {
			foreach (ProcessSchemaMapping parameterValue in this) {
				// Returns the first mapping with this target, or null when none matches.
				if (parameterValue.TargetUId.Equals(targetUId)) {
					return parameterValue;
				}
			}
			return null;
		}
		public ProcessSchemaMappingCollection FindMappingsBySource(Guid sourceSchemaUId, Guid sourceParameterUId) {
			// Returns copies of the mappings that match both the source schema and the source
			// parameter, so changing the result leaves this collection as it was. The new
			// collection has no ParentMetaSchema.
			var result = new ProcessSchemaMappingCollection();
			foreach (ProcessSchemaMapping mapping in this) {
				if (!mapping.SourceSchemaUId.Equals(sourceSchemaUId)) {
					continue;
				}
				if (mapping.SourceParameterUId.Equals(sourceParameterUId)) {
					result.Add(new ProcessSchemaMapping(mapping));
				}
			}
			return result;
		}
		#endregion

		#endregion
	}
}
