/*
 * Abstract base for process schemas that holds schema-level settings, reads and writes them as
 * meta data under short keys, and manages the flow schema generated from the process.
 * ForceGetFlowSchema takes the flow schema from an in-memory serialized copy, from the dependency
 * factory's storage or from the engine state service. When none is found, it generates one and
 * stores it through SaveFlowSchema. SaveFlowSchema and RemoveFlowSchema clear the cached data and
 * the parameter path maps so that later reads reload them, and one static lock shared by all
 * instances guards that cache. The class also checks a schema before start, decides background
 * start from signal start events, and adds the caption and notification caption parameters to the
 * parameter set.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using DorraVex;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Process.FlowElementValidators;

	[MetaType("B3761B78-3CC7-46FC-9E3D-93489ADACD27")]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeGroup(Name = "Behaviour", Position = 5)]
	[DesignModeProperty(Name = "IsValid", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = "IJ6")]
	[DesignModeProperty(Name = "ParentSchemaUId", Group = "General", Position = 2, ValuesProvider = "ProcessSchemaManagerUIdValuesProvider",
		UsageType = DesignModeUsageType.None, MetaPropertyName = "BK8")]
	[DesignModeProperty(Name = "Mappings", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK15")]
	[DesignModeProperty(Name = "Version", Group = "General", Position = 9, DefValue = 0, IsReadOnly = true,
		UsageType = DesignModeUsageType.NuiDesigner, MetaPropertyName = "IJ9")]
	[DesignModeProperty(Name = "EntitySchemaUId", MetaPropertyName = "EntitySchemaUId",
		UsageType = DesignModeUsageType.NotVisible)]
	[DesignModeProperty(Name = "NotificationCaption", Group = "General", UsageType = DesignModeUsageType.NuiDesigner, MetaPropertyName = "BK37")]
	[DesignModeProperty(Name = "UseSystemSecurityContext", UsageType = DesignModeUsageType.NuiDesigner, MetaPropertyName = "IJ10", Group = "Behaviour")]
	[DesignModeProperty(Name = "StudioFreeProcessUrl", UsageType = DesignModeUsageType.NuiDesigner, MetaPropertyName = "IJ11", Group = "Behaviour")]
	public abstract class BaseProcessSchema : BaseProcessUserTaskSchema, IParametrizedProcessSchemaElement, IProcessElementMetaInfo,
		IProcessParametersMetaInfo, IMetaItem
	{
		#region Fields: Constants

		/// <summary>
		/// These private keys name entries in the serialized meta data, and ApplyMetaDataValue and
		/// WriteMetaData must use the same key for each property or a saved value will not be read
		/// back.
		/// </summary>
		private const string IsValidMetaIndex = "IJ6";

		private const string ParentSchemaUIdPropertyName = "BK8";

		private const string MappingsPropertyName = "BK15";

		private const string NotificationCaptionMetaIndex = "BK37";

		private const string UseSystemSecurityContextPropertyName = "IJ10";

		/// <summary>
		/// The protected keys are shared with derived schemas. Each one is both read in
		/// ApplyMetaDataValue and written in WriteMetaData.
		/// </summary>
		protected const string SerializeToDBPropertyName = "IJ1";

		protected const string MaxLoopCountPropertyName = "IJ2";

		protected const string IsLoggingPropertyName = "IJ3";

		protected const string SerializeToMemoryPropertyName = "IJ4";

		protected const string IsActiveVersionName = "IJ7";

		protected const string StudioFreeProcessUrlName = "IJ11";

		protected const string IsDeliveredName = "IJ8";

		protected const string VersionName = "IJ9";

		/// <summary>
		/// These hold the C# property names, not meta keys. EntitySchemaUIdPropertyName is also
		/// used as the meta key when reading and writing EntitySchemaUId.
		/// </summary>
		internal const string IsActiveVersionPropertyName = "IsActiveVersion";

		internal const string IsDeliveredPropertyName = "IsDelivered";

		internal const string VersionPropertyName = "Version";

		internal const string EntitySchemaUIdPropertyName = "EntitySchemaUId";

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Supplies the FlowSchemaGenerator used by GenerateFlowSchema and the FlowSchemaStorage
		/// that holds serialized flow schemas and parameter paths.
		/// </summary>
		internal abstract IProcessSchemaDependencyFactory DependencyFactory { get; }

		/// <summary>
		/// Queried by BpmnElementName and by UId when deciding whether the process may start in
		/// background mode.
		/// </summary>
		internal abstract IBaseProcessSchemaElements BaseElements { get; }

		#endregion

		#region Constructors: Protected

		protected BaseProcessSchema(ISchemaManager schemaManager) : base(schemaManager) { }

		/// <summary>
		/// Copies settings from an existing schema. Reading NotificationCaption here creates this
		/// instance's own parameter, whose value and source are then set from the source's
		/// parameter. Mappings are copied only when the source has some; otherwise _mappings stays
		/// null and the Mappings getter creates an empty collection on first use.
		/// </summary>
		protected BaseProcessSchema(BaseProcessSchema source) : base(source) {
			SerializeToDB = source.SerializeToDB;
			SerializeToMemory = source.SerializeToMemory;
			IsLogging = source.IsLogging;
			MaxLoopCount = source.MaxLoopCount;
			ParentSchemaUId = source.ParentSchemaUId;
			EntitySchemaUId = source.EntitySchemaUId;
			var sourceValue = source.NotificationCaption.SourceValue;
			var destinationValue = NotificationCaption.SourceValue;
			destinationValue.Value = sourceValue.Value;
			destinationValue.Source = sourceValue.Source;
			if (!CollectionUtilities.IsNullOrEmpty(source.Mappings)) {
				_mappings = new ProcessSchemaMappingCollection(source.Mappings) {
					ParentMetaSchema = this
				};
			}

			// Copy-constructor for BaseProcessUserTaskSchema has been called above
			Version = source.Version;
			// IsInterpretable is abstract, so this assignment goes to the derived class's
			// implementation.
			IsInterpretable = source.IsInterpretable;
			UseSystemSecurityContext = source.UseSystemSecurityContext;
		}

		#endregion

		#region Fields: Private

		/// <summary>
		/// Static, so a single lock is shared by every schema instance. It guards the flow schema
		/// data cache and the two parameter path maps.
		/// </summary>
		private static readonly object _lockObject = new object();

		/// <summary>
		/// These are volatile so that ParameterIdPaths, ParameterPathIds and TryGetCachedFlowSchema
		/// can read them without the lock, with the lock taken only on a miss.
		/// </summary>
		private volatile string _flowSchemaData;
		private volatile bool _isInitializedFlowSchemaData;
		private volatile IDictionary<Guid, string> _parameterIdPaths;
		private volatile IDictionary<string, Guid> _parameterPathIds;

		/// <summary>
		/// Tracks whether _maxLoopCount has been loaded or set, so the system lookup in
		/// MaxLoopCount runs at most once unless a value is assigned first.
		/// </summary>
		private bool _isMaxLoopCountInitialized;
		private int _maxLoopCount;

		private ProcessSchemaMappingCollection _mappings;

		/// <summary>
		/// As a field initializer, this is set before any constructor body runs, so a
		/// NotificationCaption created inside the copy constructor already gets this default.
		/// </summary>
		private readonly string _notificationCaptionDefValue = FlowSchemaGeneratorUtilities.GetPropertyValueMacros("Caption");
		/// <summary>
		/// Stays None until the UseParameterDataOptimization setter runs; while None, the getter
		/// computes the value from schema settings.
		/// </summary>
		private Option<bool> _useParameterDataOptimization = Option<bool>.None;
		private ProcessSchemaParameter _notificationCaption;
		
		#endregion

		#region Properties: Internal

		internal static Guid CaptionParameterUId { get; } = new Guid("{8B3F29BB-EA14-4ce5-A5C5-293A929B6BA2}");

		internal static Guid NotificationCaptionParameterUId { get; } =
			new Guid("{CDD58BE7-2DBA-4A5E-869B-1AD5D6D7513A}");

		/// <summary>
		/// When false, SaveFlowSchema and RemoveFlowSchema do nothing, and ForceGetFlowSchema
		/// generates a new flow schema on every call without storing it.
		/// </summary>
		private protected virtual bool NeedSaveFlowSchema => true;

		/// <summary>
		/// When false, the background start checks in TryGetBackgroundStartEvent and
		/// GetUseBackgroundMode return false right away.
		/// </summary>
		internal virtual bool UseBackgroundMode => false;

		#endregion

		#region Properties: Public

		public abstract bool IsInterpretable { get; set; }

		[MetaTypeProperty("{D36B8FEC-AA6B-4D75-80CF-7707FA136738}", DefValue = true)]
		public virtual bool IsLogging { get; set; } = true;

		[MetaTypeProperty("{D11A34E5-362F-457B-B146-ECADA3E21295}")]
		public virtual bool SerializeToMemory { get; set; } = true;

		[MetaTypeProperty("{0F1CD390-EB61-4356-ABDF-D07440CAAFD4}", DefValue = true)]
		public bool IsValid { get; set; } = true;

		[MetaTypeProperty("F51344A7-56E3-4161-9D6F-81EFD2ADF61F", IsUserProperty = true, IsExtraProperty = true, DefValue = true,
			UserPropertyNullValue = false)]
		public bool IsActiveVersion { get; set; } = true;

		[MetaTypeProperty("{88A23812-36D9-4F84-B194-BE813F2DDB24}", IsExtraProperty = true, DefValue = "")]
		public string StudioFreeProcessUrl { get; set; } = string.Empty;

		[MetaTypeProperty("{FC2AF310-E1C8-4505-9493-AFB3050DE346}", IsUserProperty = true)]
		internal virtual bool? UseProcessParameterDataOptimization { get; set; }

		/// <summary>
		/// Resolves the setting in this order: an explicitly set value, then the parent schema
		/// item's extra property if the manager finds a parent item, otherwise this schema's own
		/// UseProcessParameterDataOptimization, then the global feature setting. For example, if a
		/// parent item is found but its property is null, the global setting is used even when this
		/// schema's own property is true.
		/// </summary>
		internal bool UseParameterDataOptimization {
			get {
				var parentSchemaItem = (SchemaManager as IBaseProcessSchemaManager)?.FindParentItem(this);
				var defValue = (parentSchemaItem != null
					? parentSchemaItem.UserProperties
						.SafeGetExtraPropertyValue<bool?>(nameof(UseProcessParameterDataOptimization))
					: UseProcessParameterDataOptimization) ?? GlobalAppSettings.FeatureUseProcessParameterDataOptimization;
				return _useParameterDataOptimization.ValueOr(defValue);
			}
			set => _useParameterDataOptimization = Option<bool>.Some(value);
		}

		/// <summary>
		/// Loaded lazily from FlowSchemaStorage with double-checked locking.
		/// ClearCachedFlowSchemaData sets it back to null through the private setter, so the next
		/// read reloads it.
		/// </summary>
		internal IDictionary<Guid, string> ParameterIdPaths {
			get {
				if (_parameterIdPaths != null) {
					return _parameterIdPaths;
				}
				lock (_lockObject) {
					// ReSharper disable once InconsistentlySynchronizedField
					return _parameterIdPaths ?? (_parameterIdPaths = GetParameterIdPaths());
				}
			}
			private set {
				lock (_lockObject) {
					_parameterIdPaths = value;
				}
			}
		}
		
		/// <summary>
		/// The inverse map of ParameterIdPaths, built on first read inside the lock. The nested
		/// read of ParameterIdPaths takes the same lock again, which a C# lock allows on the same
		/// thread.
		/// </summary>
		internal IDictionary<string, Guid> ParameterPathIds {
			get {
				if (_parameterPathIds != null) {
					return _parameterPathIds;
				}
				lock (_lockObject) {
					// ReSharper disable once InconsistentlySynchronizedField
					return _parameterPathIds ?? (_parameterPathIds = GetParameterPathIds());
				}
			}
			private set {
				lock (_lockObject) {
					_parameterPathIds = value;
				}
			}
		}

		public override IManager Manager => SchemaManager;

		[MetaTypeProperty("{7D05705B-8916-4A37-AFB4-EF4E609C0FA5}")]
		public virtual bool SerializeToDB { get; set; }

		[MetaTypeProperty("{B415CEDD-AC3D-4662-885D-DDAE2F66FC45}")]
		public int MaxLoopCount {
			// The first read without a prior assignment fetches the value through
			// ProcessEngineUtilities using SystemUserConnection, so that connection must be
			// available at that point.
			get {
				if (!_isMaxLoopCountInitialized) {
					_maxLoopCount = ProcessEngineUtilities.GetMaxLoopCount(SystemUserConnection);
					_isMaxLoopCountInitialized = true;
				}
				return _maxLoopCount;
			}

			set {
				_maxLoopCount = value;
				_isMaxLoopCountInitialized = true;
			}
		}

		[MetaTypeProperty("{55B80074-4A72-4657-B3A6-DFDC457CDF94}")]
		public virtual Guid ParentSchemaUId { get; set; }

		/// <summary>
		/// Created empty on first access, so this getter does not return null.
		/// </summary>
		[MetaTypeProperty("{987A4561-39F0-41CE-8902-0436B24FD235}")]
		public ProcessSchemaMappingCollection Mappings => _mappings ?? (_mappings = new ProcessSchemaMappingCollection() {
			ParentMetaSchema = this
		});

		[MetaTypeProperty("76BBA8BC-F795-4D47-8B73-1C8A26E73562")]
		public bool IsDelivered { get; set; }

		[MetaTypeProperty("{0CA3B659-4C55-475D-874E-BDA6EBB3E77D}", DefValue = 0, IsExtraProperty = true)]
		public int Version { get; set; }

		public string BpmnElementName => "CB";

		[MetaTypeProperty("{FED6E771-EB47-4631-8F7E-B65C98D4D358}")]
		public ProcessSchemaParameter NotificationCaption =>
			_notificationCaption ?? (_notificationCaption = CreateNotificationCaptionProcessSchemaParameter());

		[MetaTypeProperty("{8FCA55CF-135F-4177-8A62-58E50B69D629}")]
		public virtual Guid EntitySchemaUId { get; set; }

		[MetaTypeProperty("{340E7E2A-D591-4980-A1AA-93FA8B7B3400}", DefValue = false)]
		public virtual bool UseSystemSecurityContext { get; set; }
		
		[MetaTypeProperty("{8A206382-FCAF-46DC-B86B-825679BD194F}", IsExtraProperty = true, IsUserProperty = true, DefValue = false)]
		public bool IsTracing { get; set; }

		[MetaTypeProperty("{7072DFFF-CB19-45B8-BB23-33AA06E660FB}", IsUserProperty = true,
			DefValue = ExecutionTracePoints.None)]
		public ExecutionTracePoints ExecutionTracePoints { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Collects the keys of AllParametersMapInfo; the set drops any duplicate key.
		/// </summary>
		private static ISet<string> GetProcessParameterPaths(FlowSchema flowSchema) {
			var set = new HashSet<string>();
			foreach (var pair in flowSchema.AllParametersMapInfo) {
				set.Add(pair.Key);
			}
			return set;
		}
		
		/// <summary>
		/// Succeeds only when background mode is supported and the schema has exactly one element
		/// with BpmnElementName "SE". With zero or several such elements it returns false. The
		/// found element is placed in schemaElement even when its own UseBackgroundMode is false
		/// and the method returns false.
		/// </summary>
		private bool TryGetBackgroundStartEvent(out BaseProcessSchemaElement schemaElement) {
			schemaElement = null;
			if (!UseBackgroundMode) {
				return false;
			}
			var signalEvents = BaseElements
				.Where(element => element.BpmnElementName == "SE")
				.ToList();
			if (signalEvents.Count != 1) {
				return false;
			}
			schemaElement = signalEvents.First();
			return schemaElement.UseBackgroundMode;
		}
		
		/// <summary>
		/// Builds a text-typed parameter that belongs to this schema. Its name joins the given name
		/// and the 32 hex digits of CaptionParameterUId without hyphens, using "_". This holds for
		/// the notification caption too, whose name is later overwritten.
		/// </summary>
		private ProcessSchemaParameter CreateSchemaParameter(Guid uId, string name, Guid dataValueTypeUId) {
			var dataValueTypeManager = new  DataValueTypeManager();
			var dataValueType = dataValueTypeManager.GetInstanceByUId(dataValueTypeUId);
			var schemaParameter = new ProcessSchemaParameter(dataValueType) {
				DataValueTypeManager = dataValueTypeManager,
				Name = string.Join("_", name, CaptionParameterUId.ToString("N")),
				UId = uId,
				ParentMetaSchema = this,
				CreatedInSchemaUId = UId,
				ModifiedInSchemaUId = UId
			};
			return schemaParameter;
		}

		/// <summary>
		/// Built anew on every call, so its constant value is the schema's current Caption.
		/// </summary>
		private ProcessSchemaParameter CreateCaptionProcessSchemaParameter() {
			var schemaParameter = CreateSchemaParameter(CaptionParameterUId, "Caption", DataValueType.TextDataValueTypeUId);
			schemaParameter.PropertyName = "Caption";
			var parameterValue = schemaParameter.SourceValue;
			parameterValue.Source = ProcessSchemaParameterValueSource.ConstValue;
			parameterValue.Value = (string)Caption;
			return schemaParameter;
		}

		private ProcessSchemaParameter CreateNotificationCaptionProcessSchemaParameter() {
			var schemaParameter = CreateSchemaParameter(NotificationCaptionParameterUId,
				"NotificationCaption", DataValueType.TextDataValueTypeUId);
			schemaParameter.Name = "NotificationCaption";
			var parameterValue = schemaParameter.SourceValue;
			// The source is Script, and both the value and the default are the macro built in
			// _notificationCaptionDefValue.
			parameterValue.Source = ProcessSchemaParameterValueSource.Script;
			parameterValue.Value = _notificationCaptionDefValue;
			parameterValue.DefValue = _notificationCaptionDefValue;
			return schemaParameter;
		}

		/// <summary>
		/// Each hit deserializes a new FlowSchema from the cached string. The flag is checked first
		/// because the string alone can be null both before loading and after a cache clear.
		/// </summary>
		private bool TryGetCachedFlowSchema(out FlowSchema flowSchema) {
			if (_isInitializedFlowSchemaData) {
				var flowSchemaData = _flowSchemaData;
				if (flowSchemaData != null) {
					flowSchema = FlowSchema.Deserialize(flowSchemaData);
					return true;
				}
			}
			flowSchema = null;
			return false;
		}

		/// <summary>
		/// Used when parameter data optimization is off. It looks up the flow schema by Id in the
		/// engine state service and, on a miss, generates it and saves it under contactId.
		/// </summary>
		private FlowSchema ForceGetFlowSchemaFromComponentSetStateService(Guid contactId) {
			var flowSchema = GetFlowEngineStateService().FindFlowSchema(Id);
			if (flowSchema != null) {
				return flowSchema;
			}
			flowSchema = GenerateFlowSchema();
			SaveFlowSchema(contactId, flowSchema);
			return flowSchema;
		}

		/// <summary>
		/// Returns null when storage has no bytes for this Id; otherwise it decodes the stored
		/// bytes as UTF-8, which matches the encoding used by SaveFlowSchema.
		/// </summary>
		private string FindFlowSchemaDataFromStorage() {
			var data = DependencyFactory.FlowSchemaStorage.FindFlowSchema(Id);
			if (data == null) {
				return null;
			}
			return BytesToStringUtilities.ToString(data, Encoding.UTF8);
		}

		private IDictionary<Guid, string> GetParameterIdPaths() {
			return DependencyFactory.FlowSchemaStorage.GetParameterPaths(Id);
		}

		/// <summary>
		/// Swaps keys and values of ParameterIdPaths. If two ids share the same path,
		/// Dictionary.Add throws ArgumentException.
		/// </summary>
		private IDictionary<string, Guid> GetParameterPathIds() {
			var parameterIdPaths = ParameterIdPaths;
			var result = new Dictionary<string, Guid>();
			foreach (var pair in parameterIdPaths) {
				result.Add(pair.Value, pair.Key);
			}
			return result;
		}

		/// <summary>
		/// Resets the data and flag under the lock so that ForceGetFlowSchema and the path maps
		/// reload from storage on their next read.
		/// </summary>
		private void ClearCachedFlowSchemaData() {
			lock (_lockObject) {
				_isInitializedFlowSchemaData = false;
				_flowSchemaData = null;
				ParameterIdPaths = null;
				ParameterPathIds = null;
			}
		}

		/// <summary>
		/// Starts with a localized header, then adds one line per distinct error kind, in enum
		/// value order. Each line formats that kind's localized template with the comma-joined
		/// names of the elements that have it. For example, elements A and B with IsolatedElements
		/// give one line listing "A, B".
		/// </summary>
		private string BuildProcessInvalidErrorMessage(IEnumerable<IncorrectFlowElement> invalidElementNames) {
			var stringBuilder = new StringBuilder();
			stringBuilder.Append((string)new LocalizableString("DorraVex.Core", "ProcessEngine.Exception.ProcessSchemaNotValid"));
			var invalidSchemaErrors = invalidElementNames.Select(x => x.ProcessSchemaError).Distinct().OrderBy(x => x);
			foreach (var errorKey in invalidSchemaErrors) {
				stringBuilder.Append('\n');
				stringBuilder.Append(string.Format(GetProcessErrorMessage(errorKey),
					string.Join(", ", invalidElementNames.Where(x => x.ProcessSchemaError == errorKey).Select(x => x.ElementName))));
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Any error kind other than the two handled here makes message building throw
		/// ArgumentException.
		/// </summary>
		private string GetProcessErrorMessage(ProcessSchemaError error) {
			switch (error) {
				case ProcessSchemaError.IsolatedElements:
					return (string)new LocalizableString("DorraVex.Core",
						"ProcessEngine.Exception.ProcessSchemaNotValid.IsolatedElements");
				case ProcessSchemaError.InvalidElement:
					return (string)new LocalizableString("DorraVex.Core",
						"ProcessEngine.Exception.ProcessSchemaNotValid.InvalidElements");
				default:
					throw new ArgumentException($"Unknown ProcessSchemaError type: {error}");
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base class reads its own keys first; keys not listed here are ignored.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			string name = reader.CurrentName;
			switch (name) {
				case SerializeToDBPropertyName:
					SerializeToDB = reader.GetBoolValue();
					break;
				case MaxLoopCountPropertyName:
					MaxLoopCount = reader.GetIntValue();
					break;
				case IsLoggingPropertyName:
					IsLogging = reader.GetBoolValue();
					break;
				case SerializeToMemoryPropertyName:
					SerializeToMemory = reader.GetBoolValue();
					break;
				case IsValidMetaIndex:
					IsValid = reader.GetBoolValue();
					break;
				case ParentSchemaUIdPropertyName:
					ParentSchemaUId = reader.GetGuidValue();
					break;
				// ReadInto and ReadOut bracket the nested reading, so the reader is back at this
				// level for the next key.
				case MappingsPropertyName:
					reader.ReadInto();
					Mappings.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case IsActiveVersionName:
					IsActiveVersion = reader.GetBoolValue();
					break;
				case IsDeliveredName:
					IsDelivered = reader.GetBoolValue();
					break;
				case VersionName:
					Version = reader.GetIntValue();
					break;
				case StudioFreeProcessUrlName:
					StudioFreeProcessUrl = reader.GetStringValue();
					break;
				case UseSystemSecurityContextPropertyName:
					UseSystemSecurityContext = reader.GetBoolValue();
					break;
				// The key "BK20" is only read, never written. It sets EntitySchemaUId the same way
				// as its current key, so meta data saved under either key still loads.
				case "BK20":
				case EntitySchemaUIdPropertyName:
					EntitySchemaUId = reader.GetGuidValue();
					break;
				case NotificationCaptionMetaIndex:
					reader.ReadInto();
					NotificationCaption.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// After all meta values are applied, localizable values are set up and loaded, which
		/// includes the notification caption.
		/// </summary>
		protected override void CompleteApplyingMetaDataValues() {
			base.CompleteApplyingMetaDataValues();
			LoadResources();
		}

		protected virtual void LoadResources() {
			InitializeLocalizableValues();
			LoadLocalizableValues();
		}
		
		/// <summary>
		/// In this class GetIncorrectElementNames returns an empty list, so this check throws
		/// ValidateException only when a derived class reports incorrect elements.
		/// </summary>
		protected virtual void CheckSchemaHasInvalidElements() {
			var incorrectElementNames = GetIncorrectElementNames();
			if (incorrectElementNames.IsEmpty()) {
				return;
			}

			var validateMessage = BuildProcessInvalidErrorMessage(incorrectElementNames);
			throw new ValidateException(validateMessage);
		}

		#endregion
		
		#region ---- IProcessSchemaElement Members ----

		/// <summary>
		/// This base version returns an empty list; derived schemas supply the validation.
		/// GetHasInvalidElements uses this list, whereas Verify uses GetIncorrectElementNames.
		/// </summary>
		internal virtual List<string> GetInvalidElementNames(string ownerSchemaName = null, List<Guid> validatedSchemaUIds = null) {
			return new List<string>();
		}

		internal virtual List<IncorrectFlowElement> GetIncorrectElementNames(string ownerSchemaName = null, List<Guid> validatedSchemaUIds = null) {
			return new List<IncorrectFlowElement>();
		}

		#endregion

		#region ---- IParametrizedProcessSchemaElement Members ----

		[Obsolete("7.18.4 | Method is not in use and will be removed in upcoming releases.")]
		internal virtual FlowSchema GenerateAndSaveFlowSchema(IProcessComponentSetStateService stateService = null) {
			var currentUser = SchemaManager.AppConnection.SystemUserConnection.CurrentUser;
			var flowSchema = GenerateFlowSchema();
			SaveFlowSchema(currentUser.Id, flowSchema);
			return flowSchema;
		}

		internal FlowSchema GenerateFlowSchema() {
			return DependencyFactory.FlowSchemaGenerator.Generate();
		}

		/// <summary>
		/// Always saves to the engine state service when saving is needed. With parameter data
		/// optimization on, it also stores UTF-8 bytes and the parameter path set in
		/// FlowSchemaStorage. It then clears the cached data so that readers reload the new
		/// version.
		/// </summary>
		internal void SaveFlowSchema(Guid contactId, FlowSchema flowSchema) {
			if (!NeedSaveFlowSchema) {
				return;
			}
			GetFlowEngineStateService().SaveFlowSchema(flowSchema);
			if (UseParameterDataOptimization) {
				var data = StringUtilities.ToUtf8Bytes(flowSchema.Serialize());
				var storage = DependencyFactory.FlowSchemaStorage;
				storage.SaveFlowSchema(Id, contactId, data);
				var parameterPaths = GetProcessParameterPaths(flowSchema);
				storage.SaveParameterPaths(Id, parameterPaths);
				ClearCachedFlowSchemaData();
			}

		}
		
		/// <summary>
		/// The state service is asked to remove the flow schema only if it implements
		/// IFlowSchemaStateService. The storage removal and cache clear run under the shared lock,
		/// so they do not interleave with a load in ForceGetFlowSchema.
		/// </summary>
		internal void RemoveFlowSchema() {
			if (!NeedSaveFlowSchema) {
				return;
			}
			(GetFlowEngineStateService() as IFlowSchemaStateService)?.RemoveFlowSchema(Id);
			if (UseParameterDataOptimization) {
				var storage = DependencyFactory.FlowSchemaStorage;
				lock (_lockObject) {
					storage.RemoveFlowSchema(Id);
					ClearCachedFlowSchemaData();
				}
			}
		}

		internal virtual IProcessComponentSetStateService GetFlowEngineStateService() {
			return ProcessServiceProvider.GetInstance().InternalFlowEngineStateService;
		}

		/// <summary>
		/// Order matters here: a disabled schema fails with ProcessSchemaIsNotEnabledException
		/// before any element validation runs.
		/// </summary>
		internal virtual void Verify(ProcessStartType startType = ProcessStartType.None) {
			if (!GetIsEnabled()) {
				throw new ProcessSchemaIsNotEnabledException(CommonProcessUtilities.GetNameOrCaption(this));
			}
			CheckSchemaHasInvalidElements();
		}

		internal abstract bool GetIsEnabled();

		/// <summary>
		/// Yields only the notification caption here and creates it lazily if needed.
		/// </summary>
		internal virtual IEnumerable<BaseProcessSchemaElement> GetBaseSchemaElements() {
			yield return NotificationCaption;
		}

		internal abstract IEnumerable<IProcessSchemaSignalEvent> GetStartSignalsMetaInfo();
		
		internal bool GetHasInvalidElements() {
			return GetInvalidElementNames().IsNotEmpty();
		}
		
		/// <summary>
		/// The element for signalUId must allow background mode, and CommonProcessUtilities must
		/// not require a start background token for it.
		/// </summary>
		internal virtual bool GetUseBackgroundMode(Guid signalUId) {
			if (!UseBackgroundMode) {
				return false;
			}
			var element = BaseElements.GetByUId(signalUId);
			return element.UseBackgroundMode && !CommonProcessUtilities.ShouldUseStartBackgroundToken(element, this);
		}

		internal virtual bool GetCanStartInBackgroundMode() {
			return TryGetBackgroundStartEvent(out var schemaElement)
				&& !CommonProcessUtilities.ShouldUseStartBackgroundToken(schemaElement, this);
		}

		internal virtual bool GetHasBackgroundStartEvent() {
			return TryGetBackgroundStartEvent(out _);
		}

		/// <summary>
		/// The useParameterDataOptimization argument chooses the path here, while SaveFlowSchema
		/// checks the UseParameterDataOptimization property, and the two can differ. On the
		/// optimized path, the cache is checked once without the lock and again after taking it, so
		/// only one thread loads or generates the schema.
		/// </summary>
		internal virtual FlowSchema ForceGetFlowSchema(Guid contactId, bool useParameterDataOptimization) {
			if (!NeedSaveFlowSchema) {
				return GenerateFlowSchema();
			}
			if (!useParameterDataOptimization) {
				return ForceGetFlowSchemaFromComponentSetStateService(contactId);
			}
			if (TryGetCachedFlowSchema(out var cachedSchema)) {
				return cachedSchema;
			}
			lock (_lockObject) {
				if (TryGetCachedFlowSchema(out cachedSchema)) {
					return cachedSchema;
				}
				_flowSchemaData = FindFlowSchemaDataFromStorage();
				FlowSchema flowSchema;
				if (StringUtilities.IsNullOrEmpty(_flowSchemaData)) {
					flowSchema = GenerateFlowSchema();
					// When the property is on, SaveFlowSchema clears the cache. That is why the
					// serialized data and the initialized flag are set afterwards, not before, so
					// the newly generated schema stays cached.
					SaveFlowSchema(contactId, flowSchema);
					_flowSchemaData = flowSchema.Serialize();
				} else {
					flowSchema = FlowSchema.Deserialize(_flowSchemaData);
				}
				_isInitializedFlowSchemaData = true;
				return flowSchema;
			}
		}

		#endregion

		#region ---- IProcessElementMetaInfo Members ----

		public override void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName) {
			base.InitializeLocalizableValues(resourceManagerName, resourceGroupName);
			// The notification caption's resource group joins the schema's group name and the
			// parameter name with a dot.
			NotificationCaption.InitializeLocalizableValues(Storage, resourceManagerName,
				StringUtilities.ConcatIfNotEmpty(new[] { resourceGroupName, NotificationCaption.Name}, "."));
		}

		public override void GetLocalizableValues(ICollection<LocalizableValue> values, bool shouldIncludeInherited) {
			base.GetLocalizableValues(values, shouldIncludeInherited);
			NotificationCaption.GetLocalizableValues(values, shouldIncludeInherited);
		}
		
		public override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			NotificationCaption.LoadLocalizableValues();
		}

		#endregion

		#region ---- Persistence ----

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(SerializeToDBPropertyName, SerializeToDB, false);
			writer.WriteValue(IsLoggingPropertyName, IsLogging, true);
			writer.WriteValue(SerializeToMemoryPropertyName, SerializeToMemory, true);
			writer.WriteValue(IsValidMetaIndex, IsValid, true);
			// The third argument of each call is the default passed to the writer. These defaults
			// match the property initializers, for example true for IsLogging and 100 for
			// MaxLoopCount. Reading MaxLoopCount here triggers its lazy lookup if it was never
			// set.
			writer.WriteValue(MaxLoopCountPropertyName, MaxLoopCount, 100);
			writer.WriteValue(ParentSchemaUIdPropertyName, ParentSchemaUId, Guid.Empty);
			writer.WriteValue(IsActiveVersionName, IsActiveVersion, true);
			writer.WriteValue(IsDeliveredName, IsDelivered, false);
			writer.WriteValue(VersionName, Version, 0);
			writer.WriteValue(StudioFreeProcessUrlName, StudioFreeProcessUrl, string.Empty);
			writer.WriteValue(UseSystemSecurityContextPropertyName, UseSystemSecurityContext, false);
			writer.WriteValue(EntitySchemaUIdPropertyName, EntitySchemaUId, Guid.Empty);
			writer.WriteStartCollection(MappingsPropertyName);
			Mappings.WriteMetaData(writer);
			writer.WriteFinishCollection();
			// The notification caption is written only while process remindings are enabled,
			// whereas ApplyMetaDataValue reads it whenever the key is present.
			if (GlobalAppSettings.UseProcessRemindings) {
				writer.WriteStartObject(NotificationCaptionMetaIndex);
				NotificationCaption.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		#endregion

		#region ---- IProcessParametersMetaInfo Members ----

		public abstract void SynchronizeParameters();

		/// <summary>
		/// Builds a new collection from Parameters and appends a fresh Caption parameter unless one
		/// with the same UId already exists. The notification caption is added the same way, but
		/// only when process remindings are enabled; it is the schema's cached NotificationCaption
		/// instance, not a new object.
		/// </summary>
		public ProcessSchemaParameterCollection ForceGetParameters() {
			var parameters = new ProcessSchemaParameterCollection(Parameters);
			var captionParameter = CreateCaptionProcessSchemaParameter();
			if (parameters.FindByUId(captionParameter.UId) == null) {
				parameters.Add(captionParameter);
			}
			if (!GlobalAppSettings.UseProcessRemindings) {
				return parameters;
			}
			var notificationCaptionParameter = NotificationCaption;
			if (parameters.FindByUId(notificationCaptionParameter.UId) == null) {
				parameters.Add(NotificationCaption);
			}
			return parameters;
		}

		#endregion

		#region ---- Methods ----

		/// <summary>
		/// Delegates creation of the runtime process to the shared ProcessServiceProvider instance,
		/// passing this schema and the caller's connection.
		/// </summary>
		public virtual Process CreateProcess(UserConnection userConnection) {
			return ProcessServiceProvider.GetInstance().CreateProcessComponentSet(userConnection, this);
		}

		#endregion
	}
}
