/*
 * Defines a DCM process schema whose content is a list of stages, the connections between them,
 * element transitions and generated change-stage system tasks. Each of these is read from and
 * written to metadata under fixed property names, and each is deep-copied when the schema is
 * cloned. Fixed system elements (start signal, stage-change catch signal, terminate event, default
 * stage, stage-transition task) are built lazily from the schema's entity, filter and stage
 * column. GetBaseSchemaElements exposes all of them in one sequence, and DcmSchemaBaseElements
 * searches it by UId or name, also matching a stage element's wrapped process flow element.
 * DcmSchemaChangeStageUserTask holds one target stage and produces the runtime
 * DcmChangeStageUserTask for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorraVex.Common;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.DcmProcess
{

	#region Class: DcmSchema

	/// <summary>
	/// DCM схема процесса.
	/// </summary>
	[MetaType("62044685-EFAA-417D-845E-A4EE1D72EB7F")]
	[DesignModeProperty(Name = "Name", IsRequired = true)]
	[DesignModeProperty(Name = "Caption", OverrideResources = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit, IsRequired = true)]
	[DesignModeProperty(Name = "IsLogging", UsageType = DesignModeUsageType.General, MetaPropertyName = "IJ3")]
	[DesignModeProperty(Name = "SerializeToDB", UsageType = DesignModeUsageType.General, MetaPropertyName = "IJ1")]
	[DesignModeProperty(Name = "SerializeToMemory",UsageType = DesignModeUsageType.General, MetaPropertyName = "IJ4")]
	[DesignModeProperty(Name = "MaxLoopCount", UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "IJ2",
		DefValue = 0)]
	[DesignModeProperty(Name = "Stages", MetaPropertyName = "Stages",
		UsageType = DesignModeUsageType.General)]
	[DesignModeProperty(Name = "Transitions", MetaPropertyName = "Transitions",
		UsageType = DesignModeUsageType.General, MixedCollectionItemTypesProvider = typeof(DcmSchemaTransitionsTypesProvider))]
	[DesignModeProperty(Name = "StageConnections", MetaPropertyName = "StageConnections",
		UsageType = DesignModeUsageType.General)]
	[DesignModeProperty(Name = "StageColumnUId", UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "StageColumnUId")]
	[DesignModeProperty(Name = "Filters", MetaPropertyName = "Filters",
		UsageType = DesignModeUsageType.NotVisible)]
	[DesignModeProperty(Name = "IsActiveVersion", MetaPropertyName = "IJ7", UsageType = DesignModeUsageType.General, IsRequired = true)]
	[DesignModeProperty(Name = "IsDelivered", MetaPropertyName = "IJ8", UsageType = DesignModeUsageType.General)]
	[DesignModeProperty(Name = "SystemElements", MetaPropertyName = "SystemElements",
		UsageType = DesignModeUsageType.None)]
	public class DcmSchema : Process.BaseProcessSchema, ISchemaManagerSchema<DcmSchema>
	{
	 #region Constants: Private
	 
	 	// Fixed identifier, so the start signal of every DcmSchema instance carries the same UId.
	 	internal static readonly Guid StartSignalUId = new Guid("{1CBEA23E-D9D3-421B-AB49-D992D8516977}");
	 
	 	// Static, so one lock is shared by all schema instances. GetFilterColumnUIds holds it only
	 	// while a schema's filter columns are first computed, so first computations on different
	 	// schemas wait for each other.
	 	private static readonly object _lockObject = new object();

		// One shared empty list, returned whenever there are no filter columns. Because it is
		// non-null, it also marks the cache as already computed.
		private static readonly IReadOnlyList<Guid> _emptyFilterColumnUIds = new List<Guid>().AsReadOnly();
		// These names are used both by ApplyMetaDataValue and by WriteMetaData. Reading and
		// writing must use the same string for a saved schema to read back.
		private const string StagesPropertyName = "Stages";
		private const string TransitionsPropertyName = "Transitions";
		private const string StageConnectionsPropertyName = "StageConnections";
		private const string FiltersPropertyName = "Filters";
		private const string SystemElementsPropertyName = "SystemElements";
		internal const string EnabledPropertyName = "Enabled";
		internal const string StageColumnUIdPropertyName = "StageColumnUId";

	#endregion
	#region Fields: Private

		// Null means the filter columns are not computed yet. It is assigned only under the lock
		// and read without it on the fast path, and volatile lets that unlocked read see the
		// published list.
		private volatile IReadOnlyList<Guid> _filterColumnUIds;
		private Process.IProcessSchemaDependencyFactory _dependencyFactory;
		// These caches are filled on the first read of their properties and are never reset. They
		// keep EntitySchemaUId, Filters and StageColumnUId as they were at that moment.
		private Process.ProcessSchemaStartSignalEvent _startSignal;
		private Process.ProcessSchemaIntermediateCatchSignalEvent _intermediateCatchSignal;
		private DcmSchemaStageTransitionUserTask _dcmStageTransitionUserTask;
		private DcmSchemaStage _defaultStage;

		private Process.ProcessSchemaTerminateEvent _terminateEvent;

		// _isParentSchemaInitialized says whether _parentSchema has been resolved. Setting
		// ParentSchemaUId clears it, so the next ParentSchema read resolves again.
		private Guid _parentSchemaUId;
		private bool _isParentSchemaInitialized;
		private DcmSchema _parentSchema;

		// Each collection is created on first access with ParentMetaSchema set to this schema.
		private Process.BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaStage> _stages;
		private DcmSchemaStageConnections _stageConnections;
		private Process.BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaElementTransition> _transitions;

		private Process.BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaChangeStageUserTask> _systemElements;

		#endregion

		#region Constructors: Private

		// Copy constructor used by Clone. The stages, transitions and system elements are each
		// cloned and added through the lazy collection properties, so the copy owns new
		// collections. The cache fields declared here are never set, so the copy rebuilds its
		// signals, tasks and filter columns on first use.
		private DcmSchema(DcmSchema source) : base(source) {
			foreach (DcmSchemaStage sourceStage in source.Stages) {
				var stage = (DcmSchemaStage)sourceStage.Clone();
				// Re-parenting makes each cloned stage point at the new schema rather than at the
				// source.
				stage.ParentMetaSchema = this;
				Stages.Add(stage);
			}
			foreach (DcmSchemaElementTransition sourceTransition in source.Transitions) {
				DcmSchemaElementTransition transition = (DcmSchemaElementTransition)sourceTransition.Clone();
				transition.ParentMetaSchema = this;
				Transitions.Add(transition);
			}
			foreach (var sourceSystemElement in source.SystemElements) {
				DcmSchemaChangeStageUserTask systemElement = (DcmSchemaChangeStageUserTask)sourceSystemElement.Clone();
				systemElement.ParentMetaSchema = this;
				SystemElements.Add(systemElement);
			}
			// The stage connections are cloned as one object and assigned to the field directly,
			// because the StageConnections property has no setter.
			_stageConnections = (DcmSchemaStageConnections)source.StageConnections.Clone();
			StageColumnUId = source.StageColumnUId;
			Filters = source.Filters;
			Enabled = source.Enabled;
		}
	 
	 #endregion

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса.
		/// </summary>
		/// <param name="schemaManager">Менеджер схем.</param>
		public DcmSchema(ISchemaManager schemaManager) : base(schemaManager) {
			// A new schema starts with no filter and enabled. These are also the defaults that
			// WriteMetaData passes for these properties.
			Filters = string.Empty;
			Enabled = true;
		}

		#endregion
		#region Properties: Private

		// Created once per schema and then reused.
		internal override Process.IProcessSchemaDependencyFactory DependencyFactory
			=> _dependencyFactory ?? (_dependencyFactory = new DcmSchemaDependencyFactory(this));

		// Not cached: every read builds a new DcmSchemaBaseElements over this schema.
		internal override Process.IBaseProcessSchemaElements BaseElements => new DcmSchemaBaseElements(this);

		// Background mode is on only when both global settings are true.
		internal override bool UseBackgroundMode => GlobalAppSettings.UseBackgroundProcessMode
													&& GlobalAppSettings.FeatureEnableDcmBackgroundMode;
		
		/// <summary>
		/// Событие начала DCM процесса.
		/// </summary>
		internal Process.ProcessSchemaStartSignalEvent StartSignal => _startSignal ?? (_startSignal =
			GetStartSignalEvent());
			
		/// <summary>
		/// Промежуточное событие ожидания изменения стадии записи.
		/// </summary>
		internal Process.ProcessSchemaIntermediateCatchSignalEvent IntermediateCatchSignal
			=> _intermediateCatchSignal ?? (_intermediateCatchSignal = GetIntermediateCatchSignalEvent());

		/// <summary>
		/// Системная задача перехода по этапам.
		/// </summary>
		internal DcmSchemaStageTransitionUserTask DcmStageTransitionUserTask
			=> _dcmStageTransitionUserTask ??
				(_dcmStageTransitionUserTask = GetDcmStageTransitionUserTask());
		
		/// <summary>
		///  Дефолтная стадия для процессов нового без подпроцессов
		/// </summary>
		internal DcmSchemaStage DefaultStage => _defaultStage ?? (_defaultStage = GetDefaultStage());
		
		#endregion

		#region Properties: Internal

		/// <summary>
		/// Завершающее событие процесса.
		/// </summary>
		internal Process.ProcessSchemaTerminateEvent TerminateEvent
			=> _terminateEvent ?? (_terminateEvent = GetProcessTerminateEvent());

		#endregion

		#region Properties: Public

		/// <summary>
		/// Указывает, будет ли схема сериализована в БД.
		/// </summary>
		public override bool SerializeToDB {
			// Getter only, always true, whatever the design-mode property says.
			get => true;
		}
		
		/// <summary>
		/// Указывает, является ли схема интерпретируемой
		/// </summary>
		public override bool IsInterpretable {
			get => true;
			// Only true is accepted. Assigning false throws NotSupportedException, and assigning
			// true changes nothing.
			set{
				if (!value)
					throw new NotSupportedException();
			} 
		}

		/// <summary>
		/// Идентификатор родительской схемы. Если не указан, то текущая схема не является дочерней.
		/// </summary>
		public override Guid ParentSchemaUId {
			// An empty backing value is replaced by the manager's default schema UId and stored,
			// so later reads return that stored UId.
			get => _parentSchemaUId.IsEmpty() ? _parentSchemaUId = SchemaManager.GetDefSchemaUId() : _parentSchemaUId;
			set {
				// Dropping the cached parent makes the next ParentSchema read resolve it from the
				// new UId.
				_parentSchemaUId = value;
				_parentSchema = null;
				_isParentSchemaInitialized = false;
			}
		}

		/// <summary>
		/// Идентификатор схемы сущности, для которой создается процесс.
		/// </summary>
		[MetaTypeProperty("{DB51B63E-0308-4786-92CA-7703D5FC2102}", IsExtraProperty = true)]
		public override Guid EntitySchemaUId { get; set; }
		
		/// <summary>
		/// Признак, что процесс включен.
		/// </summary>
		[MetaTypeProperty("{A3718FA1-E03F-4125-B05D-B4A14C275C5E}", IsExtraProperty = true, IsUserProperty = true)]
		public bool Enabled { get; set; }

		/// <summary>
		/// Идентификатор колонки, в которой отображается стадия DCM кейса.
		/// </summary>
		[MetaTypeProperty("{BD94454F-AE86-4979-BD96-A33195C472D1}", IsExtraProperty = true)]
		public Guid StageColumnUId { get; set; }
		
		/// <summary>
		/// Родительская схема.
		/// </summary>
		public DcmSchema ParentSchema
		{
			get
			{
				// Once resolved, the cached value is returned as is, even when it is null.
				if (_isParentSchemaInitialized) {
					return _parentSchema;
				}
				var manager = (DcmSchemaManager)SchemaManager;
                // An empty UId or the default schema UId maps to manager.DefSchema. Any other UId
                // is loaded from metadata.
                _parentSchema = ParentSchemaUId.IsEmpty() || ParentSchemaUId == manager.GetDefSchemaUId()
                    ? manager.DefSchema : manager.GetInstanceFromMetaData(ParentSchemaUId);
				_isParentSchemaInitialized = true;
				return _parentSchema;
			}
			set {
				// Assigning null stores the default schema UId but caches null as resolved.
				// ParentSchema then returns null, not DefSchema, until ParentSchemaUId is set
				// again.
				_parentSchemaUId = value == null ? SchemaManager.GetDefSchemaUId() : value.UId;
				_parentSchema = value;
				_isParentSchemaInitialized = true;
			}
		}

		/// <summary>
		/// Коллекция стадий DCM кейса.
		/// </summary>
		public Process.BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaStage> Stages =>
			_stages ?? (_stages = new Process.BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaStage> {
				ParentMetaSchema = this
			});

		/// <summary>
		/// Связи между стадиями DCM кейса.
		/// </summary>
		public DcmSchemaStageConnections StageConnections =>
			_stageConnections ?? (_stageConnections = new DcmSchemaStageConnections {
				ParentMetaSchema = this
			});

		/// <summary>
		/// Коллекция переходов между этапами и задачами DCM кейса.
		/// </summary>
		public Process.BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaElementTransition> Transitions =>
			_transitions ?? (_transitions = new Process.BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaElementTransition> {
				ParentMetaSchema = this
			});

		/// <summary>
		/// Системные задачи
		/// </summary>
		public Process.BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaChangeStageUserTask> SystemElements =>
			_systemElements ?? (_systemElements = new Process.BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaChangeStageUserTask> {
				ParentMetaSchema = this
			});
		
		/// <summary>
		/// Условие отбора записей DCM кейса.
		/// </summary>
		[MetaTypeProperty("{A46AE32B-1799-4A0E-9189-FF0B985AB7D5}", DefValue = "")]
		public string Filters { get; set; }

		#endregion
		#region Methods: Private
		
		// Resolves the converter through ClassFactory with a constructor argument named
		// "userConnection", then casts it to the internal interface, which has GetColumnsUIds.
		private static Process.IInternalDataContractFilterConverter GetDataContractFilterConverter(
			UserConnection userConnection) {
			var argument = new Factories.ConstructorArgument("userConnection", userConnection);
			return (Process.IInternalDataContractFilterConverter)
				Factories.ClassFactory.Get<Process.IProcessDataContractFilterConverter>(argument);
		}
		
		// The task name is built from the element UId and the target stage id, while the task UId
		// is a fresh Guid. Rebuilding the system elements therefore gives the same names but new
		// UIds.
		private void CreateChangeStageUserTask(DcmSchemaElement element, Guid nextStageId) {
			string userTaskName = Process.FlowSchemaGeneratorUtilities.GetDcmChangeStageUserTaskName(element.UId, nextStageId);
			var changeStageElement = new DcmSchemaChangeStageUserTask {
				UId = Guid.NewGuid(),
				Name = userTaskName,
				ParentMetaSchema = this,
				EntitySchemaUId = EntitySchemaUId,
				StageColumnUId = StageColumnUId,
				NextStageId = nextStageId
			};
			SystemElements.Add(changeStageElement);
		}

		// Starts the process when a record of EntitySchemaUId is inserted. HasEntityFilters is
		// true only when Filters is neither null nor empty.
		private Process.ProcessSchemaStartSignalEvent GetStartSignalEvent() {
			return new Process.ProcessSchemaStartSignalEvent {
				UId = StartSignalUId,
				Name = "DcmSchemaStartSignal",
				ParentMetaSchema = this,
				EntitySchemaUId = EntitySchemaUId,
				EntityFilters = Filters,
				HasEntityFilters = StringUtilities.IsNotNullOrEmpty(Filters),
				WaitingEntitySignal = true,
				EntitySignal = Entities.EntityChangeType.Inserted
			};
			
		}
		
		// Waits for updates of the entity in which the stage column, given in its string form,
		// changed. WaitingRandomSignal is off, so only this entity signal is awaited.
		private Process.ProcessSchemaIntermediateCatchSignalEvent GetIntermediateCatchSignalEvent() {
			return new Process.ProcessSchemaIntermediateCatchSignalEvent {
				UId = new Guid("{E29B648C-1DB0-4D38-9566-833F9E68DF98}"),
				Name = "DcmSchemaIntermediateCatchSignal",
				ParentMetaSchema = this,
				EntitySchemaUId = EntitySchemaUId,
				EntitySignal = Entities.EntityChangeType.Updated,
				WaitingEntitySignal = true,
				WaitingRandomSignal = false,
				HasEntityColumnChange = true,
				EntityChangedColumns = {StageColumnUId.ToString()}
			};
		}

		// Uses a fixed UId and name and carries the schema's entity and stage column, read when
		// this method runs.
		private DcmSchemaStageTransitionUserTask GetDcmStageTransitionUserTask() {
			return new DcmSchemaStageTransitionUserTask {
				UId = new Guid("{E7A10E48-E93D-4354-8ABD-8927AA91DFC6}"),
				Name = "DcmStageTransitionUserTask1",
				ParentMetaSchema = this,
				EntitySchemaUId = EntitySchemaUId,
				StageColumnUId = StageColumnUId
			};
		}
		
		// UId, Id and RealUId share one fixed value. StageRecordId is empty, so this stage stands
		// for no stage record.
		private DcmSchemaStage GetDefaultStage() {
			return new DcmSchemaStage {
				UId = new Guid("594c33b3-9134-43c0-b8a1-621dac71efc0"),
				Name = "DefaultStage",
				Id = new Guid("594c33b3-9134-43c0-b8a1-621dac71efc0"),
				RealUId = new Guid("594c33b3-9134-43c0-b8a1-621dac71efc0"),
				StageRecordId = Guid.Empty,
				IsDefault = true
			};
		}

	 	// Terminate event with a fixed UId, owned by this schema.
	 	private Process.ProcessSchemaTerminateEvent GetProcessTerminateEvent() {
			return new Process.ProcessSchemaTerminateEvent {
				UId = new Guid("{397DD728-BC13-44E6-8B64-614DC8C13CED}"),
				Name = "DcmSchemaTerminateEvent",
				ParentMetaSchema = this
			};
		}

		// "Last" follows collection order. Returns null when there are no stages.
		private DcmSchemaStage FindLastStage() {
			return !Stages.IsNullOrEmpty() ?
				Stages.Last() : null;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Возвращает корневую схему.
		/// </summary>
		/// <returns>Корневая схема.</returns>
		protected private DcmSchema GetRootSchema() => ParentSchemaUId == SchemaManager.GetDefSchemaUId() ? this : ParentSchema;
		
		/// <summary>
		/// Инициализирует значения свойств схемы со значениями по умолчанию.
		/// </summary>
		protected override void InitializeProperties() {
			// A schema read from metadata keeps the values it read. Only a freshly constructed
			// schema gets this fixed UId, name and caption.
			if (IsDeserializedFromMetaData) {
				return;
			}
			UId = new Guid("51B280EB-D8A3-4932-81B9-EF61A0877AAB");
			Name = "DcmSchema";
			Caption = new LocalizableString("DorraVex.Core", "DcmSchema.Caption");
		}

		/// <summary>
		/// Десериализация специального значения свойства <paramref name="reader"/> в контексте схемы.
		/// </summary>
		/// <param name="reader">Читатель данных.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			// For each nested collection, ReadInto steps into its node, the collection reads
			// itself, and ReadOut returns to schema level so the next property is read in place.
			// Any unknown name goes to the base class.
			switch (reader.CurrentName) {
				case StagesPropertyName:
					reader.ReadInto();
					Stages.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case TransitionsPropertyName:
					reader.ReadInto();
					Transitions.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case StageConnectionsPropertyName:
					reader.ReadInto();
					StageConnections.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case EnabledPropertyName:
					Enabled = reader.GetBoolValue();
					break;
				case StageColumnUIdPropertyName:
					StageColumnUId = reader.GetGuidValue();
					break;
				case FiltersPropertyName:
					Filters = reader.GetStringValue();
					break;
				case SystemElementsPropertyName:
					reader.ReadInto();
					SystemElements.ReadMetaData(reader);
					reader.ReadOut();
					break;
				default:
					base.ApplyMetaDataValue(reader);
					break;
			}
		}
		
		// A DCM schema has exactly one start signal.
		internal override IEnumerable<Process.IProcessSchemaSignalEvent> GetStartSignalsMetaInfo() {
			return new List<Process.IProcessSchemaSignalEvent> {StartSignal};
		}

		// The enabled flag comes from the root schema. That is this schema when its parent UId is
		// the default schema UId, otherwise the direct ParentSchema; only one level is checked.
		internal override bool GetIsEnabled() => GetRootSchema().Enabled;

		// The yield order is: base elements; then each stage followed by its elements and each
		// element's parameters; then schema parameters and mappings; then the fixed system
		// elements; then SystemElements. Enumerating reads the lazy properties, which creates and
		// caches the fixed elements.
		internal override IEnumerable<Process.BaseProcessSchemaElement> GetBaseSchemaElements() {
			foreach (var element in base.GetBaseSchemaElements()) {
				yield return element;
			}
			foreach (var stage in Stages) {
				yield return stage;
				foreach (var schemaElement in stage.Elements) {
					yield return schemaElement;
					var parameters = schemaElement.ForceGetParameters();
					foreach (var parameter in parameters) {
						yield return parameter;
					}
				}
			}
			foreach (Process.ProcessSchemaParameter parameter in Parameters) {
				yield return parameter;
			}
			foreach (Process.ProcessSchemaMapping mapping in Mappings) {
				yield return mapping;
			}
			yield return StartSignal;
			yield return TerminateEvent;
			yield return IntermediateCatchSignal;
			yield return DefaultStage;
			yield return DcmStageTransitionUserTask;

			foreach (Process.ProcessSchemaFlowElement systemElement in SystemElements) {
				yield return systemElement;
			}
		}

		// Returns true when the stage is the last stage, is the last stage's parent, or shares a
		// non-empty parent with it. Example: last stage L has parent P; then P and any S whose
		// parent is P give true. If L has no parent, only L itself matches.
		internal bool GetIsFinalStage(DcmSchemaStage stage) {
			DcmSchemaStage lastStage = FindLastStage();
			if (stage == null || lastStage == null) {
				return false;
			}
			var stageId = stage.UId;
			Guid lastStageParentStageUid = lastStage.ParentStageUId;
			return lastStage.UId == stageId || lastStageParentStageUid == stageId
				|| lastStageParentStageUid.IsNotEmpty() && lastStageParentStageUid == stage.ParentStageUId;
		}
		
		// Discards all change-stage tasks, then builds one per entry in each stage element's
		// Conditions JSON. Elements with null Conditions are skipped. Parsing throws if Conditions
		// is not a JSON array of objects, or if an entry lacks a nextStageId that parses as a
		// Guid.
		internal void ReinitializeSystemElements() {
			SystemElements.Clear();
			Stages.ForEach(stage => {
				stage.Elements.ForEach(element => {
					string conditionJson = element.Conditions;
					if(conditionJson == null) {
						return;
					}
					var conditionsArr = JArray.Parse(conditionJson);
					foreach(JObject condition in conditionsArr) {
						var nextStageId = new Guid(condition["nextStageId"].ToString());
						CreateChangeStageUserTask(element, nextStageId);
					}
				});
			});
		}
		
		/// <summary>
		/// Возвращает идентификаторы колонок в условии отбора.
		/// </summary>
		/// <returns>Идентификаторы колонок в условии отбора.</returns>
		internal IReadOnlyList<Guid> GetFilterColumnUIds(UserConnection userConnection) {
			// Double-checked cache: the column list is computed once per schema from Filters on
			// the first call. Later calls ignore userConnection and any later Filters change.
			if (_filterColumnUIds != null) {
				return _filterColumnUIds;
			}
			lock (_lockObject) {
				if (_filterColumnUIds != null) {
					return _filterColumnUIds;
				}
				// With no filter, the converter is not created at all.
				if (Filters.IsNullOrEmpty()) {
					_filterColumnUIds = _emptyFilterColumnUIds;
					return _filterColumnUIds;
				}
				IList<Guid> dataSourceFilterColumnUIds =
					GetDataContractFilterConverter(userConnection).GetColumnsUIds(Filters);
				// A converter result with zero columns maps to the shared empty list. Otherwise
				// the result is wrapped read-only, not copied.
				_filterColumnUIds = dataSourceFilterColumnUIds.Count == 0 ? _emptyFilterColumnUIds :
					new ReadOnlyCollection<Guid>(dataSourceFilterColumnUIds);
				return _filterColumnUIds;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Инициализирует локализуемые значения схемы, ее стадий и параметров.
		/// </summary>
		/// <param name="resourceManagerName">Имя менеджера ресурсов.</param>
		/// <param name="resourceGroupName">Имя группы ресурсов.</param>
		public override void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName) {
			base.InitializeLocalizableValues(resourceManagerName, resourceGroupName);
			// Appending "." and trimming leading dots turns a null or empty group into an empty
			// prefix; a non-empty group keeps the separator, so "Group" gives "Group.Stages".
			var pathGroupName = (resourceGroupName + ".").TrimStart('.');
			// Stage resources sit under the group, "Stages" and the stage name. For example, group
			// "Case" and stage "Review" give "Case.Stages.Review". Parameters follow the same
			// pattern under "Parameters".
			string stagesGroupName = pathGroupName + StagesPropertyName;
			string parametersGroupName = pathGroupName + "Parameters";
			Stages.ForEach(stage =>
				stage.InitializeLocalizableValues(Storage, resourceManagerName, stagesGroupName +
					"." + stage.Name));
			Parameters.ForEach(parameter =>
				parameter.InitializeLocalizableValues(Storage, resourceManagerName, parametersGroupName +
					"." + parameter.Name));
		}

		public override void InitializeLocalizableValues(string resourceManagerName) {
			// A null group yields keys starting directly with "Stages." and "Parameters.".
			InitializeLocalizableValues(resourceManagerName, null);
		}

		// Collects values from the schema, then from each stage and each parameter, into the same
		// collection.
		public override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			Stages.ForEach(item => item.GetLocalizableValues(values, includeInherited));
			Parameters.ForEach(item => item.GetLocalizableValues(values, includeInherited));
		}

		// After the schema's own values, each stage reloads its values.
		public override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			Stages.ForEach(stage => stage.LoadLocalizableValues());
		}

		/// <summary>
		/// Сериализует схему в <paramref name="writer"/>.
		/// </summary>
		/// <param name="writer">Писатель данных.</param>
		public override void WriteMetaData(DataWriter writer) {
			// Nested parts are written under the same names ApplyMetaDataValue dispatches on. Each
			// simple value is passed with the default the constructor uses: true, Guid.Empty and
			// an empty string.
			base.WriteMetaData(writer);
			writer.WriteStartCollection(StagesPropertyName);
			Stages.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartCollection(TransitionsPropertyName);
			Transitions.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartObject(StageConnectionsPropertyName);
			StageConnections.WriteMetaData(writer);
			writer.WriteFinishObject();
			writer.WriteValue(EnabledPropertyName, Enabled, true);
			writer.WriteValue(StageColumnUIdPropertyName, StageColumnUId, Guid.Empty);
			writer.WriteValue(FiltersPropertyName, Filters, string.Empty);
			writer.WriteStartCollection(SystemElementsPropertyName);
			SystemElements.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Создает копию схемы.
		/// </summary>
		/// <returns>Копия схемы</returns>
		public override object Clone() {
			// Deep copy through the private copy constructor.
			return new DcmSchema(this);
		}

		/// <summary>
		/// Makes the schema the child of the parent schema; the stages are not copied from it.
		/// </summary>
		/// <param name="parentSchema">Parent schema.</param>
		/// <returns>False when no parent schema is given.</returns>
		public bool AssignParentSchema(DcmSchema parentSchema) {
			// Null returns false and leaves the current parent unchanged. Otherwise the
			// ParentSchema setter updates the parent UId and the cached parent together.
			if (parentSchema == null) {
				return false;
			}
			ParentSchema = parentSchema;
			return true;
		}

		/// <summary>
		/// Заполняет коллекцию мета-объектами схемы.
		/// </summary>
		/// <param name="metaItems">Коллекция мета-объектов.</param>
		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			// Adds the base items, then the stage items, then the transition items.
			base.GetMetaItems(metaItems);
			Stages.GetMetaItems(metaItems);
			Transitions.GetMetaItems(metaItems);
		}
		
		/// <summary>
		/// Внесение изменений в синхронизированные колонки и параметры БП внутри DCM кейса.
		/// </summary>
		/// <remarks>
		/// Метод необходимо вызвать после внесения любых изменений в коллекцию Stages (экземпляры DcmSchemaStage) DCM кейса
		/// в т.ч. при добавлении в них новых элементов с помощью DcmTransaction.
		/// Попытка обращения к несуществующим колонки/параметру считаются ошибками в конфигурации.
		/// </remarks>
		public override void SynchronizeParameters() {
			// Only elements inside stages are synchronized. The stages themselves and the
			// schema-level collections are not touched here.
			foreach (DcmSchemaStage stage in Stages) {
				foreach (DcmSchemaElement element in stage.Elements) {
					element.SynchronizeParameters();
				}
			}
		}

		#endregion
	}

	#endregion

	#region Class: DcmSchemaBaseChangeStageUserTask

	/// <summary>
	/// Базовая схема системной задачи для DCM кейса.
	/// </summary>
	public class DcmSchemaBaseChangeStageUserTask : Process.ProcessSchemaUserTask
	{
	 #region Constructors: Protected

		protected DcmSchemaBaseChangeStageUserTask()		{
			
		}
		
		protected DcmSchemaBaseChangeStageUserTask(DcmSchemaBaseChangeStageUserTask source)
			: base(source)		{
			
		}
		
	#endregion
	
	#region Fields: Private

		/// <summary>
		/// Created lazily by Parameters; it is not copied by the copy constructor, so a clone
		/// builds its own collection on first access.
		/// </summary>
		private Process.ProcessSchemaParameterCollection _parameters;
	
	#endregion
	
	#region Properties: Public
	
		/// <summary>
		/// Параметры процессного элемента.
		/// </summary>
		public override Process.ProcessSchemaParameterCollection Parameters {
			get {
				// _parameters is assigned before AddRecordIdParameter runs. So when that method
				// reads Parameters again it gets this collection back, with no recursion and no
				// second RecordId.
				if (_parameters == null) {
					_parameters = new Process.ProcessSchemaParameterCollection {
						ParentMetaSchema = BaseProcessSchema
					};
					AddRecordIdParameter();
				}
				return _parameters;
			}
		}
			
		/// <summary>
			/// Идентификатор колонки, в которой отображается стадия DCM кейса.
		/// </summary>
		public Guid StageColumnUId { get; set; }
	
	#endregion
	
	#region Methods: Private

		private void AddRecordIdParameter(){
			// The RecordId parameter UId is fixed and the same for every task. ContainerUId and
			// CreatedInSchemaUId take this task's UId at the moment Parameters is first read; a
			// later UId change does not reach them.
			Parameters.Add(new Process.ProcessSchemaParameter {
				UId = new Guid("{6B1B4B49-1C52-4D89-9E1E-3D7B661AD9E0}"),
				DataValueTypeUId = DataValueType.GuidDataValueTypeUId,
				Name = "RecordId",
				ContainerUId = UId,
				CreatedInSchemaUId = UId,
				DataValueTypeManager = BaseProcessSchema.DataValueTypeManager
			});
		}

	#endregion
	
	#region Methods: Public

		public override object Clone() {
			// Copies through the protected copy constructor; the parameter collection is rebuilt
			// lazily on the copy.
			return new DcmSchemaBaseChangeStageUserTask(this);
		}
		
	#endregion
	}

	#endregion

	#region Class: DcmSchemaBaseElements

	/// <summary>
	/// Коллекция стандартных элементов DCM схемы процесса.
	/// </summary>
	internal class DcmSchemaBaseElements : Process.BaseProcessSchemaElements<DcmSchema>
	{
		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса.
		/// </summary>
		/// <param name="schema">Родительская схема.</param>
		public DcmSchemaBaseElements(DcmSchema schema) : base(schema) {}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Tests the element first. If it fails and the element is a DcmSchemaElement, the
		/// element's ProcessFlowElement is tested too, so a search can match a stage element
		/// through the flow element it wraps.
		/// </summary>
		private static bool CompareByFunction(Process.BaseProcessSchemaElement element,
				Func<Process.BaseProcessSchemaElement, bool> comparer) {
			bool result = comparer.Invoke(element);
			if (!result && element is DcmSchemaElement schemaElement) {
				var processElement = schemaElement.ProcessFlowElement;
				result = comparer.Invoke(processElement);
			}
			return result;
		}
		
		#endregion

		#region Methods: Public
		
		/// <inheritdoc />
		public override Process.BaseProcessSchemaElement FindByUId(Guid uid) {
			// Matches by UId on the element or on its wrapped flow element.
			return Find(element => CompareByFunction(element, item => item.UId == uid));
		}

		/// <inheritdoc />
		public override Process.BaseProcessSchemaElement FindByName(string name) {
			// Same search as FindByUId, matching by name instead.
			return Find(element => CompareByFunction(element, item => item.Name == name));
		}

		#endregion
	}

	#endregion

	#region Class: DcmSchemaChangeStageUserTask

	/// <summary>
	/// Схема системной задачи для перевода между стадиями DCM кейса.
	/// </summary>
	[DesignModeProperty(Name = "StageColumnUId")]
	[DesignModeProperty(Name = "NextStageId")]
	public sealed class DcmSchemaChangeStageUserTask : DcmSchemaBaseChangeStageUserTask
	{
		#region Constants: Private

		private const string StageColumnUIdPropertyName = "StageColumnUId";
		private const string NextStageIdPropertyName = "NextStageId";

		#endregion

		#region Constructors: Private

		/// <summary>
		/// Copies only the two properties declared here; everything else goes through the base copy
		/// constructor.
		/// </summary>
		private DcmSchemaChangeStageUserTask(DcmSchemaChangeStageUserTask source) : base(source) {
			NextStageId = source.NextStageId;
			StageColumnUId = source.StageColumnUId;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса.
		/// </summary>
		public DcmSchemaChangeStageUserTask() { }
		
		#endregion

		#region Properties: Public

		/// <summary>
		/// Идентификатор следующей стадии.
		/// </summary>
		public Guid NextStageId { get; set; }
		
		#endregion

		#region Методы: Protected

		/// <summary>
		/// Десериализация специального значения свойства <paramref name="reader"/> в контексте схемы.
		/// </summary>
		/// <param name="reader">Читатель данных.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			// The base class sees every name first, and then the two names declared here are also
			// applied to this task.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case StageColumnUIdPropertyName:
					StageColumnUId = reader.GetGuidValue();
					break;
				case NextStageIdPropertyName:
					NextStageId = reader.GetGuidValue();
					break;
			}
		}

		#endregion

		#region Методы: Public

		/// <summary>
		/// Создает копию схемы.
		/// </summary>
		/// <returns>Копия схемы</returns>
		public override object Clone() {
			return new DcmSchemaChangeStageUserTask(this);
		}
		
		/// <summary>
		/// Сериализует схему в <paramref name="writer"/>.
		/// </summary>
		/// <param name="writer">Писатель данных.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Written after the base values, with Guid.Empty as the default for both.
			writer.WriteValue(StageColumnUIdPropertyName, StageColumnUId, Guid.Empty);
			writer.WriteValue(NextStageIdPropertyName, NextStageId, Guid.Empty);
		}

		/// <summary>
		/// Создает процесс обработчик для процессного элемента из локальных параметров схемы.
		/// </summary>
		/// <param name="userConnection">Пользовательское подключение.</param>
		/// <returns>Процесс обработчик для процессного элемента.</returns>
		public DcmChangeStageUserTask CreateProcessElement(UserConnection userConnection) {
			// Each call builds a new runtime element with a fresh UId. SchemaElementUId links it
			// back to this schema element, and the entity, stage column, target stage and name are
			// copied from it.
			return new DcmChangeStageUserTask(userConnection) {
				UId = Guid.NewGuid(),
				SchemaElementUId = UId,
				EntitySchemaUId = EntitySchemaUId,
				StageColumnUId = StageColumnUId,
				NextStageId = NextStageId,
				Name = Name
			};
		}

		#endregion
	}

	#endregion
}
