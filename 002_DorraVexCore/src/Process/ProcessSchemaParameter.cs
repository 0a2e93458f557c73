/*
 * Describes one business process parameter as a schema element: its value type, source value,
 * direction and flags, an optional reference entity schema, nested item properties, and a
 * localizable caption and group. Most state is resolved lazily and cached behind paired flags: the
 * data value type from its UId through the DataValueTypeManager, and the reference entity schema
 * from its UId or name through the EntitySchemaManager. WriteMetaData stores the parameter under
 * short keys such as L1, and ApplyMetaDataValue reads it back one key at a time, with SourceValue
 * and ItemProperties read as nested objects. Caption, group and value strings are bound to
 * resource keys, then collected and loaded recursively through the nested parameters. For some
 * lookup parameters whose constant value names a page schema, MappingSchema loads a clone of that
 * page and pushes this process's mappings into the page's events process.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using DorraVex.Common.Json;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using MetaDoesNotExistException = DorraVex.Common.MetaDoesNotExistException;
	using DorraVex.Core.Process.Configuration;

	#endregion

	/// <summary>
	/// Business process parameter description.
	/// </summary>
	[DebuggerDisplay("Name = {Name} UId = {UId}")]
	[MetaType("{74770B7D-C782-4118-985D-1B3AB792EF59}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core")]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeGroup(Name = "Data", Position = 3)]
	[DesignModeGroup(Name = "Behaviour", Position = 2)]
	[DesignModeProperty(Name = "Name", IsRequired = true, Position = 1, AllowEditInherited = false)]
	[DesignModeProperty(Name = "Caption", Position = 2, Group = "General", AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "SourcePath", Group = "Data", Position = 4, MetaPropertyName = "L3",
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "SourceMetaPath", MetaPropertyName = "L2", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "TargetPath", Group = "Data", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "L5", AllowEditInherited = true)]
	[DesignModeProperty(Name = "TargetMetaPath", UsageType = DesignModeUsageType.None, MetaPropertyName = "L4")]
	[DesignModeProperty(Name = "DataValueType", UsageType = DesignModeUsageType.General, Group = "Data",
		ValuesProvider = "DataValueTypeManagerInstanceValuesProvider", IsRequired = true, Position = 3,
		MetaPropertyName = "L1", AllowEditInherited = false)]
	[DesignModeProperty(Name = "ReferenceSchemaUId", Group = "Data", Position = 5,
		ValuesProvider = "EntitySchemaManagerUIdValuesProvider", UsageType = DesignModeUsageType.General,
		OverrideResources = true, MetaPropertyName = "L9", AllowEditInherited = false)]
	[DesignModeProperty(Name = "Direction", Group = "Behaviour", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "L12", IsRequired = true, Position = 6, AllowEditInherited = false)]
	[DesignModeProperty(Name = "IsResult", Group = "Behaviour", UsageType = DesignModeUsageType.General,
		MetaPropertyName = "L13", Position = 7, AllowEditInherited = false)]
	[DesignModeProperty(Name = "IsRequired", Group = "Behaviour", Position = 10, MetaPropertyName = "L6",
		AllowEditInherited = false)]
	[DesignModeProperty(Name = "IsValueSerializable", UsageType = DesignModeUsageType.Advanced, Group = "Behaviour",
		Position = 11, MetaPropertyName = "L11", DefValue = true, AllowEditInherited = false)]
	[DesignModeProperty(Name = "Group", Position = 8, MetaPropertyName = "L7", AllowEditInherited = false,
		ValuesProvider = "LocalizableStringProvider", Editor = "xtype=localizabletextedit")]
	[DesignModeProperty(Name = "SourceValue", Group = "Data", Position = 9, MetaPropertyName = "L8",
		AllowEditInherited = true, ValuesProvider = "ProcessSchemaParameterValueProvider",
		UsageType = DesignModeUsageType.General,
		Editor = "xtype=processschemaparametervalueedit;dataProvider="
			+ "processschemaparametervalueprovider;showMappingWindowAjaxMethodName="
			+ "ShowMappingWindow;")]
	[DesignModeProperty(Name = "IsPerformer", Group = "Behaviour", MetaPropertyName = "L14",
		AllowEditInherited = false)]
	[DesignModeProperty(Name = "IsCopyValue", Group = "Behaviour", MetaPropertyName = "L15",
		AllowEditInherited = false)]
	[DesignModeProperty(Name = "ReferenceSchemaName", UsageType = DesignModeUsageType.General,
		Group = "Data", Position = 10, MetaPropertyName = "L16", AllowEditInherited = false)]
	[DesignModeProperty(Name = "ContainerUId", UsageType = DesignModeUsageType.NuiDesigner)]
	[DesignModeProperty(Name = "Position", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsLazy", Group = "Behaviour", UsageType = DesignModeUsageType.General,
		MetaPropertyName = "IsLazy", Position = 10, AllowEditInherited = false)]
	[DesignModeProperty(Name = "Tag", Group = "Behaviour", UsageType = DesignModeUsageType.NuiDesigner,
		MetaPropertyName = "L17")]
	[DesignModeProperty(Name = "ItemProperties", Group = "Data",
		UsageType = DesignModeUsageType.None, MetaPropertyName = "L18")]
	[DesignModeProperty(Name = "SourceParameterUId", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "SourceParameterUId")]
	public class ProcessSchemaParameter : ProcessSchemaBaseElement
	{
		#region Constants: Private

		// Metadata keys shared by WriteMetaData and ApplyMetaDataValue; each equals the
		// MetaPropertyName given for the same property in the DesignModeProperty attributes on the
		// class, so changing one side alone breaks reading of stored metadata.
		private const string DataValueTypeUIdPropertyName = "L1";
		private const string SourceMetaPathPropertyName = "L2";
		private const string SourcePathPropertyName = "L3";
		private const string TargetMetaPathPropertyName = "L4";
		private const string TargetPathPropertyName = "L5";
		private const string IsRequiredPropertyName = "L6";
		private const string GroupPropertyName = "L7";
		private const string SourceValuePropertyName = "L8";
		private const string ReferenceSchemaUIdPropertyName = "L9";
		private const string IsValueSerializablePropertyName = "L11";
		private const string DirectionPropertyName = "L12";
		private const string IsResultPropertyName = "L13";
		private const string IsPerformerPropertyName = "L14";
		private const string IsCopyValuePropertyName = "L15";
		private const string RefernceSchemaNamePropertyName = "L16";
		private const string IsLazyPropertyName = "IsLazy";
		private const string TagPropertyName = "L17";
		private const string ItemPropertiesPropertyName = "L18";
		private const string SourceParameterUIdPropertyName = "SourceParameterUId";

		#endregion

		#region Constructor: Public

		public ProcessSchemaParameter() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaParameter"/> class.
		/// </summary>
		/// <param name="dataValueTypeUId">Business process parameter data value type ID.</param>
		public ProcessSchemaParameter(Guid dataValueTypeUId) {
			ValidateUtilities.CheckArgumentEmpty(dataValueTypeUId, "dataValueTypeUId");
			DataValueTypeUId = dataValueTypeUId;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaParameter"/> class.
		/// </summary>
		/// <param name="dataValueType">Business process parameter data value type.</param>
		public ProcessSchemaParameter(DataValueType dataValueType) {
			// The DataValueType setter also stores the type's UId and marks the type as resolved,
			// so a null argument leaves DataValueTypeUId empty and the getter returns null without
			// a lookup.
			DataValueType = dataValueType;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaParameter"/> class.
		/// </summary>
		/// <param name="processSchema">Business process.</param>
		public ProcessSchemaParameter(ProcessSchema processSchema)
			: base (processSchema) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaParameter"/> class.
		/// </summary>
		/// <param name="processSchema">Business process.</param>
		public ProcessSchemaParameter(BaseProcessSchema processSchema)
			: base (processSchema) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaParameter"/> class.
		/// </summary>
		/// <param name="source">Business process parameter that is being copied.</param>
		public ProcessSchemaParameter(ProcessSchemaParameter source)
			: base (source) {
			// When the base copy's container is the source's own process schema, or the source has
			// no schema, ContainerUId is cleared, so AddToProcessSchema puts the copy directly
			// into whatever process schema it is later attached to.
			if (source.ProcessSchema == null || ContainerUId.Equals(source.ProcessSchema.UId)) {
				ContainerUId = Guid.Empty;
			}
			SourceMetaPath = source.SourceMetaPath;
			SourcePath = source.SourcePath;
			TargetMetaPath = source.TargetMetaPath;
			TargetPath = source.TargetPath;
			// The type fields are copied raw first; the branch below then either re-applies the
			// UId or shares the source's resolved DataValueType object by reference, which marks
			// it initialized.
			_isDataValueTypeInitialized = source._isDataValueTypeInitialized;
			_dataValueTypeUId = source._dataValueTypeUId;
			if (source._dataValueType == null) {
				DataValueTypeUId = source._dataValueTypeUId;
			} else {
				DataValueType = source._dataValueType;
			}
			if (source.Caption != null) {
				Caption = new LocalizableString(source.Caption);
			}
			if (source._group != null) {
				_group = new LocalizableString(source._group);
			}
			// Assigned through the field, not the SourceValue setter, so no mapping in a process
			// schema is repointed at the copy's value and the mapping-schema cache flag is not
			// reset.
			_sourceValue = new ProcessSchemaParameterValue(source.SourceValue);
			SourceValue.ProcessParameter = this;
			// Reading the source's ReferenceSchemaUId can trigger its lazy resolution; on the copy
			// the setter stores the UId, clears the name to empty and may call
			// CreateVirtualSchema.
			ReferenceSchemaUId = source.ReferenceSchemaUId;
			IsValueSerializable = source.IsValueSerializable;
			IsRequired = source.IsRequired;
			IsResult = source.IsResult;
			IsPerformer = source.IsPerformer;
			IsCopyValue = source.IsCopyValue;
			// The name setter runs after the UId setter: when the source name is non-empty it
			// differs from the empty name just left by the UId setter, so the copy's identifier is
			// cleared and is resolved again from this name on the next ReferenceSchemaUId read.
			ReferenceSchemaName = source.ReferenceSchemaName;
			IsLazy = source.IsLazy;
			Direction = source.Direction;
			Tag = source.Tag;
			// A new collection built from the source's items; the ItemProperties setter also
			// attaches it to this parameter's ParentMetaSchema.
			ItemProperties = new ProcessSchemaNestedParameterCollection(source.ItemProperties);
			SourceParameterUId = source.SourceParameterUId;
		}

		#endregion

		#region Constructors: Public

		// Builds a parameter of the localizable-string type from a schema localizable string,
		// copying identity and origin fields and, when a value is present, turning it into a
		// constant source value.
		public ProcessSchemaParameter(SchemaLocalizableString source)
		{
			UId = source.UId;
			Name = source.Name;
			if (source.Caption != null)
			{
				Caption = new LocalizableString(source.Caption.Value);
			}
			CreatedInSchemaUId = source.CreatedInSchemaUId;
			CreatedInPackageId = source.CreatedInPackageId;
			ModifiedInSchemaUId = source.ModifiedInSchemaUId;
			DataValueTypeUId = DataValueType.LocalizableStringDataValueTypeUId;
			// Goes through the SourceValue setter, so if a process schema is already attached any
			// mapping targeting this UId is repointed at the new value.
			SourceValue =
				new ProcessSchemaParameterValue {
					ProcessParameter = this,
					DataValueTypeUId = DataValueTypeUId,
					ModifiedInSchemaUId = source.ModifiedInSchemaUId
				};
			// Both the value and its display value receive their own LocalizableString built from
			// the same source value, and the source kind is set to constant only in this case;
			// otherwise the value keeps its default source.
			if (source.Value.HasValue) {
				SourceValue.LocalizableValue = new LocalizableString(source.Value);
				SourceValue.LocalizableDisplayValue = new LocalizableString(source.Value);
				SourceValue.Source = ProcessSchemaParameterValueSource.ConstValue;
			}
		}

		public ProcessSchemaParameter(SchemaManagerProvider schemaManagerProvider)
		{
		}
		#endregion

		#region Properties: Protected

		/// <summary>
		/// Gets entity schema manager.
		/// </summary>
		protected virtual EntitySchemaManager EntitySchemaManager {
			get {
				// Requires ParentMetaSchema to be a BaseProcessUserTaskSchema: any other non-null
				// type makes the cast throw InvalidCastException and a null parent makes the
				// member access throw.
				BaseProcessUserTaskSchema schema = (BaseProcessUserTaskSchema)ParentMetaSchema;
				return schema.EntitySchemaManager;
			}
		}

		#endregion

		#region Properties: Internal

		internal virtual bool IsDynamic {
			get {
				if (BaseProcessSchema == null) {
					return false;
				}
				// True only when the parameter was created in the same base process schema it
				// currently belongs to; with no base process schema it is false.
				return CreatedInSchemaUId == BaseProcessSchema.UId;
			}
		}

		internal string PropertyName { get; set; }

		internal bool IsNested { get; set; }

		// Compares the resolved type's UId, so it needs DataValueType to resolve to a non-null
		// value.
		internal bool HasLocalizableValue {
			get {
				DataValueType dataValueType = DataValueType;
				return dataValueType.UId == DataValueType.LocalizableStringDataValueTypeUId
					|| dataValueType.UId == DataValueType.LocalizableParameterValuesListDataValueTypeUId;
			}
		}
		#endregion

		#region Properties: Static

		/// <summary>
		/// Возвращает словарь путей метаинформации для процессов.
		/// </summary>
		public static Dictionary<string, string> MetaPathTemplates {
			get {
				// Built on first access and reused afterwards. In the templates "{{" and "}}" are
				// literal braces around the argument, so formatting "Parameter" with a Guid gives
				// "[Parameter:{guid}]", while "Schema" with "false" gives "[IsSchema:false]".
				return _metaPathTemplates ?? (_metaPathTemplates = new Dictionary<string, string> {
					{ "Schema", "[IsSchema:{0}]" },
					{ "OwnerSchema", "[IsOwnerSchema:{0}]" },
					{ "Element", "[Element:{{{0}}}]" },
					{ "Parameter", "[Parameter:{{{0}}}]" },
					{ "EntityColumn", "[EntityColumn:{{{0}}}]" },
					{ "PageInstance", "[Schema:{{{0}}}]" }
				});
			}
		}

		private static Dictionary<string, string> _metaPathTemplates;
		#endregion

		#region Properties: Public

		public override IMetaSchema ParentMetaSchema {
			// Keeps the nested item properties attached to the same parent; a parent that is not a
			// MetaSchema leaves them with a null parent.
			set {
				base.ParentMetaSchema = value;
				ItemProperties.ParentMetaSchema = value as MetaSchema;
			}
		}

		/// <summary>
		/// Зависимая страничная схема из входного параметра ProcessSchemaParameter.
		/// </summary>
		public ProcessBasedSchema MappingSchema {
			get {
				// When the parameter does not qualify as a page mapping, null is cached as the
				// result, so a later read does not try to load a page.
				if (!CheckMappingSchema()) {
					_isMappingSchemaInitialized = true;
					_mappingSchema = null;
				}
				// Only the first qualifying read loads the page schema; the SourceValue setter
				// clears the flag so that a new value is loaded on the next read.
				if (!_isMappingSchemaInitialized) {
					var sourceUId = new Guid(SourceValue.Value);
					IManager schemaManager = ProcessSchema.SchemaManagerProvider.GetManager("PageSchemaManager");
					{
						// The page is looked up by the Guid held in the constant source value, and
						// the result of Clone is kept instead of the manager's instance. The flag
						// is set before ApplyProcessMappings runs, because that method throws when
						// no schema is cached.
						_mappingSchema = (ProcessBasedSchema)((Schema)schemaManager.GetInstanceByUId(sourceUId)).Clone();
						_isMappingSchemaInitialized = true;
						ApplyProcessMappings();
					}
				}
				return _mappingSchema;
			}
		}

		// Separate flag because null is a valid cached result of MappingSchema.
		private bool _isMappingSchemaInitialized;

		private ProcessBasedSchema _mappingSchema;

		/// <summary>
		/// Gets or sets business process parameter types manager.
		/// </summary>
		public virtual DataValueTypeManager DataValueTypeManager {
			get {
				// The flag lets an explicitly assigned null manager stay in place; without it the
				// getter keeps trying to resolve one.
				if (_isDataValueTypeManagerInitialized || _dataValueTypeManager != null) {
					return _dataValueTypeManager;
				}
				// The as-cast binds tighter than ??, so ProcessSchema is preferred and
				// ParentMetaSchema is used only when it is a BaseProcessSchema. If neither exists,
				// null is returned and nothing is cached, so the next read tries again.
				BaseProcessSchema baseProcessSchema = ProcessSchema ?? ParentMetaSchema as BaseProcessSchema;
				if (baseProcessSchema != null) {
					_dataValueTypeManager = baseProcessSchema.DataValueTypeManager;
					_isDataValueTypeManagerInitialized = true;
				}
				return _dataValueTypeManager;
			}
			set {
				_dataValueTypeManager = value;
				_isDataValueTypeManagerInitialized = true;
			}
		}

		// Set by the setter or by a successful resolution in the getter.
		private bool _isDataValueTypeManagerInitialized;

		private DataValueTypeManager _dataValueTypeManager;

		/// <summary>
		/// Gets or sets business process parameter data value type ID.
		/// </summary>
		public Guid DataValueTypeUId {
			get {
				return _dataValueTypeUId;
			}
			set {
				// Reassigning the same UId keeps the cached type. A different UId drops it so the
				// DataValueType getter looks it up again.
				if (_dataValueTypeUId.Equals(value)) {
					return;
				}
				_dataValueTypeUId = value;
				_dataValueType = null;
				_isDataValueTypeInitialized = false;
			}
		}

		// Written directly by the copy constructor and by the DataValueType setter as well as by
		// this property.
		private Guid _dataValueTypeUId;

		/// <summary>
		/// Gets or sets business process parameter data value type.
		/// </summary>
		[MetaTypeProperty("{D3044454-0BF5-4CDB-AE10-569A83A388A9}", Manager = "DataValueTypeManager")]
		public virtual DataValueType DataValueType {
			get {
				// Once resolved, the cached type is returned even if it is null, for example after
				// the setter was given null.
				if (_isDataValueTypeInitialized || _dataValueType != null) {
					return _dataValueType;
				}
				// With an empty UId or no manager nothing is cached, and later reads retry, for
				// example after the parameter is attached to a process schema.
				if (GuidUtilities.IsNotEmpty(_dataValueTypeUId) && DataValueTypeManager != null) {
					_dataValueType = DataValueTypeManager.GetInstanceByUId(_dataValueTypeUId);
					_isDataValueTypeInitialized = true;
				}
				return _dataValueType;
			}
			set {
				// Assigning an object equal to the current type is ignored; any other value,
				// including null, replaces the type and sets the UId to match (Guid.Empty for
				// null).
				if (_dataValueType != null && _dataValueType.Equals(value)) {
					return;
				}
				_dataValueType = value;
				_dataValueTypeUId = _dataValueType?.UId ?? Guid.Empty;
				_isDataValueTypeInitialized = true;
			}
		}

		// Paired with _dataValueType so a resolved null is not looked up again; the UId setter
		// clears it.
		private bool _isDataValueTypeInitialized;

		private DataValueType _dataValueType;

		/// <summary>
		/// Gets or sets business process parameter direction.
		/// </summary>
		[MetaTypeProperty("{A4FD07A5-8FAF-4ECA-8652-9867997AC93D}")]
		public ProcessSchemaParameterDirection Direction { get; set; } = ProcessSchemaParameterDirection.Variable;

		/// <summary>
		/// Gets or sets a value indicating whether a corresponding entity column value is being saved.
		/// </summary>
		[MetaTypeProperty("{044310E5-1FDA-477D-BCE0-71DE9CD4839A}")]
		public bool IsValueSerializable { get; set; } = true;

		/// <summary>
		/// Gets or sets business process parameter source value.
		/// </summary>
		[MetaTypeProperty("{7A9FDFD7-9C7A-4882-86AF-BC5553347B4E}")]
		public ProcessSchemaParameterValue SourceValue {
			get {
				// Created on first read and bound to this parameter, so the getter does not return
				// null.
				return _sourceValue ?? (_sourceValue = new ProcessSchemaParameterValue { ProcessParameter = this });
			}
			set {
				_sourceValue = value;
				// A null value throws here. The mapping-schema cache is invalidated, and a mapping
				// of the owning process whose target is this parameter's UId is repointed at the
				// new value so both keep referring to the same object.
				_sourceValue.ProcessParameter = this;
				_isMappingSchemaInitialized = false;
				ProcessSchemaMapping mapping = ProcessSchema?.Mappings.FindByTargetUId(UId);
				if (mapping != null) {
					mapping.Source = _sourceValue;
				}
			}
		}

		private ProcessSchemaParameterValue _sourceValue;

		/// <summary>
		/// Gets or sets business process parameter reference data object.
		/// </summary>
		public EntitySchema ReferenceSchema {
			get {
				// A failed resolution leaves the flag false, so each read retries the lookup.
				if (_isReferenceSchemaInitialized) {
					return _referenceSchema;
				}
				InitializeReferenceSchema();
				return _referenceSchema;
			}
			set {
				if (ReferenceEquals(_referenceSchema, value)) {
					return;
				}
				// Setting a schema object also fixes its UId and name, so all three views stay
				// consistent without a lookup; null clears them to empty values.
				_referenceSchema = value;
				if (_referenceSchema != null) {
					_referenceSchemaUId = _referenceSchema.UId;
					_referenceSchemaName = _referenceSchema.Name;
				} else {
					_referenceSchemaUId = Guid.Empty;
					_referenceSchemaName = string.Empty;
				}
				_isReferenceSchemaUIdInitialized = true;
				_isReferenceSchemaInitialized = true;
			}
		}

		/// <summary>
		/// Gets or sets business process parameter reference data object ID.
		/// </summary>
		public Guid ReferenceSchemaUId {
			get {
				// Once the UId is known it is returned without a lookup. Otherwise it is resolved
				// from the manager item, and CreateVirtualSchema runs whether or not the
				// resolution succeeds.
				if (_isReferenceSchemaUIdInitialized) {
					return _referenceSchemaUId;
				}
				InitializeReferenceSchemaUId();
				CreateVirtualSchema();
				return _referenceSchemaUId;
			}
			set {
				if (_referenceSchemaUId.Equals(value)) {
					return;
				}
				// The field is assigned before CreateVirtualSchema because that method reads
				// _referenceSchemaUId. The name and schema are cleared so they are resolved again
				// from this UId.
				_referenceSchemaUId = value;
				CreateVirtualSchema();
				_referenceSchema = null;
				_referenceSchemaName = string.Empty;
				_isReferenceSchemaUIdInitialized = true;
				_isReferenceSchemaInitialized = false;
			}
		}

		/// <summary>
		/// Gets or sets meta-path for the source.
		/// </summary>
		[MetaTypeProperty("{CEE76E70-8BBD-4954-AE6D-DB1EF280AF29}")]
		public string SourceMetaPath { get; set; }

		/// <summary>
		/// Gets or sets path for the source.
		/// </summary>
		[MetaTypeProperty("{6218DAC3-303A-467A-92CC-3CDCE23FFA57}")]
		public string SourcePath { get; set; }

		/// <summary>
		/// Gets or sets meta-path for the target.
		/// </summary>
		[MetaTypeProperty("{00932904-B3A9-4ED3-ADA2-5CF9F88F231F}")]
		public string TargetMetaPath { get; set; }

		/// <summary>
		/// Gets or sets path for the target.
		/// </summary>
		[MetaTypeProperty("{F30B8665-2C0A-4F45-B6C5-A3D0D0D274A0}")]
		public string TargetPath { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether business process parameter is a result parameter.
		/// </summary>
		[MetaTypeProperty("{41379D70-D4CC-492C-A163-46C632A7F520}")]
		public bool IsResult { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether it is performer parameter.
		/// </summary>
		[MetaTypeProperty("{9517A1DC-977E-49F9-B21D-5CC7513881BD}")]
		public bool IsPerformer { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether business process parameter is required.
		/// </summary>
		[MetaTypeProperty("{B927F882-80D5-4814-95F6-220C570D2A7E}")]
		public bool IsRequired { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether it is copy value parameter.
		/// </summary>
		[MetaTypeProperty("{276260DC-2F86-4EA7-BB88-B7A71C44A594}")]
		public bool IsCopyValue { get; set; }

		[MetaTypeProperty("{22BA7BEE-7AF2-4C76-8CD8-0483A1AC2206}")]
		public Guid SourceParameterUId { get; set; }

		/// <summary>
		/// Gets or sets business process parameter group.
		/// </summary>
		[MetaTypeProperty("{AB4E73A4-3FF9-4E0A-AE90-F3FDCB0FE43D}")]
		public LocalizableString Group {
			// An empty LocalizableString is created on first read, so the getter does not return
			// null.
			get {
				return _group ?? (_group = new LocalizableString());
			}
			set {
				// The new value is combined with the current one through LocalizableString.Merge
				// instead of replacing the field.
				_group = LocalizableString.Merge(_group, value);
			}
		}

		/// <summary>
		/// Gets or sets business process parameter reference  data object name.
		/// </summary>
		public string ReferenceSchemaName {
			get {
				return _referenceSchemaName;
			}
			set {
				// An equal name is ignored. A different name clears the identifier and the schema,
				// so both are resolved from the name on the next read of either property.
				if (_referenceSchemaName.Equals(value)) {
					return;
				}
				_referenceSchemaName = value;
				_referenceSchema = null;
				_referenceSchemaUId = Guid.Empty;
				_isReferenceSchemaUIdInitialized = false;
				_isReferenceSchemaInitialized = false;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether business process parameter is lazy.
		/// </summary>
		[MetaTypeProperty("{78E9E948-B10B-4BA5-8F4D-55DBBFF1A198}")]
		public bool IsLazy { get; set; }

		/// <summary>
		/// Gets or sets business process parameter tag.
		/// </summary>
		[MetaTypeProperty("{3364076E-F492-4B93-B91A-6B0FC4E54CB9}")]
		public string Tag { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets a collection of collection element <see cref="NestedParameter"/> properties.
		/// </summary>
		[MetaTypeProperty("{c667f57a-7121-4b54-a066-f27a05da7ab8}")]
		public ProcessSchemaNestedParameterCollection ItemProperties {
			get {
				return _itemProperties;
			}
			set {
				_itemProperties = value;
				// A null collection throws here; a non-null one is attached to this parameter's
				// parent when that parent is a MetaSchema.
				_itemProperties.ParentMetaSchema = ParentMetaSchema as MetaSchema;
			}
		}
		private ProcessSchemaNestedParameterCollection _itemProperties = new ProcessSchemaNestedParameterCollection();
		#endregion

		#region Methods: Private


		// Decides whether the parameter points to a page schema: it must be a Lookup-typed
		// parameter with exactly this reference schema UId, and a constant source value that
		// parses as a non-empty Guid. Any failed condition yields false.
		private bool CheckMappingSchema()
		{
			if (DataValueType == null) {
				return false;
			}
			if (DataValueType.Name != "Lookup") {
				return false;
			}
			// Reading ReferenceSchemaUId here can trigger lazy resolution and CreateVirtualSchema.
			if (!ReferenceSchemaUId.Equals(new Guid("78c51e00-4ed6-43d1-be52-5db27687202f"))) {
				return false;
			}
			if (SourceValue.Source != ProcessSchemaParameterValueSource.ConstValue) {
				return false;
			}
			if (SourceValue.Value == null || !StringUtilities.IsValidGuid(SourceValue.Value)) {
				return false;
			}
			var pageSchemaUId = new Guid(SourceValue.Value);
			if (pageSchemaUId.Equals(Guid.Empty)) {
				return false;
			}
			return true;
		}

		// Resolves a manager item into a schema. A loaded instance is returned as is; otherwise
		// the schema is loaded from metadata for the owner schema's package, or for the process
		// schema's own package when there is no owner. Any exception during that load is turned
		// into null.
		private EntitySchema FindReferenceSchema(EntitySchemaManager entitySchemaManager,
			ISchemaManagerItem<EntitySchema> schemaManagerItem) {
			if (schemaManagerItem == null) {
				return null;
			}
			if (schemaManagerItem.SafeInstance != null) {
				return schemaManagerItem.SafeInstance;
			}
			var ownerSchemaPackageUId = ProcessSchema.OwnerSchema?.PackageUId;
			// Takes the process schema's package only when OwnerSchema or its PackageUId is null.
			Guid localPackageUId = ownerSchemaPackageUId ?? ProcessSchema.PackageUId;
			UserConnection userConnection = entitySchemaManager.SchemaManagerProvider.AppConnection.SystemUserConnection;
			Guid uId = GetParentEntitySchemaUId(schemaManagerItem);
			try {
				return entitySchemaManager.FindInstanceFromMetaDataByPackageUId(uId, localPackageUId, userConnection);
			} catch {
				return null;
			}
		}

		// For an item that extends a parent schema the parent's UId is used, so the load works on
		// the base schema, not the extension.
		private Guid GetParentEntitySchemaUId(ISchemaManagerItem<EntitySchema> schemaManagerItem) {
			if (!schemaManagerItem.ExtendParent) {
				return schemaManagerItem.UId;
			}
			return schemaManagerItem.ParentUId;
		}

		// With no EntitySchemaManager the result is null. Parameters read from metadata resolve
		// through the manager item and the package-aware load in FindReferenceSchema; others ask
		// the manager for the instance directly.
		private EntitySchema FindReferenceSchemaByUId(Guid referenceSchemaUId) {
			EntitySchemaManager entitySchemaManager = EntitySchemaManager;
			if (entitySchemaManager == null) {
				return null;
			}
			if (IsDeserializedFromMetaData) {
				ISchemaManagerItem<EntitySchema> schemaManagerItem = entitySchemaManager.FindItemByUId(referenceSchemaUId);
				return FindReferenceSchema(entitySchemaManager, schemaManagerItem);
			}
			return entitySchemaManager.FindInstanceByUId(referenceSchemaUId);
		}

		// Same branching as FindReferenceSchemaByUId, keyed by schema name.
		private EntitySchema FindReferenceSchemaByName(string referenceSchemaName) {
			EntitySchemaManager entitySchemaManager = EntitySchemaManager;
			if (entitySchemaManager == null) {
				return null;
			}
			if (IsDeserializedFromMetaData) {
				ISchemaManagerItem<EntitySchema> schemaManagerItem = entitySchemaManager.FindItemByName(referenceSchemaName);
				return FindReferenceSchema(entitySchemaManager, schemaManagerItem);
			}
			return entitySchemaManager.FindInstanceByName(referenceSchemaName);
		}

		// The null-conditional call yields null when there is no EntitySchemaManager; the string
		// overload below does the same.
		private ISchemaManagerItem<EntitySchema> FindReferenceSchemaItem(Guid referenceSchemaUId) {
			return EntitySchemaManager?.FindItemByUId(referenceSchemaUId);
		}

		private ISchemaManagerItem<EntitySchema> FindReferenceSchemaItem(string referenceSchemaName) {
			return EntitySchemaManager?.FindItemByName(referenceSchemaName);
		}

		// Copies each mapping of the owning process onto the parameter with the same UId in the
		// cached page's events process. Mappings whose target is not a parameter there are
		// skipped, and a page without an events process is left unchanged.
		private void ApplyProcessMappings() {
			if (_mappingSchema == null) {
				throw new NullOrEmptyException();
			}
			if (_mappingSchema.EventsProcessSchema == null) {
				return;
			}
			ProcessSchemaParameterCollection parameters = _mappingSchema.EventsProcessSchema.Parameters;
			foreach (ProcessSchemaMapping mapping in ProcessSchema.Mappings) {
				ProcessSchemaParameter processSchemaParameter = parameters.FindByUId(mapping.TargetUId);
				if (processSchemaParameter != null) {
					// Each target gets a new value built from the mapping source, and its own
					// SourceValue setter then repoints any mapping in its process to that value.
					processSchemaParameter.SourceValue =
						new ProcessSchemaParameterValue(mapping.Source) { ProcessParameter = processSchemaParameter };
				}
			}
		}
		#endregion

		#region Methods: Protected

		// Backing state for the reference schema, shared by ReferenceSchema, ReferenceSchemaUId
		// and ReferenceSchemaName. Each property's setter resets the others' flags so the next
		// read re-resolves from whichever was set last.
		private LocalizableString _group;

		private bool _isReferenceSchemaInitialized;

		private EntitySchema _referenceSchema;

		private bool _isReferenceSchemaUIdInitialized;

		private Guid _referenceSchemaUId;

		private string _referenceSchemaName = string.Empty;

		// A non-empty UId is preferred over the name. When a schema is found, the stored UId
		// becomes the parent schema's UId if the schema extends a parent, so a schema extending P
		// leaves ReferenceSchemaUId equal to P's UId. When nothing is found, all flags stay false.
		private void InitializeReferenceSchema() {
			if (!GuidUtilities.IsEmpty(_referenceSchemaUId)) {
				_referenceSchema = FindReferenceSchemaByUId(_referenceSchemaUId);
			} else if (!string.IsNullOrEmpty(_referenceSchemaName)) {
				_referenceSchema = FindReferenceSchemaByName(_referenceSchemaName);
			}
			if (_referenceSchema != null) {
				_referenceSchemaUId = _referenceSchema.ExtendParent ? _referenceSchema.ParentSchemaUId
					: _referenceSchema.UId;
				_referenceSchemaName = _referenceSchema.Name;
				_isReferenceSchemaInitialized = true;
				_isReferenceSchemaUIdInitialized = true;
			}
		}

		// True only when the source value exists and is marked as a formula.
		private bool GetIsFormulaValue()
		{
			ProcessSchemaParameterValue value = SourceValue;
			if (value == null) {
				return false;
			}
			if (value.IsFormula) {
				return true;
			}
			return false;
		}

		// The is-checks are false for null, so an unresolved type counts as not localizable.
		private bool GetIsLocalizableValueType() {
			var dataValueType = DataValueType;
			return dataValueType is TextDataValueType
				|| dataValueType is LocalizableStringDataValueType
				|| dataValueType is LocalizableParameterValuesListDataValueType
				|| dataValueType is EntityColumnMappingCollectionDataValueType;
		}

		// Because && short-circuits, DataValueType.UId is read only after the first check has
		// shown the type is non-null.
		private bool GetShouldIncludeLocalizableValue()
		{
			return GetIsLocalizableValueType() && !DataValueType.GetIsComplexLocalizableValueType(DataValueType.UId)
				&& !GetIsFormulaValue();
		}
		#endregion

		#region Methods: Internal

		// The caption is added when the parameter is not inherited, when inherited values are
		// requested, or when the caption already has a value; ! binds first, then |, then ||.
		private void TryGetLocalizableCaption(ICollection<LocalizableValue> values, bool includeInherited) {
			if (Caption != null) {
				if (!IsInherited | includeInherited || Caption.HasValue) {
					values.Add(Caption);
				}
			}
		}

		// The base class handles its own keys first. Keys that match no case are ignored here, and
		// the two nested objects are bracketed by ReadInto and ReadOut. Key order matters: a
		// ReferenceSchemaName key read after ReferenceSchemaUId clears the identifier when the
		// name is non-empty.
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			string value = reader.CurrentName;
			switch (value) {
				case DataValueTypeUIdPropertyName:
					DataValueTypeUId = reader.GetGuidValue();
					break;
				case SourceMetaPathPropertyName:
					SourceMetaPath = reader.GetStringValue();
					break;
				case SourcePathPropertyName:
					SourcePath = reader.GetStringValue();
					break;
				case SourceValuePropertyName:
					reader.ReadInto();
					SourceValue.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case TargetMetaPathPropertyName:
					TargetMetaPath = reader.GetStringValue();
					break;
				case TargetPathPropertyName:
					TargetPath = reader.GetStringValue();
					break;
				case IsRequiredPropertyName:
					IsRequired = reader.GetBoolValue();
					break;
				case ReferenceSchemaUIdPropertyName:
					ReferenceSchemaUId = reader.GetGuidValue();
					break;
				case IsValueSerializablePropertyName:
					IsValueSerializable = reader.GetBoolValue();
					break;
				case IsResultPropertyName:
					IsResult = reader.GetBoolValue();
					break;
				case IsPerformerPropertyName:
					IsPerformer = reader.GetBoolValue();
					break;
				case IsCopyValuePropertyName:
					IsCopyValue = reader.GetBoolValue();
					break;
				case RefernceSchemaNamePropertyName:
					ReferenceSchemaName = reader.GetStringValue();
					break;
				case IsLazyPropertyName:
					IsLazy = reader.GetBoolValue();
					break;
				case TagPropertyName:
					Tag = reader.GetStringValue();
					break;
				case DirectionPropertyName:
					// The direction is read with the reader's enum conversion; when the key is
					// absent it keeps its initial value, Variable.
					Direction = reader.GetEnumValue<ProcessSchemaParameterDirection>();
					break;
				case ItemPropertiesPropertyName:
					reader.ReadInto();
					ItemProperties.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case SourceParameterUIdPropertyName:
					SourceParameterUId = reader.GetGuidValue();
					break;
			}
		}

		// Resolves only the identifier, through the manager item rather than a full schema load.
		// With a schema already resolved its UId is taken directly; otherwise the UId or, failing
		// that, the name is looked up, and an extending item yields its ParentUId. When nothing is
		// found the flag stays false.
		protected virtual void InitializeReferenceSchemaUId() {
			if (_isReferenceSchemaInitialized) {
				_referenceSchemaUId = _referenceSchema.UId;
				return;
			}
			ISchemaManagerItem<EntitySchema> referenceSchemaItem = null;
			if (!GuidUtilities.IsEmpty(_referenceSchemaUId)) {
				referenceSchemaItem = FindReferenceSchemaItem(_referenceSchemaUId);
			} else if (!string.IsNullOrEmpty(_referenceSchemaName)) {
				referenceSchemaItem = FindReferenceSchemaItem(_referenceSchemaName);
			}
			if (referenceSchemaItem != null) {
				_referenceSchemaUId = referenceSchemaItem.ExtendParent ? referenceSchemaItem.ParentUId : referenceSchemaItem.UId;
				_referenceSchemaName = referenceSchemaItem.Name;
				_isReferenceSchemaUIdInitialized = true;
			}
		}

		/// <summary>
		/// Returns a value indicating whether the parameter or any of its nested parameters has a source value set.
		/// </summary>
		internal bool GetIsSourceValueDefined() {
			// A parameter with no source of its own still counts as defined when any parameter
			// returned by GetParametersWithNested has a source.
			if (SourceValue.Source == ProcessSchemaParameterValueSource.None) {
				return ItemProperties.GetParametersWithNested().Any(p => p.SourceValue.Source != ProcessSchemaParameterValueSource.None);
			}
			return true;
		}

		// Binds each localizable string to a resource key under resourceGroupName, with the
		// suffixes Caption, Group, Value and DisplayValue. Nested item parameters are handled
		// recursively under a key extended by their own name.
		protected internal override void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
			string resourceGroupName) {
			if (Caption == null) {
				Caption = new LocalizableString();
			}
			if (Group == null) {
				Group = new LocalizableString();
			}
			Caption.SetResourceInfo(storage, resourceManagerName,
				StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Caption", separator: "."), false);
			Group.SetResourceInfo(storage, resourceManagerName,
				StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Group", separator: "."), false);
			if (SourceValue == null) {
				return;
			}
			string itemResourceGroupName = StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Value", separator: ".");
			// The value string is bound only for localizable value types and the metadata text
			// type, while ResourceItemName and the display value are bound for every type.
			if (GetIsLocalizableValueType() || DataValueTypeUId == DataValueType.MetaDataTextDataValueTypeUId) {
				SourceValue.LocalizableValue.SetResourceInfo(storage, resourceManagerName, itemResourceGroupName,
					false);
			}
			SourceValue.ResourceItemName = itemResourceGroupName;
			SourceValue.LocalizableDisplayValue.SetResourceInfo(storage, resourceManagerName,
				StringUtilities.ConcatIfNotEmpty(resourceGroupName, "DisplayValue", separator: "."), false);
			SourceValue.LocalizableCollectionValue?.InitializeLocalizableValues(storage, resourceManagerName,
				itemResourceGroupName, false);
			foreach (ProcessSchemaParameter propertyParameter in ItemProperties) {
				propertyParameter.InitializeLocalizableValues(storage, resourceManagerName,
					StringUtilities.ConcatIfNotEmpty(resourceGroupName, propertyParameter.Name, separator: "."));
			}
		}

		// Adds the strings that take part in localization: caption, group (under the same
		// inherited rule as the caption, without the has-value case), the value when
		// GetShouldIncludeLocalizableValue allows it, the display value always, then collection
		// values and nested parameters recursively.
		protected internal override void GetLocalizableValues(ICollection<LocalizableValue> values,
			bool includeInherited) {
			TryGetLocalizableCaption(values, includeInherited);
			if (Group != null && !IsInherited | includeInherited) {
				values.Add(Group);
			}
			if (SourceValue == null) {
				return;
			}
			if (GetShouldIncludeLocalizableValue()) {
				values.Add(SourceValue.LocalizableValue);
			}
			values.Add(SourceValue.LocalizableDisplayValue);
			SourceValue.LocalizableCollectionValue?.GetLocalizableValues(values);
			foreach (ProcessSchemaParameter propertyParameter in ItemProperties) {
				propertyParameter.GetLocalizableValues(values, includeInherited);
			}
		}

		// Mirrors InitializeLocalizableValues: the value string is loaded under the same type
		// condition, and the display value, collection values and nested parameters always.
		protected internal override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			if (Group != null) {
				Group.LoadCultureValues();
			}
			if (SourceValue == null) {
				return;
			}
			if (GetIsLocalizableValueType() || DataValueTypeUId == DataValueType.MetaDataTextDataValueTypeUId) {
				SourceValue.LocalizableValue.LoadCultureValues();
			}
			SourceValue.LocalizableDisplayValue.LoadCultureValues();
			SourceValue.LocalizableCollectionValue?.LoadLocalizableValues();
			foreach (ProcessSchemaParameter propertyParameter in ItemProperties) {
				propertyParameter.LoadLocalizableValues();
			}
		}

		// Only for entity-collection parameters with a reference schema UId and a non-empty
		// constant source value: the value is read as JSON describing entity schema data and
		// passed to EntitySchemaManager.ForceGetSchema.
		protected internal void CreateVirtualSchema() {
			ProcessSchemaParameterValue sourceValue = SourceValue;
			// Reads the _referenceSchemaUId field, not the property, because the
			// ReferenceSchemaUId getter itself calls this method.
			if (DataValueTypeUId != DataValueType.EntityCollectionDataValueTypeUId || GuidUtilities.IsEmpty(_referenceSchemaUId)
				|| sourceValue.Source != ProcessSchemaParameterValueSource.ConstValue
				|| StringUtilities.IsNullOrEmpty(sourceValue.Value)) {
				return;
			}
			var schemaData = Json.Deserialize<EntitySchemaProcessData>(sourceValue.Value);
			EntitySchemaManager.ForceGetSchema(schemaData);
		}

		#endregion

		#region Methods: Public

		// The base class writes its fields first. The third argument of each WriteValue matches
		// the initial value this class gives the property, for example true for
		// IsValueSerializable and Variable for Direction. SourceValue is always written as a
		// nested object; ItemProperties only when non-empty.
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(DataValueTypeUIdPropertyName, DataValueTypeUId, Guid.Empty);
			writer.WriteStartObject(SourceValuePropertyName);
			SourceValue.WriteMetaData(writer);
			writer.WriteFinishObject();
			writer.WriteValue(SourceMetaPathPropertyName, SourceMetaPath, null);
			writer.WriteValue(SourcePathPropertyName, SourcePath, null);
			writer.WriteValue(TargetMetaPathPropertyName, TargetMetaPath, null);
			writer.WriteValue(TargetPathPropertyName, TargetPath, null);
			writer.WriteValue(IsRequiredPropertyName, IsRequired, false);
			// Reading ReferenceSchemaUId can trigger lazy resolution here. It is written under L9
			// before the name under L16, the order ApplyMetaDataValue relies on.
			writer.WriteValue(ReferenceSchemaUIdPropertyName, ReferenceSchemaUId, Guid.Empty);
			writer.WriteValue(IsValueSerializablePropertyName, IsValueSerializable, true);
			writer.WriteValue(IsResultPropertyName, IsResult, false);
			writer.WriteValue(IsPerformerPropertyName, IsPerformer, false);
			writer.WriteValue(IsCopyValuePropertyName, IsCopyValue, false);
			writer.WriteValue(RefernceSchemaNamePropertyName, ReferenceSchemaName, string.Empty);
			writer.WriteValue(IsLazyPropertyName, IsLazy, false);
			writer.WriteValue(TagPropertyName, Tag, string.Empty);
			writer.WriteValue(DirectionPropertyName, Direction, ProcessSchemaParameterDirection.Variable);
			writer.WriteValue(SourceParameterUIdPropertyName, SourceParameterUId, Guid.Empty);
			if (!CollectionUtilities.IsEmpty(ItemProperties)) {
				writer.WriteStartCollection(ItemPropertiesPropertyName);
				ItemProperties.WriteMetaData(writer);
				writer.WriteFinishCollection();
			}
		}

		/// <summary>
		/// Adds the parameter to its container: the process schema itself when ContainerUId is empty,
		/// otherwise the element with that identifier. This mirrors the removal of a parameter.
		/// </summary>
		public override void AddToProcessSchema() {
			// The element found for a non-empty ContainerUId must implement
			// IProcessElementMetaInfo, or the cast throws.
			IProcessElementMetaInfo container = Guid.Empty.Equals(ContainerUId)
				? ProcessSchema
				: (IProcessElementMetaInfo)ProcessSchema.GetBaseElementByUId(ContainerUId);
			container.Parameters.Add(this);
		}

		// Uses the copy constructor, so the clone gets its own source value, group and item
		// collection, but shares a resolved DataValueType object.
		public override object Clone() {
			return new ProcessSchemaParameter(this);
		}

		// Compares identity, name (ordinal), flags, types, reference schema and source values.
		// Caption, Direction, Tag, IsLazy, the paths and ItemProperties are not compared.
		public override bool Equals(object obj) {
			var schemaParameter = obj as ProcessSchemaParameter;
			if (schemaParameter == null) {
				return false;
			}
			if (!UId.Equals(schemaParameter.UId)) {
				return false;
			}
			if (string.CompareOrdinal(Name, schemaParameter.Name) != 0) {
				return false;
			}
			if (IsRequired != schemaParameter.IsRequired) {
				return false;
			}
			if (IsResult != schemaParameter.IsResult) {
				return false;
			}
			if (IsPerformer != schemaParameter.IsPerformer) {
				return false;
			}
			if (IsValueSerializable != schemaParameter.IsValueSerializable) {
				return false;
			}
			if (IsCopyValue != schemaParameter.IsCopyValue) {
				return false;
			}
			// Groups are compared only when both have values, so a parameter with an empty group
			// equals one that has a group, other fields being equal.
			if (Group.HasValue && schemaParameter.Group.HasValue &&
				!string.Equals(Group.Value, schemaParameter.Group.Value)) {
				return false;
			}
			if (!DataValueTypeUId.Equals(schemaParameter.DataValueTypeUId)) {
				return false;
			}
			if (!string.Equals(ReferenceSchemaName, schemaParameter.ReferenceSchemaName)) {
				return false;
			}
			if (!ReferenceSchemaUId.Equals(schemaParameter.ReferenceSchemaUId)) {
				return false;
			}
			if (!SourceValue.Equals(schemaParameter.SourceValue)) {
				return false;
			}
			if (!SourceParameterUId.Equals(schemaParameter.SourceParameterUId)) {
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		// Builds a path from the OwnerSchema and Schema templates, both formatted with "false" and
		// followed by a dot, then either the Parameter template alone or the Element template for
		// the container joined by a dot with the Parameter template.
		public string GetMetaPath() {
			string metaPath = StringUtilities.ConcatIfNotEmpty(new[] {
					string.Format(MetaPathTemplates["OwnerSchema"], "false"),
					string.Format(MetaPathTemplates["Schema"], "false")
				}, ".") + ".";

			// A parameter whose container is empty or is the process schema itself is addressed
			// directly under the process; any other container adds an Element segment with the
			// container's UId.
			if (Guid.Empty.Equals(ContainerUId) || ContainerUId.Equals(ProcessSchema.UId)) {
				return metaPath + string.Format(MetaPathTemplates["Parameter"], UId);
			} else {
				return metaPath + StringUtilities.ConcatIfNotEmpty(new[] {
						string.Format(MetaPathTemplates["Element"], ContainerUId),
						string.Format(MetaPathTemplates["Parameter"], UId)
					}, ".");
			}
		}
		#endregion
	}
}
