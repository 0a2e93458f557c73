/*
 * Models a process diagram as schema metadata: lane sets, flow elements, artifacts, execution
 * contexts and labels live in collections created on first access, are read from and written to
 * metadata under short keys, and are also written to or read from a separate UI data layout.
 * Nearly every lookup runs through the private GetBaseElements iterator, which walks schema
 * parameters, lane sets and lanes, the nested flow element tree, artifacts and labels in a fixed
 * order; name and UId searches, validation, localization and removal all build on it. Removal has
 * two steps: PrepareForRemoveElement gathers an element with its dependent flows, associations,
 * nested elements and parameters, then RemoveProcessSchemaBaseElement deletes connections first
 * and the rest after. The parent schema is resolved lazily and cached until ParentSchemaUId
 * changes, and AssignParentSchema replaces inherited content with clones of the parent's.
 */
namespace DorraVex.Core.Process
{

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using DorraVex.Common;
	using DorraVex.Core.Packages;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	
	
	#region Class ProcessSchema

	// The DesignModeProperty attributes tie each designer property to the metadata key it is
	// stored under. Where the same key also appears among the private constants below, such as the
	// lane set, flow element and artifact keys, the two are separate copies of one string, so
	// editing only one of them would make them name different keys.
	[MetaType("{21B591D1-1B7F-4483-AA3D-1707D34F2D8F}")]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeGroup(Name = "Appearance", Position = 2)]
	[DesignModeGroup(Name = "Behaviour", Position = 5)]
	[DesignModeProperty(Name = "Name", Group = "General", IsRequired = true)]
	[DesignModeProperty(Name = "Caption", Group = "Appearance", Position = 1, OverrideResources = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit, IsRequired = true)]
	[DesignModeProperty(Name = "Group", Group = "Appearance", Position = 2, UsageType = DesignModeUsageType.None,
		ValuesProvider = "LocalizableStringProvider",
		Editor = "xtype=localizabletextedit")]
	[DesignModeProperty(Name = "ParametersEditPageSchemaUId", Position = 3, Group = "General",
		UsageType = DesignModeUsageType.None, MetaPropertyName = "BK17")]
	[DesignModeProperty(Name = "UsageType", Position = 4, IsRequired = true, Group = "General", MetaPropertyName = "BK16",
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "TaskFillDefColor", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK1")]
	[DesignModeProperty(Name = "SequenceFlowStrokeDefColor", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK2")]
	[DesignModeProperty(Name = "FlowElements", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK4",
		MixedCollectionItemTypesProvider = typeof(ProcessSchemaFlowElementTypesProvider))]
	[DesignModeProperty(Name = "LaneSets", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK3")]
	[DesignModeProperty(Name = "Artifacts", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK5",
		MixedCollectionItemTypesProvider = typeof(ProcessSchemaArtifactTypesProvider))]
	[DesignModeProperty(Name = "IsExpanded", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK6")]
	[DesignModeProperty(Name = "Size", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK7")]
	[DesignModeProperty(Name = "Associations", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK9")]
	[DesignModeProperty(Name = "IsEmbedded", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK10")]
	[DesignModeProperty(Name = "HideInheritedElement", UsageType = DesignModeUsageType.None, DefValue = true, MetaPropertyName = "BK14")]
	[DesignModeProperty(Name = "Tag", Group = "General", Position = 10, MetaPropertyName = "BK18", UsageType = DesignModeUsageType.Advanced)]
	[DesignModeProperty(Name = "IsLogging", UsageType = DesignModeUsageType.General, MetaPropertyName = "IJ3",
		Group = "Behaviour", Position = 13, DefValue = true)]
	[DesignModeProperty(Name = "SerializeToDB", UsageType = DesignModeUsageType.General, MetaPropertyName = "IJ1",
		Group = "Behaviour", Position = 14)]
	[DesignModeProperty(Name = "SerializeToMemory", UsageType = DesignModeUsageType.General, MetaPropertyName = "IJ4",
		Group = "Behaviour", Position = 15, DefValue = true)]
	[DesignModeProperty(Name = "MaxLoopCount", Group = "Behaviour", Position = 16, DefValue = 0, MetaPropertyName = "IJ2",
		UsageType = DesignModeUsageType.Advanced)]
	[DesignModeProperty(Name = "ExecutionContexts", UsageType = DesignModeUsageType.None, MetaPropertyName = "BK24",
		ForeignPackageEditMode = ForeignPackageEditMode.ItemsAdd | ForeignPackageEditMode.ItemsMove)]
	[DesignModeProperty(Name = "ExtendParent", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsCreatedInSvg", MetaPropertyName = "BK29", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsInterpretable", MetaPropertyName = "BK30", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "UseForceCompile", MetaPropertyName = "BK31",  Group = "Behaviour", Position = 17,
		UsageType = DesignModeUsageType.General)]
	[DesignModeProperty(Name = "MethodsBody", MetaPropertyName = "BK32", UsageType = DesignModeUsageType.NuiDesigner)]
	[DesignModeProperty(Name = "CompiledMethodsBody", MetaPropertyName = "BK33", UsageType = DesignModeUsageType.NuiDesigner)]
	[DesignModeProperty(Name = "CultureName", MetaPropertyName = "BK34", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "Enabled", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = "BK36")]
	[DesignModeProperty(Name = "IsActiveVersion", MetaPropertyName = "IJ7", UsageType = DesignModeUsageType.NuiDesigner,
		Group = "Behaviour", IsRequired = true)]
	[DesignModeProperty(Name = "IsDelivered", MetaPropertyName = "IJ8", UsageType = DesignModeUsageType.NuiDesigner,
		Group = "Behaviour")]
	[DesignModeProperty(Name = "Labels", UsageType = DesignModeUsageType.None, MetaPropertyName = "Labels")]
	public class ProcessSchema : BaseProcessSchema, ISchemaManagerSchema<ProcessSchema>, IUIDataSerializable,
		IProcessSchemaFlowElementsContainer, IProcessSchemaSerializable
	{

		#region Constants: private

		// Metadata keys matched by ApplyMetaDataValue and emitted by WriteMetaData. Not every key
		// goes both ways. The obsolete version and validity keys are only read. The embedded and
		// enabled keys are only written, so on load those values come from their computed getters
		// rather than from the stored data.
		private const string TaskFillDefColorPropertyName = "BK1";
		private const string SequenceFlowStrokeDefColorPropertyName = "BK2";
		private const string LaneSetsPropertyName = "BK3";
		private const string FlowElementsPropertyName = "BK4";
		private const string ArtifactsPropertyName = "BK5";
		private const string IsExpandedPropertyName = "BK6";
		private const string SizePropertyName = "BK7";
		private const string AssociationsPropertyName = "BK9";
		private const string IsEmbeddedPropertyName = "BK10";
		private const string ParametersPropertyName = "BK12";
		private const string HideInheritedElementPropertyName = "BK14";
		private const string UsageTypePropertyName = "BK16";
		private const string ParametersEditPageSchemaUIdPropertyName = "BK17";
		private const string TagPropertyName = "BK18";
		private const string ExecutionContextsMetaPropertyName = "BK24";
		private const string VersionObsoleteMetaIndex = "BK25";
		private const string ExecutionContextsName = "ExecutionContexts";
		private const string IsCreatedInSvgPropertyName = "BK29";
		private const string IsInterpretablePropertyName = "BK30";
		private const string UseForceCompilePropertyName = "BK31";
		private const string MethodsBodyPropertyName = "BK32";
		private const string CompiledMethodsBodyPropertyName = "BK33";
		private const string CultureNamePropertyName = "BK34";
		private const string IsValidPropertyNameObsolete = "BK35";
		private const string EnabledPropertyName = "BK36";

		private const string LabelsPropertyName = "Labels";

		#endregion

		#region Fields: private

		// Created on the first read of DependencyFactory and reused after that.
		private IProcessSchemaDependencyFactory _dependencyFactory;
		private Guid _parentSchemaUId;
		// Created on the first read of Compressor; in this class only the Zip property setters use
		// it.
		private CompressionUtilities _compressor;
		// Set once in the constructors. The main constructor casts the ISchemaManager argument to
		// get it, and the copy constructor takes it from the source schema.
		private readonly ProcessSchemaManager _processSchemaManager;

		// Backing fields for the collection properties below. Each stays null until its getter
		// creates an empty collection owned by this schema. The copy constructor fills only those
		// whose source collection has items.
		private ProcessSchemaFactoryMetaItemCollection<ProcessSchemaLabel> _labels;
		private ProcessSchemaLaneSetCollection _laneSets;
		private ProcessSchemaFlowElementCollection _flowElements;
		private ProcessSchemaArtifactCollection _artifacts;
		// Tells whether _parentSchema holds a resolved answer. While it is false, the ParentSchema
		// getter runs its lookup chain. Assigning ParentSchemaUId resets it to false.
		private bool _isParentSchemaInitialized;
		// Holds the result of the manual-start scan behind HasManualStartElement; the scan is
		// passed to GetOrInitValue as its initializer.
		private readonly ValueCache<bool> _hasManualStartElement = new ValueCache<bool>();
		private ProcessSchema _parentSchema;
		private LocalizableString _group;
		private ProcessSchemaParameterCollection _executionContexts;

		#endregion

		#region Constructors: Public

		// The manager argument is cast to ProcessSchemaManager, so any other ISchemaManager
		// implementation fails here with InvalidCastException. InitializeBaseElements is virtual
		// and is called from this constructor, so an override in a derived class runs before that
		// class's own constructor body.
		public ProcessSchema(ISchemaManager processSchemaManager)
				: base(processSchemaManager) {
			_processSchemaManager = (ProcessSchemaManager)processSchemaManager;
			InitializeBaseElements();
		}

		// Setting OwnerSchema makes IsEmbedded true. An embedded schema skips resource loading and
		// localizable initialization, and its ParentSchema can fall back to the owner's events
		// schema.
		public ProcessSchema(ISchemaManager processSchemaManager, ProcessBasedSchema ownerSchema)
				: this(processSchemaManager) {
			OwnerSchema = ownerSchema;
		}

		// Copy constructor used by Clone. The lane set, flow element, artifact and execution
		// context collections are rebuilt through their copy constructors only when the source has
		// items. Otherwise the field stays null and the lazy getter creates an empty collection
		// later. Labels are copied one by one through the ProcessSchemaLabel copy constructor.
		// Every copied collection is re-parented to this schema through ParentMetaSchema, and
		// Group is assigned through its merging setter.
		public ProcessSchema(ProcessSchema source)
				: base(source) {
			ParentMetaSchema = this;
			_processSchemaManager = source.ProcessSchemaManager;
			Group = source.Group;
			if (!source.LaneSets.IsNullOrEmpty()) {
				_laneSets = new ProcessSchemaLaneSetCollection(source.LaneSets) { ParentMetaSchema = this };
			}
			if (!source.FlowElements.IsNullOrEmpty()) {
				_flowElements = new ProcessSchemaFlowElementCollection(source.FlowElements) { ParentMetaSchema = this };
			}
			if (!source.Artifacts.IsNullOrEmpty()) {
				_artifacts = new ProcessSchemaArtifactCollection(source.Artifacts) { ParentMetaSchema = this };
			}
			if (!source.ExecutionContexts.IsNullOrEmpty()) {
				_executionContexts = new ProcessSchemaParameterCollection(source.ExecutionContexts) { ParentMetaSchema = this };
			}
			if (!source.Labels.IsNullOrEmpty()) {
				_labels = new ProcessSchemaFactoryMetaItemCollection<ProcessSchemaLabel> { ParentMetaSchema = this };
				foreach (ProcessSchemaLabel label in source.Labels) {
					_labels.Add(new ProcessSchemaLabel(label));
				}
			}
			SequenceFlowStrokeDefColor = source.SequenceFlowStrokeDefColor;
			IsInitialized = true;
			TaskFillDefColor = source.TaskFillDefColor;
			SequenceFlowStrokeDefColor = source.SequenceFlowStrokeDefColor;
			IsExpanded = source.IsExpanded;
			Size = source.Size;
			UsageType = source.UsageType;
			ParametersEditPageSchemaUId = source.ParametersEditPageSchemaUId;
			Tag = source.Tag;
			IsValid = source.IsValid;
			IsInterpretable = source.IsInterpretable;
			IsCreatedInSvg = source.IsCreatedInSvg;
			CultureName = source.CultureName;
			MethodsBody = source.MethodsBody;
			CompiledMethodsBody = source.CompiledMethodsBody;
		}

		#endregion

		#region Properties: private

		// True when at least one flow element anywhere in the nested tree gets Manual from
		// GetElementStartType. That method already reports None for any element that is the target
		// of a sequence flow, so a manual-start element with an incoming flow does not count.
		private bool HasManualStartElement => _hasManualStartElement.GetOrInitValue(() =>
			GetFlowElements().Any(element => GetElementStartType(element) == ProcessStartType.Manual));

		#endregion

		#region Properties: protected

		internal override IProcessSchemaDependencyFactory DependencyFactory => _dependencyFactory ?? (_dependencyFactory =
			new ProcessSchemaDependencyFactory(this));

		// Builds a new ProcessSchemaBaseElements wrapper on every read instead of caching one.
		internal override IBaseProcessSchemaElements BaseElements => new ProcessSchemaBaseElements(this);

		// Read from the global application settings on each access, so this value is not stored
		// with the schema.
		internal override bool UseBackgroundMode => GlobalAppSettings.UseBackgroundProcessMode;

		#endregion

		#region Properties: Public

		// The extra property names are the C# property names themselves, produced with nameof, so
		// renaming a property changes its extra property name too.
		public static string IsInterpretableExtraPropertyName => nameof(IsInterpretable);

		public static string UseForceCompileExtraPropertyName => nameof(UseForceCompile);

		public override IManager Manager => _processSchemaManager;

		/// <summary>
		/// Устанавливает или возвращает цвет заливки задач по умолчанию.
		/// </summary>
		[MetaTypeProperty("{A3D976B6-D67A-4016-B0A3-492439C663EE}")]
		public Color TaskFillDefColor { get; set; } = Color.FromArgb(255, 255, 255, 255);

		/// <summary>
		/// Устанавливает или возвращает цвет линий потоков по умолчанию.
		/// </summary>
		[MetaTypeProperty("{39D91C75-549A-4203-90DC-DE16A79C1FAE}")]
		public Color SequenceFlowStrokeDefColor { get; set; } = Color.FromArgb(255, 187, 187, 187);

		/// <summary>
		/// Устанавливает или возвращает тип использования схемы процесса.
		/// </summary>
		[MetaTypeProperty("{90EB016F-6ABD-4798-B3EB-A2E86E4472B2}")]
		public ProcessSchemaUsageType UsageType { get; set; } = ProcessSchemaUsageType.Advanced;

		/// <summary>
		/// Устанавливает или возвращает флаг последовательной нумерации
		/// процесса.
		/// </summary>
		public override bool ItemsSequentiallyNumbered => true;

		/// <summary>
		/// Устанавливает или возвращает идентификатор родительского объекта.
		/// </summary>
		public override Guid ParentSchemaUId
		{
			get
			{
				return _parentSchemaUId;
			}
			// Changing the UId drops the cached parent and clears the initialized flag, so the
			// next ParentSchema read resolves the parent again from the new UId.
			set
			{
				_parentSchemaUId = value;
				_parentSchema = null;
				_isParentSchemaInitialized = false;
			}
		}

		/// <summary>
		/// Устанавливает или возвращает флаг, показывающий, что схему процесса можно интерпретировать.
		/// </summary>
		[MetaTypeProperty("{34D1D899-A5DD-410F-A4D2-D37B1492736D}", IsExtraProperty = true, DefValue = false)]
		public override bool IsInterpretable { get; set; }

		// Asked from the manager by schema Id on every read. It is not stored in this object, yet
		// WriteMetaData writes its current value with true as the default.
		public virtual bool Enabled => _processSchemaManager.GetIsProcessEnabled(Id);
		public CompressionUtilities Compressor => _compressor ?? (_compressor = new CompressionUtilities());

		public ProcessSchemaManager ProcessSchemaManager => _processSchemaManager;

		/// <summary>
		/// Устанавливает или возвращает имя культуры, в которой разработана схема процесса.
		/// </summary>
		[MetaTypeProperty("{42862B57-534B-4D17-843D-B40990C0983C}", DefValue = "", IsExtraProperty = false)]
		public string CultureName { get; set; }

		// Created empty and owned by this schema on first read. The setter replaces the collection
		// without re-parenting the new one.
		public ProcessSchemaFactoryMetaItemCollection<ProcessSchemaLabel> Labels
		{
			get => _labels ?? (_labels = new ProcessSchemaFactoryMetaItemCollection<ProcessSchemaLabel> { ParentMetaSchema = this });
			set => _labels = value;
		}

		/// <summary>
		/// Устанавливает или возвращает коллекцию определений пулов.
		/// </summary>
		[MetaTypeProperty("{193C0DA1-CECE-421f-8335-EFA1E0D079A2}")]
		public ProcessSchemaLaneSetCollection LaneSets
		{
			get => _laneSets
				?? (_laneSets = new ProcessSchemaLaneSetCollection { ParentMetaSchema = this });
			set => _laneSets = value;
		}

		/// <summary>
		/// Устанавливает или возвращает коллекцию основных элементов схемы процесса.
		/// </summary>
		public ProcessSchemaFlowElementCollection FlowElements => _flowElements
			?? (_flowElements = new ProcessSchemaFlowElementCollection(this) { ParentMetaSchema = this });

		/// <summary>
		/// Устанавливает или возвращает коллекцию артефактов схемы процесса.
		/// </summary>
		public ProcessSchemaArtifactCollection Artifacts => _artifacts
			?? (_artifacts = new ProcessSchemaArtifactCollection(this) { ParentMetaSchema = this });

		/// <summary>
		/// Устанавливает или возвращает флаг, показывающий, что схема процесса развернута.
		/// </summary>
		public bool IsExpanded { get; set; }

		/// <summary>
		/// Устанавливает или возвращает размер схемы процесса.
		/// </summary>
		public Size Size { get; set; }

		/// <summary>
		/// Устанавливает или возвращает схему-владельца.
		/// </summary>
		public ProcessBasedSchema OwnerSchema { get; set; }

		/// <summary>
		/// Устанавливает или возвращает схему-предка.
		/// </summary>
		public virtual ProcessSchema ParentSchema
		{
			// Resolves the parent once and caches it. With an empty ParentSchemaUId, an embedded
			// schema takes the events schema of its owner's parent process-based schema. Otherwise
			// the UId is looked up either from metadata or among loaded instances, depending on
			// IsDeserializedFromMetaData, and the owner route is the fallback when nothing is
			// found. If every route yields null, the manager's DefSchema is used. For example, a
			// schema with no owner and an empty UId resolves straight to DefSchema.
			get
			{
				if (!_isParentSchemaInitialized) {
					if (GuidUtilities.IsEmpty(ParentSchemaUId)) {
						if (OwnerSchema != null) {
							_parentSchema = OwnerSchema.ParentProcessBasedSchema.EventsProcessSchema;
						}
					} else {
						_parentSchema = IsDeserializedFromMetaData
							? ProcessSchemaManager.FindInstanceFromMetaData(ParentSchemaUId)
							: ProcessSchemaManager.FindInstanceByUId(ParentSchemaUId);

						if (_parentSchema == null && OwnerSchema != null) {
							_parentSchema = OwnerSchema.ParentProcessBasedSchema.EventsProcessSchema;
						}
					}

					if (_parentSchema == null) {
						_parentSchema = ProcessSchemaManager.DefSchema;
					}

					_isParentSchemaInitialized = true;
				}
				return _parentSchema;
			}
			// Stores the UId of the given schema and marks the cache as resolved. Assigning null
			// therefore makes the getter return null, without running the fallback chain, until
			// ParentSchemaUId is set again.
			set
			{
				_parentSchemaUId = value == null ? Guid.Empty : value.UId;
				_parentSchema = value;
				_isParentSchemaInitialized = true;
			}
		}

		/// <summary>
		/// Устанавливает или возвращает флаг, показывающий, что схема процесса является встроенной.
		/// </summary>
		public bool IsEmbedded => OwnerSchema != null;

		/// <summary>
		/// Устанавливает или возвращает коллекцию ассоциаций.
		/// </summary>
		public ProcessSchemaAssociationCollection Associations { get; set; }

		/// <summary>
		/// Возвращает значение по умолчанию, указывающее, что
		/// отображение унаследованных элементов схему текущего процесса отключен.
		/// </summary>
		public bool HideInheritedElement => true;

		/// <summary>
		/// Устанавливает или возвращает подгруппу(и) схемы процесса.
		/// </summary>
		[MetaTypeProperty("{F9977E74-B9BD-42EB-9C5A-51378FCDF136}")]
		public LocalizableString Group {
			// Creates an empty localizable string on first read, so callers never receive null.
			get {
				return _group ?? (_group = new LocalizableString());
			}
			// Passes the current value, possibly still null, and the new one to
			// LocalizableString.Merge, and keeps Merge's result instead of storing the argument
			// directly.
			set {
				_group = LocalizableString.Merge(_group, value);
			}
		}

		/// <summary>
		/// Устанавливает или возвращает идентификатор схемы страницы
		/// с настройками параметров процесса.
		/// </summary>
		[MetaTypeProperty("{D1C73D13-72F1-4C6A-B451-129160B29A59}")]
		public Guid ParametersEditPageSchemaUId { get; set; }

		/// <summary>
		/// Устанавливает или возвращает флаг, показывающий, что процесс нарисован в svg-файле.
		/// </summary>
		[MetaTypeProperty("{A6563EC9-84EE-4106-896B-D4A65CF9D357}", IsExtraProperty = true, DefValue = false)]
		public bool IsCreatedInSvg { get; set; }

		/// <summary>
		/// Устанавливает или возвращает коллекцию параметров исполняемого процесса.
		/// </summary>
		[MetaTypeProperty("{E2691446-DE82-4C7E-ACE5-0664D62A8783}")]
		public ProcessSchemaParameterCollection ExecutionContexts
		{
			// Read-only. The collection is created empty on first read and is filled through
			// ReadMetaData, AssignParentSchema or the copy constructor.
			get => _executionContexts
				?? (_executionContexts = new ProcessSchemaParameterCollection { ParentMetaSchema = this });
		}

		/// <summary>
		/// Устанавливает или возвращает коллекцию измененных методов.
		/// </summary>
		public Dictionary<Guid, ChangedSchemaMethod> ChangedMethods { get; set; }

		/// <summary>
		/// Устанавливает или возвращает флаг, указывающий, что необходимо перекомпилировать и
		/// выгрузить все сборки пространств имен процесса и его подпроцессов перед открытием
		/// схемы процесса.
		/// </summary>
		[MetaTypeProperty("{69F4767A-DAAC-4AEA-8B6D-D6A749C88FA5}", IsExtraProperty = true, DefValue = false)]
		public bool UseForceCompile { get; set; }

		/// <summary>
		///  Устанавливает или возвращает сжатое тело методов схемы.
		/// </summary>
		public byte[] ZipMethodsBody
		{
			get {
				return null;
			}
			// Unzips the bytes with Compressor and decodes them as UTF-8 straight into the backing
			// field, bypassing the MethodsBody setter.
			set {
				_methodsBody = System.Text.Encoding.UTF8.GetString(Compressor.UnZip(value));
			}
		}

		/// <summary>
		///  Устанавливает или возвращает сжатое тело скомпилированных методов схемы.
		/// </summary>
		public byte[] ZipCompiledMethodsBody
		{
			get {
				return null;
			}
			// Works like the ZipMethodsBody setter but fills the compiled methods body.
			set {
				_compiledMethodsBody = System.Text.Encoding.UTF8.GetString(Compressor.UnZip(value));
			}
		}

		// Starts as an empty string, and the getter also maps a stored null to empty.
		private string _methodsBody = string.Empty;

		/// <summary>
		/// Устанавливает или возвращает тело методов схемы
		/// </summary>
		[MetaTypeProperty("{BF1B5658-599D-4B23-81B7-B957B1EED892}", DefValue = "")]
		public string MethodsBody {
			// Never returns null, so GetMethodNames and WriteMetaData can compare it with the
			// empty string directly.
			get {
				return _methodsBody ?? string.Empty;
			}
			set {
				_methodsBody = value;
			}
		}

		private string _compiledMethodsBody = string.Empty;
		/// <summary>
		/// Устанавливает или возвращает тело скомпилированных методов схемы
		/// </summary>
		[MetaTypeProperty("{B9330065-962A-44E1-8603-333280C6D025}", DefValue = "")]
		public string CompiledMethodsBody {
			get {
				return _compiledMethodsBody ?? string.Empty;
			}
			set {
				_compiledMethodsBody = value;
			}
		}

		/// <summary>
		/// Устанавливает или возвращает Tag процесса.
		/// </summary>
		#region Property: Tag

		[MetaTypeProperty("{B45577EA-4ABB-40FF-8C73-5CE5BD613C05}", IsExtraProperty = true, DefValue = "")]
		public string Tag { get; set; } = string.Empty;

		#endregion

		#endregion

		#region Methods: private

		// Follows a sub-process element into its referenced schema and returns that schema's
		// invalid names, prefixed with this element's name. validatedSchemaUIds is shared through
		// the whole recursion. A schema whose UId is already listed is skipped, which stops cycles
		// such as A calling B calling A. The root schema's own UId is not listed up front, so a
		// sub-process pointing back at the root checks it once more before the guard applies. The
		// cast throws InvalidCastException if the element is not a ProcessSchemaSubProcess.
		private static List<string> GetInvalidSubProcessElementNames(string elementName, ProcessSchemaFlowElement element,
				List<Guid> validatedSchemaUIds) {
			var subProcess = (ProcessSchemaSubProcess)element;
			if (subProcess.Schema == null) {
				return new List<string>();
			}
			if (validatedSchemaUIds.Contains(subProcess.Schema.UId)) {
				return new List<string>();
			}
			validatedSchemaUIds.Add(subProcess.Schema.UId);
			return subProcess.Schema.GetInvalidElementNames(elementName, validatedSchemaUIds);
		}

		// Same walk and cycle guard as GetInvalidSubProcessElementNames, but collects validation
		// results instead of names.
		private static List<FlowElementValidators.IncorrectFlowElement> GetIncorrectSubProcessElementNames(string elementName,
				ProcessSchemaFlowElement element, List<Guid> validatedSchemaUIds) {
			var subProcess = (ProcessSchemaSubProcess)element;
			if (subProcess.Schema == null) {
				return new List<FlowElementValidators.IncorrectFlowElement>();
			}
			if (validatedSchemaUIds.Contains(subProcess.Schema.UId)) {
				return new List<FlowElementValidators.IncorrectFlowElement>();
			}
			validatedSchemaUIds.Add(subProcess.Schema.UId);
			return subProcess.Schema.GetIncorrectElementNames(elementName, validatedSchemaUIds);
		}

		// Uses the caption value when both the caption and its value exist, otherwise the element
		// name. With prefix "Main." and caption "Approve", the result is "Main.Approve".
		private static string GetInvalidElementName(BaseProcessSchemaElement element, string prefix) {
			string elementName = element.Caption?.Value ?? element.Name;
			return prefix + elementName;
		}

		// A null or empty owner name gives no prefix, while "Main" gives "Main.". Nested
		// sub-process names therefore chain as "Outer.Inner.Element".
		private static string GetInvalidElementNamePrefix(string ownerSchemaName) {
			if (!ownerSchemaName.IsNotNullOrEmpty()) {
				return string.Empty;
			}
			return ownerSchemaName + ".";
		}

		// Asks every parameter of each activity to refresh its source value format; parameters
		// without a source value are skipped.
		private static void ActualizeProcessParametersFormat(IEnumerable<ProcessSchemaActivity> processSchemaActivities) {

			foreach (ProcessSchemaActivity activity in processSchemaActivities) {
				activity.Parameters.ForEach(parameter => {
					if (parameter.SourceValue != null) {
						parameter.SourceValue.ActualizeFormatData();
					}
				});
			}
		}

		// Adds to methodNames the names of flow elements that carry code. Every element with code
		// "ST" is added. User tasks are added only when their after-save script is non-empty.
		// Event sub-processes are searched recursively. Elements with other codes, including other
		// containers, are not descended into.
		private static void InternalGetMethodNames(IEnumerable<ProcessSchemaFlowElement> flowElements, List<string> methodNames) {
			foreach (ProcessSchemaFlowElement element in flowElements) {
				switch (element.BpmnElementName) {
					case "ST":
						methodNames.Add(element.Name);
						break;
					case "UT":
						// Пользовательская задача
						var userTask = element as ProcessSchemaUserTask;
						// The as-cast guards against an element with this code that is not a
						// ProcessSchemaUserTask; such an element is ignored.
						if (userTask != null && userTask.AfterActivitySaveScript.IsNotNullOrEmpty()) {
							methodNames.Add(element.Name);
						}
						break;
					case "ESP":
						var subProcess = element as ProcessSchemaEventSubProcess;
						if (subProcess != null) {
							InternalGetMethodNames(subProcess.FlowElements, methodNames);
						}
						break;
				}
			}
		}

		// Turns every schema localizable string into a schema parameter and then empties the list,
		// so a second call adds nothing.
		private void ConvertLocalizableStrings() {
			foreach (SchemaLocalizableString str in LocalizableStrings) {
				Parameters.Add(new ProcessSchemaParameter(str));
			}
			LocalizableStrings.Clear();
		}

		// Moves methods out of the Methods collection into the two text bodies, appending each
		// generated body after a line break. Methods using the flow engine script version go into
		// MethodsBody without a visibility token; the rest go into CompiledMethodsBody with the
		// Private token. For example, with methods A (flow engine) and B (not), MethodsBody
		// becomes a line break plus A's body, and CompiledMethodsBody a line break plus B's. Both
		// bodies are overwritten, not extended, and Methods is cleared. With no methods the call
		// returns early and the stored bodies stay as they are.
		private void ActualizeProcessMethodsStorageFormat() {
			if (Methods.Count == 0) {
				return;
			}
			var methodsBody = new StringBuilder();
			var compiledMethodsBody = new StringBuilder();
			foreach (SchemaMethod method in Methods) {
				var visibility = method.UseFlowEngineScriptVersion
					? CodeGeneration.GeneratorTokenVisibility.None
					: CodeGeneration.GeneratorTokenVisibility.Private;
				var body = ProcessSchemaGeneratorNew.GenerateProcessMethodBody(SystemUserConnection, method, visibility);
				if (method.UseFlowEngineScriptVersion) {
					methodsBody.AppendLine().Append(body);
					continue;
				}
				compiledMethodsBody.AppendLine().Append(body);
			}
			MethodsBody = methodsBody.ToString();
			CompiledMethodsBody = compiledMethodsBody.ToString();
			Methods.Clear();
		}

		// Checks names in a fixed order: base elements, methods, usings, localizable strings, then
		// execution contexts, returning the first hit. GenerateItemUniqueIndex relies on this so
		// that a generated name clashes with none of these kinds.
		private MetaItem FindElementByName(string name) {
			MetaItem element = FindBaseElementByName(name);
			if (element == null) {
				element = Methods.FindByName(name);
			}
			if (element == null) {
				element = Usings.FindByName(name);
			}
			if (element == null) {
				element = LocalizableStrings.FindByName(name);
			}
			if (element == null) {
				element = ExecutionContexts.FindByName(name);
			}
			return element;
		}

		// Depth-first walk that yields each flow element, then the contents of that element if it
		// is a container, then moves to the next sibling; artifacts are not included. For a root
		// holding A (a container with B inside) and C, the order is A, B, C.
		private IEnumerable<ProcessSchemaFlowElement> GetFlowElementsFromContainer(IProcessSchemaFlowElementsContainer container) {
			foreach (ProcessSchemaFlowElement flowElement in container.FlowElements) {
				yield return flowElement;
				var flowElementsContainer = flowElement as IProcessSchemaFlowElementsContainer;
				if (flowElementsContainer == null) {
					continue;
				}
				foreach (ProcessSchemaFlowElement innerFlowElement in GetFlowElementsFromContainer(flowElementsContainer)) {
					yield return innerFlowElement;
				}
			}
		}

		// Writes one object named after the collection, with items Item0, Item1 and so on.
		// HideInheritedElement is always true, so inherited elements are skipped. The index only
		// advances for written items, so the numbering has no gaps. The type match in
		// FindBaseElementsByType also accepts subclasses by base type name.
		private void WriteBaseElementsUIData(DataWriter writer, Type type, string flowItemCollectionName) {
			writer.WriteStartObject(flowItemCollectionName);
			var index = 0;
			foreach (ProcessSchemaBaseElement baseElement in FindBaseElementsByType(type)) {
				if (HideInheritedElement && baseElement.IsInherited) {
					continue;
				}
				writer.WriteStartObject("Item" + index);
				baseElement.WriteUIData(writer);
				writer.WriteFinishObject();
				index++;
			}
			writer.WriteFinishObject();
		}

		// Leaves out a flow if the flow itself, its source or its target is inherited, or if
		// either end is a token. As a result, no written flow refers to an inherited end, which
		// the element sections also skip.
		private void WriteSequenceFlowsUIData(DataWriter writer) {
			writer.WriteStartObject("SequenceFlow");
			var index = 0;
			foreach (ProcessSchemaSequenceFlow flow in FindBaseElementsByType(typeof(ProcessSchemaSequenceFlow))) {
				if (HideInheritedElement && (flow.IsInherited || flow.SourceRef.IsInherited || flow.TargetRef.IsInherited ||
						flow.SourceRef.IsToken || flow.TargetRef.IsToken)) {
					continue;
				}
				writer.WriteStartObject("Item" + index);
				flow.WriteUIData(writer);
				writer.WriteFinishObject();
				index++;
			}
			writer.WriteFinishObject();
		}

		// Makes two passes over the same sub-process elements. Event-triggered ones go to
		// EventSubProcesses and all others to SubProcesses, and each section is numbered from
		// Item0 on its own.
		private void WriteSubProcessUIData(DataWriter writer) {
			writer.WriteStartObject("EventSubProcesses");
			var index = 0;
			foreach (ProcessSchemaBaseElement subProcessBaseElement in FindBaseElementsByType(typeof(ProcessSchemaSubProcess))) {
				if (HideInheritedElement && subProcessBaseElement.IsInherited) {
					continue;
				}
				var subProcess = (ProcessSchemaSubProcess)subProcessBaseElement;
				if (!subProcess.TriggeredByEvent) {
					continue;
				}
				writer.WriteStartObject("Item" + index);
				subProcessBaseElement.WriteUIData(writer);
				writer.WriteFinishObject();
				index++;
			}
			writer.WriteFinishObject();
			writer.WriteStartObject("SubProcesses");
			index = 0;
			foreach (ProcessSchemaBaseElement subProcessBaseElement in FindBaseElementsByType(typeof(ProcessSchemaSubProcess))) {
				if (HideInheritedElement && subProcessBaseElement.IsInherited) {
					continue;
				}
				var subProcess = (ProcessSchemaSubProcess)subProcessBaseElement;
				if (subProcess.TriggeredByEvent) {
					continue;
				}
				writer.WriteStartObject("Item" + index);
				subProcessBaseElement.WriteUIData(writer);
				writer.WriteFinishObject();
				index++;
			}
			writer.WriteFinishObject();
		}

		// Dispatches each section until the reader reaches an empty name. Sequence flows, flow
		// elements, events and data objects use the flow element reader, which tolerates a leading
		// ManagerElementUId. Containers, text annotations, associations and event sub-processes
		// use the base element reader. Any other section name, including the Tasks, Gateways,
		// LaneSets, Lanes, Groups and SubProcesses sections written by WriteUIData, is not
		// dispatched; the loop only calls Read and moves on.
		private void ReadItemUIData(DataReader reader) {
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				switch (reader.CurrentName) {
					case "SequenceFlow":
					case "FlowElements":
					case "Events":
					case "DataObjects":
						ReadFlowElementsUIData(reader);
						break;
					case "Containers":
					case "TextAnnotations":
					case "Associations":
					case "EventSubProcesses":
						ReadBaseElementsUIData(reader);
						break;
				}
				reader.Read();
			}
			reader.ReadOut();
		}

		// Returns Guid.Empty when the reader is not on an Id field. The callers then look up
		// Guid.Empty with GetBaseElementByUId, which throws ItemNotFoundException unless some
		// element has that UId.
		private Guid GetItemUIdFromUIData(DataReader reader) {
			if (string.CompareOrdinal(reader.CurrentName, "Id") != 0) {
				return Guid.Empty;
			}
			return reader.GetGuidValue();
		}

		// Enters the section, reads consecutive entries whose names start with Item, then leaves
		// the section.
		private void ReadFlowElementsUIData(DataReader reader) {
			reader.ReadInto();
			while (reader.CurrentName.StartsWith("Item")) {
				ReadFlowElementUIData(reader);
				reader.Read();
			}
			reader.ReadOut();
		}

		// An optional ManagerElementUId may come before Id inside a flow element entry and is
		// skipped before the UId is read. The matching element then reads the rest of its own
		// layout.
		private void ReadFlowElementUIData(DataReader reader) {
			reader.ReadInto();
			if (string.CompareOrdinal(reader.CurrentName, "ManagerElementUId") == 0) {
				reader.Read();
			}
			Guid uid = GetItemUIdFromUIData(reader);
			ProcessSchemaBaseElement baseElement = GetBaseElementByUId(uid);
			baseElement.ReadUIData(reader);
			reader.ReadOut();
		}

		private void ReadBaseElementsUIData(DataReader reader) {
			reader.ReadInto();
			while (reader.CurrentName.StartsWith("Item")) {
				ReadBaseElementUIData(reader);
				reader.Read();
			}
			reader.ReadOut();
		}

		// Like ReadFlowElementUIData, but expects Id as the first field of the entry.
		private void ReadBaseElementUIData(DataReader reader) {
			reader.ReadInto();
			Guid uid = GetItemUIdFromUIData(reader);
			ProcessSchemaBaseElement baseElement = GetBaseElementByUId(uid);
			baseElement.ReadUIData(reader);
			reader.ReadOut();
		}

		// Yields the container's flow elements in order. When shouldGetParameters is set, each
		// element is followed by its parameters, nested ones included. Next come the contents of
		// any nested container, and the container's artifacts are yielded only after all its flow
		// elements. Enumerating with parameters also sets each parameter's ContainerUId to the
		// owning element's UId, which RemoveElement later uses to find the collection to remove
		// the parameter from.
		private IEnumerable<ProcessSchemaBaseElement> GetBaseElementFromContainer(IProcessSchemaFlowElementsContainer container,
				bool shouldGetParameters) {
			foreach (ProcessSchemaFlowElement flowElement in container.FlowElements) {
				yield return flowElement;
				if (shouldGetParameters) {
					var parametrizedElement = flowElement as IParametrizedProcessSchemaElement;
					if (parametrizedElement != null) {
						foreach (ProcessSchemaParameter parameter in parametrizedElement.Parameters.GetParametersWithNested()) {
							parameter.ContainerUId = parametrizedElement.UId;
							yield return parameter;
						}
					}
				}
				var flowElementsContainer = flowElement as IProcessSchemaFlowElementsContainer;
				if (flowElementsContainer == null) {
					continue;
				}
				IEnumerable<ProcessSchemaBaseElement> innerProcessElements = GetBaseElementFromContainer(
					flowElementsContainer, shouldGetParameters);
				foreach (ProcessSchemaBaseElement innerProcessElement in innerProcessElements) {
					yield return innerProcessElement;
				}
			}
			foreach (ProcessSchemaArtifact artifact in container.Artifacts) {
				yield return artifact;
			}
		}

		// Lazy walk in this fixed order: schema parameters with nested ones, the notification
		// caption, execution contexts, each lane set followed by its lanes, the flow element and
		// artifact tree, then labels. FindBaseElement stops at the first match, so this order
		// decides which element wins when names repeat; for example, a schema parameter named like
		// a task is found before the task.
		private IEnumerable<ProcessSchemaBaseElement> GetBaseElements(bool shouldGetElementParameters) {
			foreach (ProcessSchemaParameter parameter in Parameters.GetParametersWithNested()) {
				yield return parameter;
			}
			yield return NotificationCaption;
			foreach (ProcessSchemaParameter parameter in ExecutionContexts) {
				yield return parameter;
			}
			foreach (ProcessSchemaLaneSet laneSet in LaneSets) {
				yield return laneSet;
				foreach (ProcessSchemaLane lane in laneSet.Lanes) {
					yield return lane;
				}
			}
			IEnumerable<ProcessSchemaBaseElement> innerProcessElements = GetBaseElementFromContainer(this,
				shouldGetElementParameters);
			foreach (ProcessSchemaBaseElement innerProcessElement in innerProcessElements) {
				yield return innerProcessElement;
			}
			foreach (ProcessSchemaLabel label in Labels) {
				yield return label;
			}
		}

		// Appends the simple names of all base types up to and including Object, nearest first.
		// For C deriving from B deriving from A, it adds B, A, Object. Matching is by simple name
		// only, so types with the same name in different namespaces count as the same type.
		private void GenereateParentTypes<TItem>(TItem type, Collection<string> parentTypeNames) where TItem : Type {
			if(type == null) {
				return;
			}
			if(parentTypeNames == null) {
				return;
			}
			parentTypeNames.Add(type.BaseType.Name);
			if(type.BaseType == typeof(object)) {
				return;
			}
			GenereateParentTypes(type.BaseType, parentTypeNames);
		}

		// Yields flow elements whose own type equals type or that derive from it by name, and
		// descends into nested containers whether or not the container itself matched. It then
		// does the same for the container's artifacts. Interfaces are never matched, because only
		// the base type chain is examined.
		private IEnumerable<ProcessSchemaBaseElement> FindBaseElementsFromContainerByType(Type type,
				IProcessSchemaFlowElementsContainer container) {
			Collection<string> parentTypeNames;
			foreach (ProcessSchemaFlowElement flowElement in container.FlowElements) {
				parentTypeNames = new Collection<string>();
				GenereateParentTypes(flowElement.GetType(), parentTypeNames);
				if (parentTypeNames.Contains(type.Name) || flowElement.GetType() == type) {
					yield return flowElement;
				}
				var flowElementsContainer = flowElement as IProcessSchemaFlowElementsContainer;
				if (flowElementsContainer == null) {
					continue;
				}
				foreach (ProcessSchemaBaseElement artifact in FindBaseElementsFromContainerByType(type, flowElementsContainer)) {
					yield return artifact;
				}
			}
			foreach (ProcessSchemaArtifact artifact in container.Artifacts) {
				parentTypeNames = new Collection<string>();
				GenereateParentTypes(artifact.GetType(), parentTypeNames);
				if (parentTypeNames.Contains(type.Name) || artifact.GetType() == type) {
					yield return artifact;
				}
				var processArtifactsContainer = artifact as IProcessSchemaFlowElementsContainer;
				if (processArtifactsContainer == null) {
					continue;
				}
				foreach (ProcessSchemaBaseElement innerArtifact in
						FindBaseElementsFromContainerByType(type, processArtifactsContainer)) {
					yield return innerArtifact;
				}
			}
		}

		// Searches top-level schema parameters and execution contexts by exact type only, lane
		// sets and lanes by exact type or base type name, and then the container tree. Nested
		// parameters and element parameters are not searched, unlike in GetBaseElements(true).
		private IEnumerable<ProcessSchemaBaseElement> FindBaseElementsByType(Type type) {
			foreach (ProcessSchemaParameter parameter in Parameters) {
				if (parameter.GetType() == type) {
					yield return parameter;
				}
			}
			foreach (ProcessSchemaParameter parameter in ExecutionContexts) {
				if (parameter.GetType() == type) {
					yield return parameter;
				}
			}
			foreach (ProcessSchemaLaneSet laneSet in LaneSets) {
				var parentTypeNames = new Collection<string>();
				GenereateParentTypes(laneSet.GetType(), parentTypeNames);
				if (parentTypeNames.Contains(type.Name) || laneSet.GetType() == type) {
					yield return laneSet;
				}
				foreach (ProcessSchemaLane lane in laneSet.Lanes) {
					parentTypeNames = new Collection<string>();
					GenereateParentTypes(lane.GetType(), parentTypeNames);
					if (parentTypeNames.Contains(type.Name) || lane.GetType() == type) {
						yield return lane;
					}
				}
			}			
			foreach (ProcessSchemaBaseElement baseElement in FindBaseElementsFromContainerByType(type, this)) {
				var parentTypeNames = new Collection<string>();
				GenereateParentTypes(baseElement.GetType(), parentTypeNames);
				if (parentTypeNames.Contains(type.Name) || baseElement.GetType() == type) {
					yield return baseElement;
				}
			}
		}

		// Detaches and removes a single element, taking the first branch that matches its type. It
		// removes no dependants; PrepareForRemoveElement collects those for
		// RemoveProcessSchemaBaseElement. A null element is ignored.
		private void RemoveElement(ProcessSchemaBaseElement element) {
			if (element == null) {
				return;
			}
			// A sequence flow is unhooked from its target's incomings and its source's outgoings;
			// for an end that is not resolved, only the stored UId is cleared. The flow is then
			// removed from the schema's top-level FlowElements.
			var flow = element as ProcessSchemaSequenceFlow;
			if (flow != null) {
				if (flow.TargetRef != null) {
					flow.TargetRef.Incomings.Remove(flow);
				} else {
					flow.TargetRefUId = Guid.Empty;
				}
				if (flow.SourceRef != null) {
					flow.SourceRef.Outgoings.Remove(flow);
				} else {
					flow.SourceRefUId = Guid.Empty;
				}
				FlowElements.Remove(flow);
				return;
			}
			var laneSet = element as ProcessSchemaLaneSet;
			if (laneSet != null) {
				LaneSets.Remove(laneSet);
				return;
			}
			// A lane leaves its lane set's Lanes; a lane without a lane set is left as it is.
			var lane = element as ProcessSchemaLane;
			if (lane != null) {
				if (lane.LaneSet != null) {
					lane.LaneSet.Lanes.Remove(lane);
				}
				return;
			}
			// A flow elements container is removed from the top-level FlowElements here, and then
			// still goes through the checks below.
			if (element is IProcessSchemaFlowElementsContainer) {
				FlowElements.Remove((ProcessSchemaFlowElement)element);
			}
			// Before the node leaves its container, every flow pointing at it loses its target
			// reference, and every flow leaving it loses its source reference.
			var flowNode = element as ProcessSchemaFlowNode;
			if (flowNode != null) {
				foreach (ProcessSchemaSequenceFlow incoming in flowNode.Incomings) {
					incoming.TargetRef = null;
				}
				foreach (ProcessSchemaSequenceFlow outgoing in flowNode.Outgoings) {
					outgoing.SourceRef = null;
				}
				// A node with a resolved container is removed from that container; a node without
				// one is removed from the top-level FlowElements.
				if (flowNode.Container != null) {
					flowNode.Container.FlowElements.Remove(flowNode);
					// A ContainerUId that differs from the container's UId names a group the node
					// is categorized in. The node is then dropped from that group's UId list and
					// element list too.
					if (flowNode.Container.UId != flowNode.ContainerUId) {
						var group = flowNode.ProcessSchema.GetBaseElementByUId(flowNode.ContainerUId) as ProcessSchemaGroup;
						if (group != null) {
							group.CategorizedFlowElementsUIds.Remove(flowNode.UId);
							group.CategorizedFlowElements.Remove(flowNode);
						}
					}
				} else {
					FlowElements.Remove(flowNode);
				}
				return;
			}
			// A group leaves the top-level Artifacts. An enclosing group, searched by ContainerUId
			// among the top-level Artifacts only, also forgets its UId.
			var group2 = element as ProcessSchemaGroup;
			if (group2 != null) {
				Artifacts.Remove(group2);
				var containaerGroup = Artifacts.FindByUId(group2.ContainerUId) as ProcessSchemaGroup;
				if (containaerGroup != null) {
					containaerGroup.CategorizedFlowElementsUIds.Remove(group2.UId);
				}
				return;
			}
			// An association is unhooked from the association lists of both ends and from its
			// container's artifacts.
			var association = element as ProcessSchemaAssociation;
			if (association != null) {
				if (association.TargetRef != null) {
					association.TargetRef.IncomingAssociations.Remove(association);
				}
				if (association.SourceRef != null) {
					association.SourceRef.OutgoingAssociations.Remove(association);
				}
				if (association.Container != null) {
					association.Container.Artifacts.Remove(association);
				}
				return;
			}
			var artifact = element as ProcessSchemaArtifact;
			if (artifact != null) {
				if (artifact.Container != null) {
					artifact.Container.Artifacts.Remove(artifact);
				}
				return;
			}
			// An empty ContainerUId means a schema-level parameter. Otherwise the owner is looked
			// up by UId and cast to IProcessElementMetaInfo; the lookup throws
			// ItemNotFoundException when no element has that UId. The ContainerUId is set while
			// GetBaseElements walks with parameters included.
			var parameter = element as ProcessSchemaParameter;
			if (parameter != null) {

				 IProcessElementMetaInfo container = Guid.Empty.Equals(parameter.ContainerUId) ? this :
				 	(IProcessElementMetaInfo) GetBaseElementByUId(parameter.ContainerUId);
					
				container.Parameters.Remove(parameter);
			}
		}

		// Adds to dependedElements everything that must go with baseElement, ending with
		// baseElement itself, and never adds an item twice. Associations on either side always
		// count. A lane set pulls in its lanes. A lane pulls in top-level flow elements and
		// artifacts whose ContainerUId is the lane. Any other flow elements container pulls in its
		// own flow elements and artifacts. Flow nodes add their sequence flows, a group adds its
		// categorized elements, and other parametrized elements add their parameters. Dependants
		// are collected recursively, so they come before their owner in the list.
		private void PrepareForRemoveElement(ProcessSchemaBaseElement baseElement,
				Collection<ProcessSchemaBaseElement> dependedElements) {
			foreach (ProcessSchemaAssociation incomingAssociation in baseElement.IncomingAssociations) {
				if (!dependedElements.Contains(incomingAssociation)) {
					dependedElements.Add(incomingAssociation);
				}
			}
			foreach (ProcessSchemaAssociation outgoingAssociation in baseElement.OutgoingAssociations) {
				if (!dependedElements.Contains(outgoingAssociation)) {
					dependedElements.Add(outgoingAssociation);
				}
			}
			var element = baseElement as ProcessSchemaLaneSet;
			if (element != null) {
				// Collecting a lane set already unlinks it from its parent lane, before anything
				// is actually removed.
				if (element.ParentLane != null) {
					element.ParentLane.ChildLaneSet = null;
				}
				foreach (ProcessSchemaLane lane in element.Lanes) {
					PrepareForRemoveElement(lane, dependedElements);
				}
			} else {
				var lane = baseElement as ProcessSchemaLane;
				if (lane != null) {
					// Only the schema's top-level FlowElements and Artifacts are scanned for
					// members of the lane.
					foreach (ProcessSchemaFlowElement flowElement in FlowElements) {
						if (flowElement.ContainerUId.Equals(lane.UId)) {
							PrepareForRemoveElement(flowElement, dependedElements);
						}
					}
					foreach (ProcessSchemaArtifact artifact in Artifacts) {
						if (artifact.ContainerUId.Equals(lane.UId)) {
							PrepareForRemoveElement(artifact, dependedElements);
						}
					}
				} else {
					var flowElementsContainer = baseElement as IProcessSchemaFlowElementsContainer;
					if (flowElementsContainer != null) {
						foreach (ProcessSchemaFlowElement flowElement in flowElementsContainer.FlowElements) {	
							PrepareForRemoveElement(flowElement, dependedElements);
						}
						foreach (ProcessSchemaArtifact artifact in flowElementsContainer.Artifacts) {
							PrepareForRemoveElement(artifact, dependedElements);
						}
					}
				}
			}
			var flowNode = baseElement as ProcessSchemaFlowNode;
			if (flowNode != null) {
				foreach (ProcessSchemaSequenceFlow incomingFlow in flowNode.Incomings) {
					if (!dependedElements.Contains(incomingFlow)) {
						dependedElements.Add(incomingFlow);
					}
				}
				foreach (ProcessSchemaSequenceFlow outgoingFlow in flowNode.Outgoings) {
					if (!dependedElements.Contains(outgoingFlow)) {
						dependedElements.Add(outgoingFlow);
					}
				}
			} else if (baseElement is ProcessSchemaSequenceFlow) {
				if (!dependedElements.Contains(baseElement)) {
					dependedElements.Add(baseElement);
				}
			} else {
				var group = baseElement as ProcessSchemaGroup;
				if (group != null) {
					foreach (ProcessSchemaBaseElement categorizedElement in group.CategorizedFlowElements) {
						PrepareForRemoveElement(categorizedElement, dependedElements);
					}
				} else {
					// Parameters are gathered only in this last branch, so flow nodes and groups
					// do not add their parameters here.
					var parametrizedElement = baseElement as IParametrizedProcessSchemaElement;
					if (parametrizedElement != null) {
						foreach (ProcessSchemaParameter parameter in parametrizedElement.Parameters) {
							if (!dependedElements.Contains(parameter)) {
								dependedElements.Add(parameter);
							}
						}
					}
				}
			}
			if (!dependedElements.Contains(baseElement)) {
				dependedElements.Add(baseElement);
			}
		}

		// Walks backwards so that RemoveAt cannot shift an unvisited mapping into the current
		// index. With two consecutive mappings for the same target, a forward loop would remove
		// the first and skip the second.
		private void RemoveParameterMappingInfo(Guid targetParameterUId) {
			for (int i = Mappings.Count - 1; i >= 0; i--) {
				if (Mappings[i].TargetUId == targetParameterUId) {
					Mappings.RemoveAt(i);
				}
			}
		}

		// Adds a copy of each parent localizable string with ParentMetaSchema cleared; existing
		// strings are not checked for duplicates.
		private void AssignParentSchemaLocalizableStrings(ProcessSchema parentSchema) {
			foreach (SchemaLocalizableString schemaString in parentSchema.LocalizableStrings) {
				var localizableString = new SchemaLocalizableString(schemaString) {
					ParentMetaSchema = null
				};
				LocalizableStrings.Add(localizableString);
			}
		}

		// Used by Verify for interpretable schemas. A schema with no method names passes.
		// Otherwise the manager must report the process present in the compiled assembly, or an
		// exception is thrown with a localized not-published message formatted with the schema
		// name.
		private void CheckCompiledMethodsInAssembly() {
			if (GetMethodNames().IsEmpty()) {
				return;
			}
			if (ProcessSchemaManager.GetIsProcessExistsInAssembly(this)) {
				return;
			}
			throw new System.Exception(
				string.Format(
					new LocalizableString(
						componentName: "DorraVex.Core",
						resourceName: "ProcessEngine.Exception.ProcessSchemaNotPublished.ProcessName"),
					Name));
		}

		// Linear first-match search over GetBaseElements; returns null when nothing matches.
		private ProcessSchemaBaseElement FindBaseElement(Func<BaseProcessSchemaElement, bool> predicate,
			bool shouldGetParameters) {
			foreach (ProcessSchemaBaseElement baseElement in GetBaseElements(shouldGetParameters)) {
				if (predicate(baseElement)) {
					return baseElement;
				}
			}
			return null;
		}

		// True when no sequence flow in the schema, nested ones included, has this element's UId
		// as its target. In a schema with no flows, every element counts as not wired.
		private bool GetIsElementNotWired(BaseProcessSchemaElement schemaElement) {
			return GetBaseSchemaElements().OfType<ProcessSchemaSequenceFlow>().All(
				flow => flow.TargetRefUId != schemaElement.UId);
		}

		// Throws with the schema's name or caption when HasManualStartElement is false.
		private void VerifyHasManualStartElement() {
			if (!HasManualStartElement) {
				throw new ProcessCannotBeManuallyStartedException(CommonProcessUtilities.GetNameOrCaption(this));
			}
		}

		// Runs the flow element validation manager over every flow element in the nested tree and
		// collects each failure. For elements with code "SP", it also validates the referenced
		// sub-process schema under the shared UId guard.
		private List<FlowElementValidators.IncorrectFlowElement> GetIncorrectProcessElements(List<Guid> validatedSchemaUIds,
				string elementNamePrefix) {
			var incorrectElements = new List<FlowElementValidators.IncorrectFlowElement>();
			var validationManager = new FlowElementValidators.FlowElementValidationManager();
			foreach (ProcessSchemaFlowElement element in GetFlowElements()) {
				string elementName = GetInvalidElementName(element, elementNamePrefix);
				if (!validationManager.Validate(element, elementName, out var incorrectElement)) {
					incorrectElements.Add(incorrectElement);
				}
				if (element.BpmnElementName == "SP") {
					List<FlowElementValidators.IncorrectFlowElement> innerIncorrectElementNames
						= GetIncorrectSubProcessElementNames(elementName, element, validatedSchemaUIds);
					incorrectElements.AddRange(innerIncorrectElementNames);
				}
			}
			return incorrectElements;
		}

		// Empty hook for derived schemas, called by AssignParentSchema before any inherited items
		// are removed.
		private protected virtual void InternalAssignParentSchema(ProcessSchema parentSchema) {
		}

		#endregion

		#region Methods: protected

		// Embedded schemas load no resources of their own.
		protected override void LoadResources() {
			if (IsEmbedded) {
				return;
			}
			base.LoadResources();
		}

		// Schemas deserialized from metadata keep what was read. Any other new schema starts with
		// the same fixed UId, the name Process and a caption from the core resources.
		protected override void InitializeProperties() {
			if (IsDeserializedFromMetaData) {
				return;
			}
			UId = new Guid("{BB4D6607-026B-4b27-B640-8F5C77C1E89D}");
			Name = "Process";
			Caption = new LocalizableString(componentName: "DorraVex.Core",
				resourceName: "ProcessSchema.Caption");
		}

		// The base class handles its keys first, then the current key is matched here. For
		// collection keys, the reader steps into the node, the collection reads itself, and the
		// reader steps out, so it ends where the next key begins; scalar keys are read in place.
		// The associations key is read into Artifacts, the same collection WriteMetaData writes
		// them from. Keys not listed here are left to the base call.
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			string metaIndex = reader.CurrentName;
			switch (metaIndex) {
				case TaskFillDefColorPropertyName:
					TaskFillDefColor = (Color)reader.GetValue(new ProcessUIColorConverter());
					break;
				case SequenceFlowStrokeDefColorPropertyName:
					SequenceFlowStrokeDefColor = (Color)reader.GetValue(new ProcessUIColorConverter());
					break;
				case LaneSetsPropertyName:
					reader.ReadInto();
					LaneSets.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case ArtifactsPropertyName:
					reader.ReadInto();
					Artifacts.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case AssociationsPropertyName:
					reader.ReadInto();
					Artifacts.ReadAssociationMetaData(reader);
					reader.ReadOut();
					break;
				case FlowElementsPropertyName:
					reader.ReadInto();
					FlowElements.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case IsExpandedPropertyName:
					IsExpanded = reader.GetBoolValue();
					break;
				case SizePropertyName:
					Size = (Size)reader.GetValue(new ProcessUISizeConverter());
					break;
				case ParametersPropertyName:
					reader.ReadInto();
					Parameters.ReadMetaData(reader);
					reader.ReadOut();
					break;
				// These literal keys have no named constants and set flags declared outside this
				// class.
				case "BK23":
					IsLogging = reader.GetBoolValue();
					break;
				case "BK13":
					SerializeToDB = reader.GetBoolValue();
					break;
				case "BK26":
					SerializeToMemory = reader.GetBoolValue();
					break;
				case TagPropertyName:
					Tag = reader.GetStringValue();
					break;
				case UsageTypePropertyName:
					UsageType = reader.GetEnumValue<ProcessSchemaUsageType>();
					break;
				case ParametersEditPageSchemaUIdPropertyName:
					ParametersEditPageSchemaUId = reader.GetGuidValue();
					break;
				case "BK19":
					MaxLoopCount = reader.GetIntValue();
					break;
				// Only read here. WriteMetaData never writes this key, so the version can be
				// restored from it but is not saved under it.
				case VersionObsoleteMetaIndex:
					Version = reader.GetIntValue();
					break;
				case ExecutionContextsMetaPropertyName:
					reader.ReadInto();
					ExecutionContexts.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case IsCreatedInSvgPropertyName:
					IsCreatedInSvg = reader.GetBoolValue();
					break;
				case IsInterpretablePropertyName:
					IsInterpretable = reader.GetBoolValue();
					break;
				case UseForceCompilePropertyName:
					UseForceCompile = reader.GetBoolValue();
					break;
				case MethodsBodyPropertyName:
					MethodsBody = reader.GetStringValue();
					break;
				case CompiledMethodsBodyPropertyName:
					CompiledMethodsBody = reader.GetStringValue();
					break;
				case CultureNamePropertyName:
					CultureName = reader.GetStringValue();
					break;
				// Also read only; the validity flag is not written back under this key.
				case IsValidPropertyNameObsolete:
					IsValid = reader.GetBoolValue();
					break;
				case LabelsPropertyName:
					reader.ReadInto();
					Labels.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		// Empty hook called from the main constructor; overrides run before the derived
		// constructor body.
		protected virtual void InitializeBaseElements() {	}

		// Stamps the given schema UId on top-level parameters whose CreatedInSchemaUId is still
		// empty; parameters that already record an origin keep it.
		protected void SetParametersDefInheritance(Guid schemaUId) {
			foreach (ProcessSchemaParameter parameter in Parameters) {
				if (parameter.CreatedInSchemaUId.IsEmpty()) {
					parameter.CreatedInSchemaUId = schemaUId;
				}
			}
		}

		// Same rule as SetParametersDefInheritance, applied to execution contexts.
		protected void SetExecutionContextsDefInheritance(Guid schemaUId) {
			foreach (ProcessSchemaParameter parameter in ExecutionContexts) {
				if (parameter.CreatedInSchemaUId.IsEmpty()) {
					parameter.CreatedInSchemaUId = schemaUId;
				}
			}
		}

		#endregion

		#region Methods: internal

		internal override bool GetIsEnabled() {
			return Enabled;
		}

		// Picks elements whose BPMN code is "SS" and casts them. An element with that code but of
		// another type would raise InvalidCastException during enumeration. Element parameters are
		// not searched.
		internal override IEnumerable<IProcessSchemaSignalEvent> GetStartSignalsMetaInfo() {
			return GetBaseElements().Where(element => element.BpmnElementName == "SS")
					.Cast<ProcessSchemaStartSignalEvent>();
		}

		// Starts from the base class list. It adds this schema's own caption or name, without
		// prefix, if the schema is invalid, then every invalid flow element in the nested tree
		// with the owner prefix, then the names found inside referenced sub-process schemas.
		// validatedSchemaUIds is created here for the outermost call and shared by every nested
		// call.
		internal override List<string> GetInvalidElementNames(string ownerSchemaName = null,
				List<Guid> validatedSchemaUIds = null) {
			var invalidNames = base.GetInvalidElementNames(ownerSchemaName, validatedSchemaUIds);
			validatedSchemaUIds = validatedSchemaUIds ?? new List<Guid>();
			string elementNamePrefix = GetInvalidElementNamePrefix(ownerSchemaName);
			if (!IsValid) {
				string elementName = Caption?.Value ?? Name;
				invalidNames.Add(elementName);
			}
			foreach (ProcessSchemaFlowElement element in GetFlowElements()) {
				string elementName = GetInvalidElementName(element, elementNamePrefix);
				if (!element.IsValid) {
					invalidNames.Add(elementName);
				}
				if (element.BpmnElementName == "SP") {
					List<string> innerInvalidNames = GetInvalidSubProcessElementNames(elementName, element,
						validatedSchemaUIds);
					invalidNames.AddRange(innerInvalidNames);
				}
			}
			return invalidNames;
		}

		// Same traversal as GetInvalidElementNames, but it produces IncorrectFlowElement entries.
		// The schema itself is reported as InvalidElement, and its flow elements are judged by the
		// validation manager instead of their IsValid flag.
		internal override List<FlowElementValidators.IncorrectFlowElement> GetIncorrectElementNames(string ownerSchemaName = null,
			List<Guid> validatedSchemaUIds = null) {
			var incorrectElements = base.GetIncorrectElementNames(ownerSchemaName, validatedSchemaUIds);
			validatedSchemaUIds = validatedSchemaUIds ?? new List<Guid>();
			string elementNamePrefix = GetInvalidElementNamePrefix(ownerSchemaName);
			if (!IsValid) {
				string elementName = Caption?.Value ?? Name;
				var invalidProcess = new FlowElementValidators.IncorrectFlowElement(ProcessSchemaError.InvalidElement, elementName);
				incorrectElements.Add(invalidProcess);
			}
			incorrectElements.AddRange(GetIncorrectProcessElements(validatedSchemaUIds, elementNamePrefix));
			return incorrectElements;
		}

		// The base checks run first. Interpretable schemas must then have their compiled methods
		// published. A manual start also needs at least one unwired element with a manual start
		// type.
		internal override void Verify(ProcessStartType startType = ProcessStartType.None) {
			base.Verify(startType);
			if (IsInterpretable) {
				CheckCompiledMethodsInAssembly();
			}
			if (startType == ProcessStartType.Manual) {
				VerifyHasManualStartElement();
			}
		}

		internal override IEnumerable<BaseProcessSchemaElement> GetBaseSchemaElements() {
			return GetBaseElements();
		}

		// Looks up each user task's SchemaUId in the user task schema manager. For each task not
		// found, it collects the caption, or the name when the caption is empty, wrapped in double
		// quotes, with a comma separator passed to AppendIfNotEmpty. The return value is true when
		// any task was not found.
		internal bool HasNotExistingUserTasks(out string invalidProcessElementCaptions) {
			bool hasNotExistingUserTask = false;
			var schemaNamesBuilder = new StringBuilder();
			ISchemaManager userTaskSchemaManager = SchemaManagerProvider.GetManager("ProcessUserTaskSchemaManager");
			foreach (ProcessSchemaBaseElement baseElement in FindBaseElementsByType(typeof(ProcessSchemaUserTask))) {
				var userTask = (ProcessSchemaUserTask) baseElement;
				if (userTaskSchemaManager.FindItemByUId(userTask.SchemaUId) == null) {
					schemaNamesBuilder.AppendIfNotEmpty(", ");
					schemaNamesBuilder.Append("\"");
					schemaNamesBuilder.Append(string.IsNullOrEmpty(userTask.Caption) ? userTask.Name : userTask.Caption);
					schemaNamesBuilder.Append("\"");
					hasNotExistingUserTask = true;
				}
			}
			invalidProcessElementCaptions = schemaNamesBuilder.ToString();
			return hasNotExistingUserTask;
		}

		// Same as HasNotExistingUserTasks, but for sub-processes checked against the process
		// schema manager; event-triggered sub-processes are skipped.
		internal bool HasNotExistingSubProcesses(out string invalidProcessElementCaptions) {
			bool hasNotExistingSubProcess = false;
			var schemaNamesBuilder = new StringBuilder();
			ISchemaManager subProcessSchemaManager = SchemaManagerProvider.GetManager("ProcessSchemaManager");
			foreach (ProcessSchemaBaseElement baseElement in FindBaseElementsByType(typeof(ProcessSchemaSubProcess))) {
				var subProcess = (ProcessSchemaSubProcess)baseElement;
				if (subProcess.TriggeredByEvent || subProcessSchemaManager.FindItemByUId(subProcess.SchemaUId) != null) {
					continue;
				}
				schemaNamesBuilder.AppendIfNotEmpty(", ");
				schemaNamesBuilder.Append("\"");
				schemaNamesBuilder.Append(string.IsNullOrEmpty(subProcess.Caption) ? subProcess.Name : subProcess.Caption);
				schemaNamesBuilder.Append("\"");
				hasNotExistingSubProcess = true;
			}
			invalidProcessElementCaptions = schemaNamesBuilder.ToString();
			return hasNotExistingSubProcess;
		}

		// Does nothing when there are no mappings or no parameters; otherwise it removes every
		// mapping that targets one of the parameters.
		internal void RemoveParametersMappingInfo(ProcessSchemaParameterCollection parameters) {
			if (Mappings.IsNullOrEmpty() || parameters.IsNullOrEmpty()) {
				return;
			}
			foreach (ProcessSchemaParameter parameter in parameters) {
				RemoveParameterMappingInfo(parameter.UId);
			}
		}

		// Lists what counts as code in the schema: the names MethodsBody and CompiledMethodsBody
		// when those bodies are non-empty, the names of code-bearing flow elements, then every
		// method in Methods. Only top-level flow elements and the contents of event sub-processes
		// are searched.
		internal virtual List<string> GetMethodNames() {
			var methodNames = new List<string>();
			if (MethodsBody.IsNotNullOrEmpty()) {
				methodNames.Add(nameof(MethodsBody));
			}
			if (CompiledMethodsBody.IsNotNullOrEmpty()) {
				methodNames.Add(nameof(CompiledMethodsBody));
			}
			InternalGetMethodNames(FlowElements, methodNames);
			foreach (ISchemaMethod schemaMethod in Methods) {
				methodNames.Add(schemaMethod.Name);
			}
			return methodNames;
		}

		// Generation is needed whenever the feature flag is off or the flow engine cannot run this
		// schema. Only when the flag is on and the flow engine is usable does the answer depend on
		// whether the schema has any code.
		internal bool GetNeedSourceCodeGeneration() {
			if (!GlobalAppSettings.FeatureDoNotGenerateProcessSourceCode ||
					!CommonProcessUtilities.GetCanUseFlowEngine(this)) {
				return true;
			}
			return CheckSchemaContainsScriptTasks();
		}

		// Any entry from GetMethodNames counts, so a non-empty stored body alone makes this true.
		internal virtual bool CheckSchemaContainsScriptTasks() {
			return GetMethodNames().Any();
		}

		// Covers only activities in the top-level FlowElements, not those nested in containers.
		internal void ActualizeElementsParametersFormat() {
			ActualizeProcessParametersFormat(FlowElements.OfType<ProcessSchemaActivity>());
		}

		// An element that is the target of any sequence flow reports None; otherwise its own
		// StartType is returned.
		internal ProcessStartType GetElementStartType(BaseProcessSchemaElement schemaElement) {
			if (!GetIsElementNotWired(schemaElement)) {
				return ProcessStartType.None;
			}
			return schemaElement.StartType;
		}

		#endregion

		#region Methods: public

		// Tries prefix1, prefix2 and so on, formatted with the invariant culture, until
		// FindElementByName finds nothing, and returns that number. With Task1 and Task2 present
		// and prefix Task, it returns 3. With only Task2 present, it returns 1 and reuses the gap.
		public override int GenerateItemUniqueIndex(string prefix) {
			int index = 0;
			string elementName;
			do {
				index++;
				elementName = prefix + index.ToString(CultureInfo.InvariantCulture);
			} while (FindElementByName(elementName) != null);
			return index;
		}

		// After the base values, gives Group and each flow element, lane set, artifact and
		// execution context its resource location. The location is built with ConcatIfNotEmpty
		// from the resource group, a section word such as BaseElements, and the item name, joined
		// by dots. Flow elements include nested ones; lane sets, artifacts and execution contexts
		// are top-level only.
		public override void InitializeLocalizableValues(string resourceManagerName,
				string resourceGroupName = null) {
			base.InitializeLocalizableValues(resourceManagerName, resourceGroupName);
			Group.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Group", "."), false);
			foreach (ProcessSchemaFlowElement flowElement in GetFlowElements()) {
				flowElement.InitializeLocalizableValues(Storage, resourceManagerName,
						StringUtilities.ConcatIfNotEmpty(new[] { resourceGroupName, "BaseElements", flowElement.Name }, "."));
			}
			foreach (ProcessSchemaLaneSet laneSet in LaneSets) {
				laneSet.InitializeLocalizableValues(Storage, resourceManagerName,
						StringUtilities.ConcatIfNotEmpty(new[] { resourceGroupName, "LaneSets", laneSet.Name }, "."));
			}
			foreach (ProcessSchemaArtifact artifact in Artifacts) {
				artifact.InitializeLocalizableValues(Storage, resourceManagerName,
						StringUtilities.ConcatIfNotEmpty(new[] { resourceGroupName, "Artifacts", artifact.Name }, "."));
			}
			foreach (ProcessSchemaParameter parameter in ExecutionContexts) {
				parameter.InitializeLocalizableValues(Storage, resourceManagerName,
						StringUtilities.ConcatIfNotEmpty(new[] { resourceGroupName, ExecutionContextsName, parameter.Name }, "."));
			}
		}

		// After the base values, adds Group and the values of flow elements in the nested tree,
		// lane sets, top-level artifacts and execution contexts. These are the same items
		// InitializeLocalizableValues prepares.
		public override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			values.Add(Group);
			foreach (ProcessSchemaFlowElement flowElement in GetFlowElements()) {
				flowElement.GetLocalizableValues(values, includeInherited);
			}
			foreach (ProcessSchemaLaneSet laneSet in LaneSets) {
				laneSet.GetLocalizableValues(values, includeInherited);
			}
			foreach (ProcessSchemaArtifact artifact in Artifacts) {
				artifact.GetLocalizableValues(values, includeInherited);
			}
			foreach (ProcessSchemaParameter parameter in ExecutionContexts) {
				parameter.GetLocalizableValues(values, includeInherited);
			}
		}

		// Loads culture values for the same items that InitializeLocalizableValues prepared.
		public override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			Group.LoadCultureValues();
			foreach (ProcessSchemaFlowElement flowElement in GetFlowElements()) {
				flowElement.LoadLocalizableValues();
			}
			foreach (ProcessSchemaLaneSet laneSet in LaneSets) {
				laneSet.LoadLocalizableValues();
			}
			foreach (ProcessSchemaArtifact artifact in Artifacts) {
				artifact.LoadLocalizableValues();
			}
			foreach (ProcessSchemaParameter parameter in ExecutionContexts) {
				parameter.LoadLocalizableValues();
			}
		}

		// Writes most of the keys that ApplyMetaDataValue reads, each collection wrapped in a
		// start and finish pair. Associations are written from Artifacts under their own key,
		// after the flow elements and apart from the other artifacts, and are read back into
		// Artifacts. Each scalar is passed together with a default value. IsEmbedded and Enabled
		// are derived, so their keys record only the current state.
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(TaskFillDefColorPropertyName, new ProcessUIColorConverter(),
				TaskFillDefColor, Color.Empty);
			writer.WriteValue(SequenceFlowStrokeDefColorPropertyName, new ProcessUIColorConverter(),
				SequenceFlowStrokeDefColor, Color.Empty);
			writer.WriteStartCollection(LaneSetsPropertyName);
			LaneSets.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartCollection(ArtifactsPropertyName);
			Artifacts.WriteArtifactsMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartCollection(FlowElementsPropertyName);
			FlowElements.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartCollection(AssociationsPropertyName);
			Artifacts.WriteAssociationMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteValue(IsExpandedPropertyName, IsExpanded, false);
			writer.WriteValue(IsEmbeddedPropertyName, IsEmbedded, false);
			writer.WriteValue(SizePropertyName, new ProcessUISizeConverter(), Size, Size.Empty);
			writer.WriteValue(UsageTypePropertyName, UsageType, ProcessSchemaUsageType.Advanced);
			writer.WriteValue(ParametersEditPageSchemaUIdPropertyName, ParametersEditPageSchemaUId, Guid.Empty);
			writer.WriteValue(TagPropertyName, Tag, string.Empty);
			writer.WriteValue(IsCreatedInSvgPropertyName, IsCreatedInSvg, false);
			writer.WriteValue(IsInterpretablePropertyName, IsInterpretable, false);
			writer.WriteValue(UseForceCompilePropertyName, UseForceCompile, false);
			writer.WriteValue(MethodsBodyPropertyName, MethodsBody, string.Empty);
			writer.WriteValue(CompiledMethodsBodyPropertyName, CompiledMethodsBody, string.Empty);
			writer.WriteValue(CultureNamePropertyName, CultureName, string.Empty);
			writer.WriteStartCollection(LabelsPropertyName);
			Labels.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartCollection(ExecutionContextsMetaPropertyName);
			ExecutionContexts.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteValue(EnabledPropertyName, Enabled, true);
		}

		// Stamps this schema's UId as the origin of parameters and execution contexts that have
		// none.
		public override void SetDefInheritance() {
			SetParametersDefInheritance(UId);
			SetExecutionContextsDefInheritance(UId);
		}

		// Runs once per schema: the flag set at the end makes every later call return at once.
		public override void InitializeModifiedInSchemaUId() {
			if (IsModifiedInSchemaUIdInitialized) {
				return;
			}
			foreach (SchemaMethod method in Methods) {
				// An inherited method modified in this schema overrides the parent's one; the
				// schema's own methods have no parent method to override.
				method.IsOverride = method.IsInherited && method.ModifiedInSchemaUId.Equals(UId);
			}
			IsModifiedInSchemaUIdInitialized = true;
		}

		// Delegates to the copy constructor, so the clone gets its own collections re-parented to
		// it.
		public override object Clone() {
			return new ProcessSchema(this);
		}

		// Embedded schemas skip localizable initialization, just as they skip resource loading.
		public override void InitializePrimaryInfo() {
			base.InitializePrimaryInfo();
			if (IsEmbedded) {
				return;
			}
			InitializeLocalizableValues();
		}

		// Adds the items of the lane set, artifact and flow element collections after the base
		// items; execution contexts and labels are not added here.
		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			base.GetMetaItems(metaItems);
			LaneSets.GetMetaItems(metaItems);
			Artifacts.GetMetaItems(metaItems);
			FlowElements.GetMetaItems(metaItems);
		}

		// Lets each parametrized element found by GetBaseElements synchronize its own parameters.
		public override void SynchronizeParameters() {
			IEnumerable<IParametrizedProcessSchemaElement> parametrizedElements = GetParametrizedElements();
			foreach (IParametrizedProcessSchemaElement parametrizedElement in parametrizedElements) {
				parametrizedElement.SynchronizeParameters();
			}
		}

		// Only interpretable schemas create a process through the base implementation; any other
		// schema throws NotImplementedException.
		public override Process CreateProcess(UserConnection userConnection) {
			if (!IsInterpretable) {
				throw new NotImplementedException();
			}
			return base.CreateProcess(userConnection);
		}

		// Returns the element's name when a non-inherited element with the same name already
		// exists. Returns an empty string when there is no such element or the match is inherited.
		// The lookup is by name only, so an element already added to the schema finds itself.
		public string CheckProcessElementUniqueName(BaseProcessSchemaElement element) {
			ProcessSchemaBaseElement baseElement = FindBaseElementByName(element.Name);
			if (baseElement != null) {
				return !baseElement.IsInherited ?
					baseElement.Name : // invalid
					string.Empty; // valid
			}
			return string.Empty;
		}

		// Wraps GetFlowElementsFromContainer for the schema itself: nested flow elements are
		// included and artifacts are excluded.
		public IEnumerable<ProcessSchemaFlowElement> GetFlowElements() {
			foreach (ProcessSchemaFlowElement flowElement in GetFlowElementsFromContainer(this)) {
				yield return flowElement;
			}
		}

		// Element parameters are left out; FindBaseElementByUId is the search that includes them.
		public IEnumerable<ProcessSchemaBaseElement> GetBaseElements() {
			return GetBaseElements(false);
		}

		public IEnumerable<IParametrizedProcessSchemaElement> GetParametrizedElements() {
			foreach (ProcessSchemaBaseElement baseElement in GetBaseElements()) {
				var parametrizedElement = baseElement as IParametrizedProcessSchemaElement;
				if (parametrizedElement == null) {
					continue;
				}
				yield return parametrizedElement;
			}
		}

		// Includes element parameters in the walk, so parameters can be found by UId but not by
		// FindBaseElementByName. As a side effect, the walk also sets their ContainerUId.
		public ProcessSchemaBaseElement FindBaseElementByUId(Guid uid) {
			return FindBaseElement(baseElement => baseElement.UId == uid, true);
		}

		// With shoulGetFromParent, an inherited match is skipped and the search moves to
		// ParentSchema, so the element comes from the nearest schema where it is not inherited.
		// For example, if a child holds an inherited copy of an element its parent defines, the
		// parent's instance is returned. Without the flag, the first match is returned. When the
		// UId is not found at the current level, an ItemNotFoundException is thrown with the UId
		// in braces and upper case.
		public ProcessSchemaBaseElement GetBaseElementByUId(Guid uid, bool shoulGetFromParent) {
			var schema = this;
			while (schema != null) {
				ProcessSchemaBaseElement processSchemaBaseElement = schema.FindBaseElementByUId(uid);
				if (processSchemaBaseElement == null) {
					break;
				}
				if (shoulGetFromParent && processSchemaBaseElement.IsInherited) {
					processSchemaBaseElement = null;
					schema = schema.ParentSchema;
				}
				if (processSchemaBaseElement != null) {
					return processSchemaBaseElement;
				}
			}
			throw new ItemNotFoundException(
				new LocalizableString(
					componentName: "DorraVex.Core",
					resourceName: "MetaItemCollection.Exception.ItemNotFoundBy.UId"),
				uid.ToString("B").ToUpperInvariant());
		}

		public ProcessSchemaBaseElement GetBaseElementByUId(Guid uid) {
			return GetBaseElementByUId(uid, false);
		}

		// Compares names ordinally, so the match is case-sensitive; element parameters are not
		// searched.
		public ProcessSchemaBaseElement FindBaseElementByName(string name) {
			return FindBaseElement(baseElement => String.CompareOrdinal(baseElement.Name, name) == 0, false);
		}

		// Throws ItemNotFoundException with the name instead of returning null.
		public ProcessSchemaBaseElement GetBaseElementByName(string name) {
			ProcessSchemaBaseElement baseElement = FindBaseElementByName(name);
			if (baseElement != null) {
				return baseElement;
			}
			throw new ItemNotFoundException(
				new LocalizableString(
					componentName: "DorraVex.Core",
					resourceName: "MetaItemCollection.Exception.ItemNotFoundBy.Name"),
				name);

		}

		// The source is resolved with GetBaseElementByUId, which throws for an unknown UId. A
		// source that is not a flow node yields false. Otherwise the result is true when any
		// outgoing flow's TargetRefUId equals the target UId.
		public bool HasFlowsBetweenElements(Guid sourceElementUId, Guid targetElementUId) {
			var sourceElement = GetBaseElementByUId(sourceElementUId) as ProcessSchemaFlowNode;
			if (sourceElement == null) {
				return false;
			}
			foreach (ProcessSchemaSequenceFlow sequenceFlow in sourceElement.Outgoings) {
				if (Equals(sequenceFlow.TargetRefUId, targetElementUId)) {
					return true;
				}
			}
			return false;
		}

		// Before removing a flow node that has incoming flows and exactly one outgoing flow, each
		// incoming flow is retargeted to where the outgoing flow leads, unless a flow between
		// those two elements already exists. Each retargeted flow is recorded in changedElements
		// with the property name TargetRefUId. For A to X to B, removing X points A's flow at B.
		// The element and its dependants are then removed, and for parametrized elements the
		// mappings targeting their parameters are dropped.
		public void RemoveElementByUIdWithChangeDependecies(ProcessSchemaBaseElement processSchemaBaseElement,
				Collection<Guid> removedElementUIds, Collection<KeyValuePair<Guid, string>> changedElements) {
			if (processSchemaBaseElement == null) {
				return;
			}
			var headElement = processSchemaBaseElement as ProcessSchemaFlowNode;
			if (headElement?.Incomings.Count > 0 && headElement.Outgoings.Count == 1) {
				ProcessSchemaSequenceFlow outerFlow = headElement.Outgoings[0];
				for(int i = headElement.Incomings.Count - 1; i >= 0; i--) {
					ProcessSchemaSequenceFlow incomingFlow = headElement.Incomings[i];
					if (HasFlowsBetweenElements(incomingFlow.SourceRefUId, outerFlow.TargetRefUId)) {
						continue;
					}
					incomingFlow.TargetRefUId = outerFlow.TargetRefUId;
					changedElements.Add(new KeyValuePair<Guid, string>(incomingFlow.UId, "TargetRefUId"));
				}
			}
			RemoveProcessSchemaBaseElement(processSchemaBaseElement, removedElementUIds);
			var parametrizedElement = processSchemaBaseElement as IParametrizedProcessSchemaElement;
			if (parametrizedElement != null) {
				RemoveParametersMappingInfo(parametrizedElement.Parameters);
			}
		}


		// An unknown UId is ignored rather than reported, because the lookup uses
		// FindBaseElementByUId.
		public void RemoveElementByUId(Guid elementUId, Collection<Guid> removedElementUIds) {
			ProcessSchemaBaseElement element = FindBaseElementByUId(elementUId);
			if (element == null) {
				return;
			}
			RemoveProcessSchemaBaseElement(element, removedElementUIds);
		}

		// Removes the element and everything PrepareForRemoveElement collects, in passes, adding
		// each removed UId to removedElementUIds. Sequence flows and associations go first, so
		// nodes are unlinked before they are removed. The second pass removes the rest, except
		// elements that are at once a lane set, a lane, a flow elements container and a
		// parametrized element; whatever is left is removed in the last pass.
		public void RemoveProcessSchemaBaseElement(ProcessSchemaBaseElement processSchemaBaseElement,
				Collection<Guid> removedElementUIds) {
			var localCollection = new Collection<ProcessSchemaBaseElement>();
			var localCollectionForDeleting = new Collection<ProcessSchemaBaseElement>();
			PrepareForRemoveElement(processSchemaBaseElement, localCollection);
			foreach (ProcessSchemaBaseElement localElement in localCollection) {
				if (!(localElement is ProcessSchemaSequenceFlow) && !(localElement is ProcessSchemaAssociation)) {
					continue;
				}
				removedElementUIds.Add(localElement.UId);
				localCollectionForDeleting.Add(localElement);
				RemoveElement(localElement);
			}
			localCollection.RemoveRange(localCollectionForDeleting);
			localCollectionForDeleting.Clear();
			foreach (ProcessSchemaBaseElement localElement in localCollection) {
				if (localElement is ProcessSchemaLaneSet && localElement is ProcessSchemaLane
					&& localElement is IProcessSchemaFlowElementsContainer && localElement is IParametrizedProcessSchemaElement) {
					continue;
				}
				removedElementUIds.Add(localElement.UId);
				localCollectionForDeleting.Add(localElement);
				RemoveElement(localElement);
			}
			localCollection.RemoveRange(localCollectionForDeleting);
			localCollectionForDeleting.Clear();
			foreach (ProcessSchemaBaseElement localElement in localCollection) {
				removedElementUIds.Add(localElement.UId);
				RemoveElement(localElement);
			}
		}

		// Yields the SourceRef of every sequence flow in the schema, nested ones included, whose
		// target UId matches. The yielded value is whatever reference the flow holds.
		public IEnumerable<ProcessSchemaFlowNode> GetSourceFlowNodes(Guid targetTaskUId) {
			foreach (ProcessSchemaBaseElement baseElement in FindBaseElementsByType(typeof(ProcessSchemaSequenceFlow))) {
				var sequnceFlow = baseElement as ProcessSchemaSequenceFlow;
				if (sequnceFlow == null) {
					continue;
				}
				if (sequnceFlow.TargetRefUId.Equals(targetTaskUId)) {
					yield return sequnceFlow.SourceRef;
				}
			}
		}

		// Mirror of GetSourceFlowNodes: yields the TargetRef of every flow whose source UId
		// matches.
		public IEnumerable<ProcessSchemaFlowNode> GetTargetFlowNodes(Guid sourceFlowItemUId) {
			foreach (ProcessSchemaBaseElement baseElement in FindBaseElementsByType(typeof(ProcessSchemaSequenceFlow))) {
				var sequnceFlow = baseElement as ProcessSchemaSequenceFlow;
				if (sequnceFlow == null) {
					continue;
				}
				if (sequnceFlow.SourceRefUId.Equals(sourceFlowItemUId)) {
					yield return sequnceFlow.TargetRef;
				}
			}
		}

		// Rebuilds the schema on a new parent. After the derived-class hook runs, the UIds of all
		// inherited elements, methods, usings, localizable strings and labels are collected into
		// lists before any removal, so removing them does not disturb the enumerations. A null
		// parent stops there and returns false. A parent with this schema's own UId is stored as
		// ParentSchema, but nothing is copied and false is returned. Otherwise the parent's
		// content is cloned in and true is returned.
		public bool AssignParentSchema(ProcessSchema parentSchema) {
			InternalAssignParentSchema(parentSchema);
			var innherProcessElementsUIds = GetBaseElements().Where(baseElement => baseElement.IsInherited)
					.Select(innerElement => innerElement.UId).ToList();
			var innerMethodUIds = Methods.Where(schemaMethod => schemaMethod.IsInherited)
					.Select(schemaMetohod => schemaMetohod.UId).ToList();
			var innerUsingUIds = Usings.Where(schemaUsing => schemaUsing.IsInherited)
					.Select(schemaUsing => schemaUsing.UId).ToList();
			var innerLocalizableStringUIds = LocalizableStrings.Where(localizableString => localizableString.IsInherited)
					.Select(localizableString => localizableString.UId).ToList();
			var innerLabelUIds = Labels.Where(label => label.IsInherited)
				.Select(label => label.UId).ToList();

			var removedElementUIds = new Collection<Guid>();
			foreach (Guid localUId in innherProcessElementsUIds) {
				RemoveElementByUId(localUId, removedElementUIds);
			}
			foreach (Guid localUId in innerMethodUIds) {
				Methods.RemoveByUId(localUId);
			}
			foreach (Guid localUId in innerUsingUIds) {
				Usings.RemoveByUId(localUId);
			}
			foreach (Guid localUId in innerLocalizableStringUIds) {
				LocalizableStrings.RemoveByUId(localUId);
			}
			foreach (Guid localUId in innerLabelUIds) {
				Labels.RemoveByUId(localUId);
			}
			if (parentSchema == null) {
				return false;
			}
			// Assigning ParentSchema stores the parent's UId and marks the cached parent as
			// resolved.
			ParentSchema = parentSchema;
			if (Equals(parentSchema.UId, UId)) {
				return false;
			}
			AssignParentSchemaLocalizableStrings(parentSchema);
			// Nodes and other non-connection elements are copied before sequence flows, and other
			// artifacts before associations, so each connection is added after the elements it
			// refers to already exist.
			foreach (ProcessSchemaFlowElement flowElement in parentSchema.FlowElements) {
				if (!(flowElement is ProcessSchemaSequenceFlow)) {
					FlowElements.Add((ProcessSchemaFlowElement)flowElement.Clone());
				}
			}
			foreach (ProcessSchemaArtifact artifact in parentSchema.Artifacts) {
				if (!(artifact is ProcessSchemaAssociation)) {
					Artifacts.Add((ProcessSchemaArtifact)artifact.Clone());
				}
			}
			foreach (ProcessSchemaFlowElement flowElement in parentSchema.FlowElements) {
				if (flowElement is ProcessSchemaSequenceFlow) {
					FlowElements.Add((ProcessSchemaFlowElement)flowElement.Clone());
				}
			}
			foreach (ProcessSchemaArtifact artifact in parentSchema.Artifacts) {
				if (artifact is ProcessSchemaAssociation) {
					Artifacts.Add((ProcessSchemaArtifact)artifact.Clone());
				}
			}
			foreach (ProcessSchemaLaneSet parentLaneSet in parentSchema.LaneSets) {
				var laneSet = (ProcessSchemaLaneSet)parentLaneSet.Clone();
				LaneSets.Add(laneSet);
			}
			// Parameters, execution contexts, methods and labels are copied through their copy
			// constructors; execution contexts are wrapped as ExecutionContextItem.
			foreach (ProcessSchemaParameter parentParameter in parentSchema.Parameters) {
				Parameters.Add(new ProcessSchemaParameter(parentParameter));
			}
			foreach (ProcessSchemaParameter parentParameter in parentSchema.ExecutionContexts) {
				ExecutionContexts.Add(new ExecutionContextItem(parentParameter));
			}
			foreach (SchemaMethod parentMethod in parentSchema.Methods) {
				// Clears IsOverride on the parent's own method object before copying it, so the
				// parent's method is changed as well.
				parentMethod.IsOverride = false;
				Methods.Add(new SchemaMethod(parentMethod));
			}
			foreach (SchemaUsing parentUsing in parentSchema.Usings) {
				var using1 = new SchemaUsing(parentUsing);
				// A using is added only when no using with the same name exists yet; the other
				// copies are added without such a check.
				if (Usings.FindByName(using1.Name) == null) {
					Usings.Add(using1);
				}
			}
			foreach (ProcessSchemaLabel parentLabel in parentSchema.Labels) {
				Labels.Add(new ProcessSchemaLabel(parentLabel));
			}
			return true;
		}

		// Writes the schema Id, a fixed link manager element UId string, and an Items object whose
		// sections come in a fixed order, sequence flows first, each filtered as its writer
		// describes.
		public void WriteUIData(DataWriter writer) {
			writer.WriteValue("Id", UId, Guid.Empty);
			writer.WriteValue("DefLinkManagerElementUId", "{0D8351F6-C2F4-4737-BDD9-6FBFE0837FEC}", string.Empty);
			writer.WriteStartObject("Items");
			WriteSequenceFlowsUIData(writer);
			WriteBaseElementsUIData(writer, typeof(ProcessSchemaEvent), "Events");
			WriteBaseElementsUIData(writer, typeof(ProcessSchemaDataObject), "DataObjects");
			WriteBaseElementsUIData(writer, typeof(ProcessSchemaTask), "Tasks");
			WriteBaseElementsUIData(writer, typeof(ProcessSchemaGateway), "Gateways");
			WriteBaseElementsUIData(writer, typeof(ProcessSchemaLaneSet), "LaneSets");
			WriteBaseElementsUIData(writer, typeof(ProcessSchemaLane), "Lanes");
			WriteBaseElementsUIData(writer, typeof(ProcessSchemaGroup), "Groups");
			WriteSubProcessUIData(writer);
			WriteBaseElementsUIData(writer, typeof(ProcessSchemaTextAnnotation), "TextAnnotations");
			WriteBaseElementsUIData(writer, typeof(ProcessSchemaAssociation), "Associations");
			writer.WriteFinishObject();
		}

		// Only Id and Caption are recognised; any other property name writes nothing, and the
		// caption is written only when it has a value.
		public void WriteUIPropertyData(DataWriter writer, string propertyName) {
			switch (propertyName) {
				case "Id":
					writer.WriteValue("Id", UId, Guid.Empty);
					break;
				case "Caption":
					if (Caption != null && Caption.Value != null) {
						writer.WriteValue("Caption", Caption, new LocalizableString(string.Empty));
					}
					break;
			}
		}

		// Accepts the reader on an empty name, where it reads the first field; on Id, where it
		// moves past it; or directly on Items. If Items is not where expected, the method returns
		// without reading anything. The Id value is never compared with this schema's UId.
		// Sections inside Items are then dispatched by ReadItemUIData until an empty name ends the
		// loop.
		public void ReadUIData(DataReader reader) {
			string localName = reader.CurrentName;
			if (string.IsNullOrEmpty(localName)) {
				localName = reader.Read();
			}
			if (string.CompareOrdinal(localName, "Id") == 0) {
				localName = reader.Read();
				if (string.CompareOrdinal(localName, "Items") != 0) {
					return;
				}
				reader.ReadInto();
			} else {
				if (string.CompareOrdinal(localName, "Items") != 0) {
					return;
				}
				reader.ReadInto();
			}
			while(!string.IsNullOrEmpty(reader.CurrentName)) {
				ReadItemUIData(reader);
				reader.Read();
			}
		}

		/// <summary>
		/// Метод актуализации данных полей схемы процесса, не включающих внутреннее устройство схемы.
		/// </summary>
		public void ActualizeFormatData() {
			// Runs the full actualization, including the conversion of localizable strings into
			// parameters.
			ActualizeFormatData(true);
		}

		/// <summary>
		/// Метод актуализации данных полей схемы процесса, не включающих внутреннее устройство схемы.
		/// </summary>
		/// <param name="convertLocalizableStringToParameter">Конвертировать локализуемые
		/// строки в параметры.</param>
		public void ActualizeFormatData(bool convertLocalizableStringToParameter) {
			// Order: element parameter formats first, then the optional conversion of localizable
			// strings to schema parameters, then the move of methods into the text bodies.
			ActualizeElementsParametersFormat();
			if (convertLocalizableStringToParameter) {
				ConvertLocalizableStrings();
			}
			ActualizeProcessMethodsStorageFormat();
		}

		#endregion

	}

	#endregion

}
