/*
 * Models one column of an entity schema: its data type, lookup reference, requirement and index
 * flags, default value, localizable caption and description, and the field names that hold its
 * value and display value. Several values are computed on first read and cached behind
 * "initialized" flags. The setters of Name, DataValueType, ReferenceSchema and ReferenceSchemaUId
 * clear those flags, so the next read recomputes them. WriteMetaData writes each property under a
 * short key together with its default. ApplyMetaDataValue is called once per key read back and
 * switches on the same key constants.
 */
namespace DorraVex.Core.Entities
{
	using System;
	using System.Diagnostics;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	// The attributes tell the designer how to show the column: its groups and positions, which
	// fields are required, and which value providers and editors to use. Each MetaPropertyName
	// matches one of the key constants below. The change handlers set ReferenceSchemaUId,
	// ReferenceEnumType, IsWeakReference and IsCascade visible when DataValueType takes the listed
	// value.
	[DesignModeClass(DefNamePrefix = "Column")]
	[DesignModePropertyChangeHandler(Action = DesignModePropertyChangeHandlerAction.SetIsVisible, DependedProperties = "ReferenceSchemaUId", Property = "DataValueType",
		Values = "b295071f-7ea9-4e62-8d1a-919bf3732ff2", ActionValue = true, Name = "DataValueType.ChangeHandler.ReferenceSchemaUId")]
	[DesignModePropertyChangeHandler(Action = DesignModePropertyChangeHandlerAction.SetIsVisible, DependedProperties = "ReferenceEnumType",
		Values = "843cce32-51af-4442-b1e5-be74eb0a1a65", ActionValue = true, Property = "DataValueType", Name = "DataValueType.ChangeHandler.ReferenceEnumType")]
	[DesignModePropertyChangeHandler(Action = DesignModePropertyChangeHandlerAction.SetIsVisible, DependedProperties = "IsWeakReference",
		ActionValue = true, Property = "DataValueType", Values = "b295071f-7ea9-4e62-8d1a-919bf3732ff2", Name = "DataValueType.ChangeHandler.IsWeakReference")]
	[DesignModePropertyChangeHandler(Action = DesignModePropertyChangeHandlerAction.SetIsVisible, DependedProperties = "IsCascade",
		ActionValue = true, Property = "DataValueType", Values = "b295071f-7ea9-4e62-8d1a-919bf3732ff2", Name = "DataValueType.ChangeHandler.IsCascade")]

	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeGroup(Name = "String", Position = 2)]
	[DesignModeGroup(Name = "Lookup", Position = 3)]
	[DesignModeGroup(Name = "Behaviour", Position = 5)]

	[DesignModeProperty(Name = "Caption", AllowEditInherited = true, Group = "General", Position = 1, UsageType = DesignModeUsageType.General, MetaPropertyName = "E13",
		ValuesProvider = "LocalizableStringProvider", Editor = "xtype=localizabletextedit", ForeignPackageEditMode = ForeignPackageEditMode.Edit, IsRequired = true)]
	[DesignModeProperty(Name = "Name", OverrideResources = true, Group = "General", Position = 2, UsageType = DesignModeUsageType.General, IsRequired = true)]
	[DesignModeProperty(Name = "DataValueType", Group = "General", Position = 3, UsageType = DesignModeUsageType.Advanced, AllowEmpty = false,
		ValuesProvider = "DataValueTypeManagerInstanceValuesProvider", IsRequired = true)]
	[DesignModeProperty(Name = "Description", Group = "General", Position = 4, MetaPropertyName = "E14", UsageType = DesignModeUsageType.Advanced, AllowEditInherited = true,
											ValuesProvider = "LocalizableStringProvider", Editor = "xtype=localizabletextedit", ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "ReferenceSchemaUId", Group = "Lookup", Position = 5, AllowEditInherited = true,
		ValuesProvider = "EntitySchemaManagerUIdValuesProvider", UsageType = DesignModeUsageType.General, OverrideResources = true)]
	[DesignModeProperty(Name = "IsCascade", Group = "Lookup", Position = 6, UsageType = DesignModeUsageType.General, MetaPropertyName = "E9")]
	[DesignModeProperty(Name = "IsWeakReference", Group = "Lookup", Position = 7, UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "E8")]

	[DesignModeProperty(Name = "RequirementType", Group = "Behaviour", Position = 8, UsageType = DesignModeUsageType.General, MetaPropertyName = "E2",
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "DefValue", Group = "Behaviour", MetaPropertyName = "E12", Position = 9, ValuesProvider = "ControlEntitySchemaColumnDefProvider",
											AllowEditInherited = true, UsageType = DesignModeUsageType.General, Editor = "xtype=controlentityschemacolumndefedit;dataProvider=controlentityschemacolumndefdataprovider",
											FormatType = DesignModePropertyScriptFormatType.SetMethod, ClientScriptFormat = "{0}.setImage({1});", ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "IsValueCloneable", Group = "Behaviour", Position = 10, UsageType = DesignModeUsageType.General, MetaPropertyName = "E5",
											AllowEditInherited = true, ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "IsIndexed", Group = "Behaviour", Position = 11, UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "E6", ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "IsVirtual", Group = "Behaviour", Position = 12, UsageType = DesignModeUsageType.None, MetaPropertyName = "E4")]
	[DesignModeProperty(Name = "UsageType", Group = "Behaviour", Position = 15, UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "E15", ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "IsTrackChangesInDB", Group = "Behaviour", Position = 14, UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "E16",
		AllowEditInherited = true)]

	[DesignModeProperty(Name = "ColumnValueName", UsageType = DesignModeUsageType.None, MetaPropertyName = "E17")]
	[DesignModeProperty(Name = "DisplayColumnValueName", UsageType = DesignModeUsageType.None, MetaPropertyName = "E18")]

	[DesignModeProperty(Name = "IsMultiLineText", Group = "String", DefValue = false, Position = 17, MetaPropertyName = "E19"
		, UsageType = DesignModeUsageType.General, ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
    [DesignModeProperty(Name = "IsSimpleLookup", Group = "Lookup", DefValue = false, Position = 18, MetaPropertyName = "E20",
						UsageType = DesignModeUsageType.General, ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "IsLocalizable", Group = "String", DefValue = false, Position = 19, MetaPropertyName = "E21", UsageType = DesignModeUsageType.Advanced)]
	
	[DebuggerDisplay("Name={Name};DataValueType={DataValueType};IsVirtual={IsVirtual}")]
	[MetaType("{D82CE7A8-867C-4b64-B5D6-B380BACFEDB5}")]
	public class EntitySchemaColumn : SchemaProperty
	{
		#region Constants: Private

		// These keys are used both when writing metadata and when matching keys on read. Changing
		// one stops metadata already written under the old key from being applied to that
		// property.
		private const string RequirementTypePropertyName = "E2";
		private const string IsVirtualPropertyName = "E4";
		private const string IsValueCloneablePropertyName = "E5";
		private const string IsIndexedPropertyName = "E6";
		private const string ReferenceEnumTypePropertyName = "E7";
		private const string IsWeakReferencePropertyName = "E8";
		private const string IsCascadePropertyName = "E9";
		private const string DefValuePropertyName = "E12";
		private const string CaptionPropertyName = "E13";
		private const string DescriptionPropertyName = "E14";
		private const string UsageTypePropertyName = "E15";
		private const string ColumnValueNamePropertyName = "E17";
		private const string DisplayColumnValueNamePropertyName = "E18";
		private const string IsMultiLineTextPropertyName = "E19";
		private const string IsSimpleLookupPropertyName = "E20";
		private const string IsLocalizablePropertyName = "E21";
		// This key alone is internal, so other types in the assembly can refer to it.
		internal const string IsTrackChangesInDBPropertyName = "E16";

		#endregion

		#region Fields: Private

		// Each cached value is paired with a flag rather than tested for null, so an assigned
		// value, even null, is returned as is. DisplayColumnValueName is the exception: it also
		// recomputes when its cached string is null or empty.
		private bool _isCaptionInitialized;
		private LocalizableString _caption;
		private bool _isDescriptionInitialized;
		private LocalizableString _description;
		private bool _isNamePrefixInitialized;
		private string _namePrefix;
		private bool _isColumnValueNameInitialized;
		private string _columnValueName;
		private bool _isDisplayColumnValueNameInitialized;
		private string _displayColumnValueName;
		// _isIndexed holds the setting; _index is built lazily by Index and is valid only while
		// _isIndexInitialized is true.
		private bool _isIndexed;
		private bool _isIndexInitialized;
		private EntitySchemaIndex _index;
		// A null _displayValueType means "not yet computed", so DisplayValueType fills it on its
		// next read.
		private Type _displayValueType;
		private EntitySchemaColumnDef _defValue;
		// Starts as true, matching the DefValue = true of the metadata attribute and the default
		// that WriteMetaData passes, so metadata without this key leaves the column cloneable.
		private bool _isValueCloneable = true;

		#endregion

		#region Constructors: Public

		// Leaves every setting at its default; DataValueTypeManager is not assigned here.
		public EntitySchemaColumn()
		{
		}

		// The base constructor runs before this body, so a null dataValueType reaches it before
		// the null check below. DataValueTypeManager is then taken from the given type.
		public EntitySchemaColumn(EntitySchema entitySchema, DataValueType dataValueType)
			: base(entitySchema, dataValueType)
		{
			if (dataValueType == null) {
				throw new ArgumentNullException("dataValueType");
			}
			DataValueTypeManager = dataValueType.DataValueTypeManager;
		}

		// Copies the settings this class defines. DefValue is copied only when the source's
		// default has a source other than None. The copy then gets a new EntitySchemaColumnDef,
		// and the DefValue setter points that object's ParentColumn at the copy.
		public EntitySchemaColumn(EntitySchemaColumn source)
			: base(source)
		{
			RequirementType = source.RequirementType;
			IsVirtual = source.IsVirtual;
			IsDeserializedFromMetaData = source.IsDeserializedFromMetaData;
			IsDBReadOnly = source.IsDBReadOnly;
			IsValueCloneable = source.IsValueCloneable;
			IsIndexed = source.IsIndexed;
			IsTrackChangesInDB = source.IsTrackChangesInDB;
			ReferenceValueListSchemaUId = source.ReferenceValueListSchemaUId;
			ReferenceEnumType = source.ReferenceEnumType;
			ReferenceSchemaUId = source.ReferenceSchemaUId;
			ReferenceSchema = source.ReferenceSchema;
			IsWeakReference = source.IsWeakReference;
			IsCascade = source.IsCascade;
			UsageType = source.UsageType;
			CreatedInSchemaUId = source.CreatedInSchemaUId;
			ModifiedInSchemaUId = source.ModifiedInSchemaUId;
			IsMultiLineText = source.IsMultiLineText;
			IsSimpleLookup = source.IsSimpleLookup;
			IsLocalizable = source.IsLocalizable;
			if (source.HasDefValue) {
				DefValue = new EntitySchemaColumnDef(source.DefValue);
			}
		}

		#endregion

		#region Properties: Internal

		internal bool IsLocalizationText { get; set; }

		// A plain cast, so an owner of another schema type raises InvalidCastException, and a null
		// owner gives null.
		internal EntitySchema ParentSchema {
			get { return (EntitySchema)ParentMetaSchema; }
		}

		internal bool DenyCodeGeneration { get; set; }

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{42C0C55C-E87F-44b9-A386-DB46F0A149F1}", Manager = "DataValueTypeManager")]
		[DBMetaTypeProperty(DBMetaInfoItemType.Column, typeof(DataValueTypeDBMetaTypeConverter))]
		public override DataValueType DataValueType {
			get {
				return base.DataValueType;
			}
			// Clears the display type and both value-name caches, because each of them depends on
			// whether the type is a lookup.
			set {
				_displayValueType = null;
				_isColumnValueNameInitialized = false;
				_isDisplayColumnValueNameInitialized = false;
				base.DataValueType = value;
			}
		}

		[DBMetaTypeProperty(DBMetaInfoItemType.PrimaryKey | DBMetaInfoItemType.DefValue | DBMetaInfoItemType.Column | DBMetaInfoItemType.ForeignKey,
			typeof(GuidDBMetaTypeConverter))]
		public override Guid UId {
			get {
				return base.UId;
			}
			set {
				base.UId = value;
			}
		}

		// Reading also drops the cached display type. Any read of ReferenceSchema, including those
		// inside ColumnValueName and DisplayColumnValueName, therefore makes the next
		// DisplayValueType call recompute.
		public override EntitySchema ReferenceSchema {
			get {
				_displayValueType = null;
				return base.ReferenceSchema;
			}
			set {
				_displayValueType = null;
				_isColumnValueNameInitialized = false;
				_isDisplayColumnValueNameInitialized = false;
				base.ReferenceSchema = value;
			}
		}

		[MetaTypeProperty("{0E119C8D-658F-4FF4-A605-9F34C1B00578}", Manager = "EntitySchemaManager")]
		[DBMetaTypeProperty(DBMetaInfoItemType.Column, typeof(GuidDBMetaTypeConverter))]
		public override Guid ReferenceSchemaUId {
			get {
				return base.ReferenceSchemaUId;
			}
			// The base value is stored first, then the name caches are cleared, since lookup names
			// are built from the referenced schema's columns.
			set {
				base.ReferenceSchemaUId = value;
				_isColumnValueNameInitialized = false;
				_isDisplayColumnValueNameInitialized = false;
			}
		}

		[MetaTypeProperty("{6CA6792F-EA79-4405-BB17-06E74F958DB0}", Manager = "ValueListSchemaManager")]
		[DBMetaTypeProperty(DBMetaInfoItemType.Column, typeof(GuidDBMetaTypeConverter))]
		public override Guid ReferenceValueListSchemaUId {
			get {
				return base.ReferenceValueListSchemaUId;
			}
			set {
				base.ReferenceValueListSchemaUId = value;
			}
		}

		public override ValueListSchema ReferenceValueListSchema {
			get {
				return base.ReferenceValueListSchema;
			}
			set {
				base.ReferenceValueListSchema = value;
			}
		}

		[MetaTypeProperty("{93A7D6E6-CFDE-4ed2-B731-FA1CFC932D55}", "DorraVex.Core", "EntitySchemaColumn.Caption")]
		[DBMetaTypeProperty(DBMetaInfoItemType.Column, typeof(LocalizableStringDBMetaTypeConverter))]
		public override LocalizableString Caption {
			// Creates an empty LocalizableString on first read, so the getter returns null only
			// after null has been assigned.
			get {
				if (!_isCaptionInitialized) {
					_caption = new LocalizableString();
					_isCaptionInitialized = true;
				}
				return _caption;
			}
			set {
				_caption = value;
				_isCaptionInitialized = true;
			}
		}

		[MetaTypeProperty("{4F7A4059-AA6C-4B1B-9D47-9C4D07F65B3D}", "DorraVex.Core", "EntitySchemaColumn.Description.Caption")]
		public override LocalizableString Description {
			// Same lazy creation as Caption: an empty LocalizableString is made on first read.
			get {
				if (!_isDescriptionInitialized) {
					_description = new LocalizableString();
					_isDescriptionInitialized = true;
				}
				return _description;
			}
			set {
				_description = value;
				_isDescriptionInitialized = true;
			}
		}

		[DBMetaTypeProperty(DBMetaInfoItemType.Column, typeof(GuidDBMetaTypeConverter))]
		public override Guid CreatedInSchemaUId { get; set; }

		public override string Name {
			get {
				return base.Name;
			}
			// Renaming an inherited column throws ArgumentException. Otherwise both value-name
			// caches are cleared, because they are built from Name.
			set {
				if (IsInherited) {
					throw new ArgumentException(new LocalizableString("DorraVex.Core", "EntitySchemaColumn.Exception.InheritedColumnNameCanBeChanged"));
				}
				_isColumnValueNameInitialized = false;
				_isDisplayColumnValueNameInitialized = false;
				base.Name = value;
			}
		}

		public override string NamePrefix {
			// Read once from the parent schema's SystemUserConnection and kept for the column's
			// lifetime. A null ParentSchema on first read raises NullReferenceException.
			get {
				if (!_isNamePrefixInitialized) {
					_namePrefix = ParentSchema.SystemUserConnection.SchemaNamePrefix;
					_isNamePrefixInitialized = true;
				}
				return _namePrefix;
			}
		}

		[Obsolete("7.14.0 | Property is not in use and will be removed in upcoming releases")]
		public EntitySchemaColumnReferenceSchemaCollection ReferenceSchemaList { get; set; }

		[Obsolete("7.14.0 | Property is not in use and will be removed in upcoming releases")]
		public bool HasReferenceSchemaList => false;

		[MetaTypeProperty("{9604C0DD-B8AD-4E75-95A0-29FE6F60C00D}")]
		public virtual string ColumnValueName {
			// A lookup column is named Name plus the referenced schema's primary column name: Name
			// "Owner" and primary column "Id" give "OwnerId". Other columns use Name itself. When
			// the reference schema or its primary column is missing, the getter throws
			// InvalidObjectStateException and caches nothing, so the next read tries again.
			get {
				if (_isColumnValueNameInitialized) {
					return _columnValueName;
				}
				if (IsLookupType) {
					if (ReferenceSchema == null) {
						throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "EntitySchemaColumn.Exception.ReferenceSchemaEmpty"), Caption);
					}
					EntitySchemaColumn primaryColumn = ReferenceSchema.PrimaryColumn;
					if (primaryColumn == null) {
						throw new InvalidObjectStateException(string.Format(
							new LocalizableString("DorraVex.Core", "EntitySchemaColumn.Exception.PrimaryColumnInReferenceSchemaEmpty"), Caption, ReferenceSchema.Caption));
					}
					_columnValueName = Name + primaryColumn.Name;
				} else {
					_columnValueName = Name;
				}
				_isColumnValueNameInitialized = true;
				return _columnValueName;
			}
			set {
				_columnValueName = value;
				_isColumnValueNameInitialized = true;
			}
		}

		[MetaTypeProperty("{017AE8F6-B671-4A38-952B-988C09FFD7C0}")]
		public virtual string DisplayColumnValueName {
			// A lookup column is named Name plus the referenced schema's primary display column
			// name: "Owner" and "Name" give "OwnerName". Unlike ColumnValueName, it falls back to
			// plain Name when that display column is missing, and it throws only when
			// ReferenceSchema is null.
			get {
				if (_isDisplayColumnValueNameInitialized && !string.IsNullOrEmpty(_displayColumnValueName)) {
					return _displayColumnValueName;
				}
				if (IsLookupType) {
					if (ReferenceSchema == null) {
						throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "EntitySchemaColumn.Exception.ReferenceSchemaEmpty"), Caption);
					}
					EntitySchemaColumn displayPrimaryColumn = ReferenceSchema.PrimaryDisplayColumn;
					if (displayPrimaryColumn == null) {
						_displayColumnValueName = Name;
					} else {
						_displayColumnValueName = Name + displayPrimaryColumn.Name;
					}
				} else {
					_displayColumnValueName = Name;
				}
				_isDisplayColumnValueNameInitialized = true;
				return _displayColumnValueName;
			}
			set {
				_displayColumnValueName = value;
				_isDisplayColumnValueNameInitialized = true;
			}
		}

		// These names are built from Name on every read and never cached: "Owner" gives
		// "OwnerSourceSchemaUId" and "OwnerPrimaryImage".
		public virtual string SourceSchemaUIdColumnValueName => Name + "SourceSchemaUId";

		public virtual string PrimaryImageColumnValueName => Name + "PrimaryImage";

		public EntitySchemaColumnCollection ParentCollection { get; set; }

		[MetaTypeProperty("{384621C4-184A-4f95-8C8D-16106A67CAE3}", DefValue = EntitySchemaColumnRequirementType.None)]
		public EntitySchemaColumnRequirementType RequirementType { get; set; }

		// True only for the DBLevel requirement type.
		public bool IsDBRequirement {
			get {
				return RequirementType == EntitySchemaColumnRequirementType.DBLevel;
			}
		}

		[MetaTypeProperty("{9D746581-DC90-4b0a-B32E-5BF6671E3ECE}", DefValue = false)]
		public bool IsVirtual { get; set; }

		public bool IsDBReadOnly { get; set; }

		[MetaTypeProperty("{54725A14-4A1F-4b75-9952-41388C7A7C74}", DefValue = true)]
		public bool IsValueCloneable {
			get {
				return _isValueCloneable;
			}
			set {
				_isValueCloneable = value;
			}
		}

		[MetaTypeProperty("{6150C0CC-29C9-41E7-B660-9BA25A0433EA}", DefValue = false)]
		public bool IsMultiLineText { get; set; }

		[MetaTypeProperty("{A176A943-A751-48FC-8217-92ECDF02BAD8}", DefValue = false)]
		public bool IsSimpleLookup { get; set; }

		[MetaTypeProperty("{DE6AA0FC-9D6A-4567-A1D5-DEAB1CAB4A21}", DefValue = false)]
		public bool IsLocalizable { get; set; }

		[MetaTypeProperty("{16B91F17-56A3-4957-A319-E53E3D6414AF}", DefValue = false)]
		public bool IsIndexed {
			get {
				return _isIndexed;
			}
			// Turning indexing off discards an index already built. Turning it on builds nothing;
			// Index creates the index on its next read.
			set {
				_isIndexed = value;
				if (!_isIndexed && _isIndexInitialized) {
					_index = null;
					_isIndexInitialized = false;
				}
			}
		}

		[MetaTypeProperty("{57d685f1-2de6-4b21-8596-7c144dce3785}", DefValue = false)]
		public bool IsTrackChangesInDB { get; set; }

		public EntitySchemaIndex Index {
			// Builds a one-column index with IsAutoName set. The index shares the column's UId and
			// takes its column name from ColumnValueName. While IsIndexed is false, it returns
			// null without caching, so switching IsIndexed on later takes effect. Once built, the
			// index is returned as is until IsIndexed is set to false.
			get {
				if (_isIndexInitialized) {
					return _index;
				}
				if (IsIndexed) {
					_index = new EntitySchemaIndex {
						UId = UId,
						IsAutoName = true,
						ParentMetaSchema = ParentMetaSchema
					};
					_index.Columns.Add(new EntitySchemaIndexColumn {
						UId = UId,
						Name = ColumnValueName,
						OrderDirection = OrderDirectionStrict.None,
						Column = this
					});
					_isIndexInitialized = true;
				}
				return _index;
			}
		}

		public Type ValueType {
			get {
				return DataValueType.ValueType;
			}
		}

		public Type DisplayValueType {
			// For a lookup column, it takes the DisplayValueType of the referenced schema's
			// primary display column. That column may itself be a lookup, so a chain of lookups
			// ends at the ValueType of a non-lookup column. It returns null, without caching, when
			// no display column exists. It throws when ReferenceSchema is null.
			get {
				if (_displayValueType == null) {
					if (IsLookupType) {
						if (ReferenceSchema == null) {
							throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "EntitySchemaColumn.Exception.UnspecifiedReferenceSchema"));
						}
						if (ReferenceSchema.PrimaryDisplayColumn == null) {
							return null;
						}
						_displayValueType = ReferenceSchema.GetPrimaryDisplayColumn().DisplayValueType;
					} else {
						_displayValueType = DataValueType.ValueType;
					}
				}
				return _displayValueType;
			}
		}

		[MetaTypeProperty("FF574424-5886-44B7-A79D-E42FAA64838C")]
		public EntitySchemaColumnDef DefValue {
			// The first read creates an empty default bound to this column, so reading DefValue
			// alone does not make HasDefValue true. The setter rebinds an assigned default to this
			// column.
			get {
				return _defValue ?? (_defValue = new EntitySchemaColumnDef { ParentColumn = this });
			}
			set {
				_defValue = value;
				_defValue.ParentColumn = this;
			}
		}

		// Reads the field rather than DefValue, so the check never creates a default. It is true
		// only when the default's Source is not None.
		public bool HasDefValue {
			get {
				return _defValue != null && _defValue.Source != EntitySchemaColumnDefSource.None;
			}
		}

		public bool HasConstDefValue {
			get {
				return _defValue != null && _defValue.Source == EntitySchemaColumnDefSource.Const;
			}
		}

		// True only for a lookup column that is not marked as a weak reference.
		public bool HasForeignKey => IsLookupType && !IsWeakReference;

		[MetaTypeProperty("{879C107F-B150-4c13-A67A-7B22FFC97E0C}")]
		public Type ReferenceEnumType { get; set; }

		[MetaTypeProperty("{EAE08D50-9404-4468-9E2D-457FAAF17AC9}", DefValue = false)]
		public bool IsWeakReference { get; set; }

		[MetaTypeProperty("{E1E0767C-41F0-42ca-97F5-794D8B2CDDDE}", DefValue = false)]
		public bool IsCascade { get; set; }

		[MetaTypeProperty("{EC8F2FEB-BEBC-46C1-A159-346D0ACB3F0C}", DefValue = EntitySchemaColumnUsageType.General, IsExtraProperty = true)]
		public EntitySchemaColumnUsageType UsageType { get; set; }

		public virtual bool IsSystem { get; set; }

		#endregion

	#region Methods: Protected

		// The base class handles the key first, and keys matched by no case are left to it. An
		// empty enum type name leaves ReferenceEnumType unchanged. Type.GetType returns null for a
		// name it cannot resolve. DefValue is a nested object: ReadInto and ReadOut bracket its
		// reading. The two value names are applied only when the global feature setting is on;
		// otherwise they are computed from Name and the reference.
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			string currentName = reader.CurrentName;
			switch (currentName) {
				case RequirementTypePropertyName:
					RequirementType = reader.GetEnumValue<EntitySchemaColumnRequirementType>();
					break;
				case IsVirtualPropertyName:
					IsVirtual = reader.GetBoolValue();
					break;
				case IsValueCloneablePropertyName:
					IsValueCloneable = reader.GetBoolValue();
					break;
				case IsIndexedPropertyName:
					IsIndexed = reader.GetBoolValue();
					break;
				case IsTrackChangesInDBPropertyName:
					IsTrackChangesInDB = reader.GetBoolValue();
					break;
				case ReferenceEnumTypePropertyName:
					string typeName = reader.GetStringValue();
					if (string.IsNullOrEmpty(typeName)) {
						break;
					}
					ReferenceEnumType = Type.GetType(typeName);
					break;
				case IsWeakReferencePropertyName:
					IsWeakReference = reader.GetBoolValue();
					break;
				case IsCascadePropertyName:
					IsCascade = reader.GetBoolValue();
					break;
				case UsageTypePropertyName:
					UsageType = reader.GetEnumValue<EntitySchemaColumnUsageType>();
					break;
				case DefValuePropertyName:
					reader.ReadInto();
					DefValue.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case ColumnValueNamePropertyName:
					if (GlobalAppSettings.FeatureDeserializeEntityDisplayColumnValueName) {
						ColumnValueName = reader.GetStringValue();
					}
					break;
				case DisplayColumnValueNamePropertyName:
					if(GlobalAppSettings.FeatureDeserializeEntityDisplayColumnValueName) {
						DisplayColumnValueName = reader.GetStringValue();
					}
					break;
				case IsMultiLineTextPropertyName:
					IsMultiLineText = reader.GetBoolValue();
					break;
				case IsSimpleLookupPropertyName:
					IsSimpleLookup = reader.GetBoolValue();
					break;
				case IsLocalizablePropertyName:
					IsLocalizable = reader.GetBoolValue();
					break;
			}
		}

	#endregion

	#region Methods: Internal

		// True for non-lookup columns, and for lookup columns only when ReferenceSchemaUId is not
		// empty. WriteMetaData uses it to decide whether to read the computed value names, whose
		// getters throw when a lookup has no ReferenceSchema.
		internal bool CanWriteColumnValueInfo() {
			return !IsLookupType || (IsLookupType && !GuidUtilities.IsEmpty(ReferenceSchemaUId));
		}

		// A column created in its own parent schema uses the given resource group. Otherwise the
		// schema where it was created is looked up, and the text after the last dot of its
		// TypeName becomes the class name. For example, TypeName "A.B.Contact" and Name "Owner"
		// give the group "Contact.Columns.Owner". A TypeName without a dot gives -1 from
		// LastIndexOf, so the whole name is used.
		internal void InitializeSysLocalizableValues(string resourceManagerName, string resourceGroupName, bool resetCachedValues = false) {
			EntitySchema schema = ParentSchema;
			if (CreatedInSchemaUId == schema.UId) {
				InitializeLocalizableValues(null, resourceManagerName, resourceGroupName, resetCachedValues);
				return;
			}
			ISchemaManagerItem<EntitySchema> sourceSchema = schema.EntitySchemaManager.GetItemByUId(CreatedInSchemaUId);
			int index = sourceSchema.TypeName.LastIndexOf('.');
			string className = sourceSchema.TypeName.Substring(index + 1);
			InitializeLocalizableValues(null, resourceManagerName, className + ".Columns." + Name, resetCachedValues);
		}

		// Clears only the flag; DisplayColumnValueName recomputes on its next read.
		internal void ClearDisplayColumnValueNameCache() {
			_isDisplayColumnValueNameInitialized = false;
		}

	#endregion

		// Passes the rename to the owning schema so that its localized properties follow the new
		// name. It does nothing when the column has no collection or the collection has no parent
		// schema.
		public override void HandleNameChanging(string oldName) {
			if (ParentCollection == null || ParentCollection.ParentMetaSchema == null) {
				return;
			}
			ParentCollection.ParentMetaSchema.RenameLocalizedProperty(oldName, this);
		}

		public override void WriteMetaData(DataWriter writer) {
			// The base class writes first. Each WriteValue call takes the key, the value and that
			// property's default. The enum type is written by FullName, which ApplyMetaDataValue
			// passes to Type.GetType.
			base.WriteMetaData(writer);
			writer.WriteValue(RequirementTypePropertyName, RequirementType, EntitySchemaColumnRequirementType.None);
			writer.WriteValue(IsVirtualPropertyName, IsVirtual, false);
			writer.WriteValue(IsValueCloneablePropertyName, IsValueCloneable, true);
			writer.WriteValue(IsIndexedPropertyName, IsIndexed, false);
			writer.WriteValue(IsTrackChangesInDBPropertyName, IsTrackChangesInDB, false);
			writer.WriteValue(IsSimpleLookupPropertyName, IsSimpleLookup, false);
			writer.WriteValue(IsMultiLineTextPropertyName, IsMultiLineText, false);
			writer.WriteValue(IsLocalizablePropertyName, IsLocalizable, false);
			if (ReferenceEnumType != null) {
				writer.WriteValue(ReferenceEnumTypePropertyName, ReferenceEnumType.FullName, string.Empty);
			}
			writer.WriteValue(IsWeakReferencePropertyName, IsWeakReference, false);
			writer.WriteValue(IsCascadePropertyName, IsCascade, false);
			writer.WriteValue(UsageTypePropertyName, UsageType, EntitySchemaColumnUsageType.General);
			// The default value is written as a nested object only when its Source is not None.
			if (HasDefValue) {
				writer.WriteStartObject(DefValuePropertyName);
				 _defValue.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
			// Both value names are written with Name as their default; a non-lookup column
			// computes exactly Name for both.
			if (CanWriteColumnValueInfo()) {
				writer.WriteValue(ColumnValueNamePropertyName, ColumnValueName, Name);
			}
			if (CanWriteColumnValueInfo()) {
				writer.WriteValue(DisplayColumnValueNamePropertyName, DisplayColumnValueName, Name);
			}
		}

		// Relies on the copy constructor, so the clone carries what that constructor copies.
		public override object Clone() {
			return new EntitySchemaColumn(this);
		}

		public void SetName(string name) {
			// While Name is assigned, the column counts as created and modified in its parent
			// schema. Afterwards, the original ids are restored only where they were not empty.
			// For example, an empty original CreatedInSchemaUId ends up as the parent schema's
			// UId. The finally block runs the restore even when the Name setter throws.
			Guid originCreatedInSchemaUId = CreatedInSchemaUId;
			Guid originModifiedInSchemaUId = ModifiedInSchemaUId;
			try {
				if (ParentMetaSchema != null) {
					CreatedInSchemaUId = ModifiedInSchemaUId = ParentMetaSchema.UId;
				}
				Name = name;
			} finally {
				if (!GuidUtilities.IsEmpty(originCreatedInSchemaUId)) {
					CreatedInSchemaUId = originCreatedInSchemaUId;
				}
				if (!GuidUtilities.IsEmpty(originModifiedInSchemaUId)) {
					ModifiedInSchemaUId = originModifiedInSchemaUId;
				}
			}
		}
	}
}
