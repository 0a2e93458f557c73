/*
 * Describes one database entity: its columns, system-column references, indexes, inheritance from
 * a parent schema, rights flags and change-tracking options, and builds queries and derived
 * schemas from that description. Column references such as PrimaryColumn are read from metadata as
 * UIds under short property keys in ApplyMetaDataValue, and CompleteApplyingMetaDataValues
 * resolves them against Columns. WriteMetaData writes them back under the same keys. Columns,
 * Indexes, ParentSchema, Events and several rights flags are built lazily on first access; Columns
 * is filled through overridable Initialize hooks under a lock. Column paths are dot-separated
 * names or UIds, with bracketed back-reference segments; they are walked schema by schema and the
 * results are kept in per-instance caches. From the same columns the class derives a
 * translation-table schema, a change-log schema, and the SQL selects and insert-selects that read
 * records or log changes.
 */
#define CODE_ANALYSIS

namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Linq;
	using System.Text.RegularExpressions;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Process;
	using DorraVex.Common;

    #region Class: EntitySchema

    [MetaType("{2E75BAEF-633F-498c-8A89-0F2D9DB4D568}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core", OverrideResources = true)]
	[IsVirtual]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeGroup(Name = "Inheritance", Position = 2)]
	[DesignModeGroup(Name = "Behaviour", Position = 3)]
	[DesignModeGroup(Name = "Administration", Position = 4)]
	[DesignModeGroup(Name = "SystemColumns", Position = 5)]
	[DesignModeGroup(Name = "HistoricalColumns", Position = 6)]
	[DesignModeProperty(Name = "Caption", Group = "General", OverrideResources = true, Position = 10,
		UsageType = DesignModeUsageType.General, AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "Name", OverrideResources = true, Group = "General", Position = 20,
		UsageType = DesignModeUsageType.General, IsRequired = true, AllowEditInherited = true)]
	[DesignModeProperty(Name = "TrackChangesSchemaName", OverrideResources = true, Group = "General", Position = 25,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D29")]
	[DesignModeProperty(Name = "RightSchemaName", OverrideResources = true, Group = "General", Position = 27,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D30")]
	[DesignModeProperty(Name = "DesignLocalizationSchemaName", OverrideResources = true, Group = "General", Position = 28,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D31")]
	[DesignModeProperty(Name = "Description", Group = "General", Position = 30,
		UsageType = DesignModeUsageType.Advanced, AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "ParentSchemaUId", Group = "Inheritance", Position = 40,
		UsageType = DesignModeUsageType.General, AllowEditInherited = true,
		ValuesProvider = "EntitySchemaManagerExceptedUIdValuesProvider",
		MetaPropertyName = "D8")]
	[DesignModeProperty(Name = "ExtendParent", Group = "Inheritance")]
	[DesignModeProperty(Name = "IsDBView", Group = "Behaviour", Position = 65,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D10", AllowEditInherited = true)]
	[DesignModeProperty(Name = "IsVirtual", Group = "Behaviour", Position = 70,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D1", AllowEditInherited = true)]
	[DesignModeProperty(Name = "AdministratedByOperations", Group = "Administration", Position = 80,
		UsageType = DesignModeUsageType.General, MetaPropertyName = "D15", AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "AdministratedByColumns", Group = "Administration", Position = 90,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D16", AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "AdministratedByRecords", Group = "Administration", Position = 100,
		UsageType = DesignModeUsageType.General, MetaPropertyName = "D17", AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "UseDenyRecordRights", Group = "Administration", Position = 240,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D26", AllowEditInherited = true)]
	[DesignModeProperty(Name = "PrimaryColumn", IsRequired = true,
		ValuesProvider = "EntitySchemaPrimaryColumnProvider", Group = "SystemColumns", Position = 110,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D3")]
	[DesignModeProperty(Name = "PrimaryDisplayColumn",
		ValuesProvider = "EntitySchemaPrimaryDisplayColumnProvider", Group = "SystemColumns", Position = 120,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D4", AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "PrimaryImageColumn",
		ValuesProvider = "EntitySchemaPrimaryImageColumnProvider", Group = "SystemColumns", Position = 130,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D5", AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "PrimaryOrderColumn",
		ValuesProvider = "EntitySchemaPrimaryOrderColumnProvider", Group = "SystemColumns", Position = 140,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D28", AllowEditInherited = true)]
	[DesignModeProperty(Name = "HierarchyColumn", ValuesProvider = "EntitySchemaHierarchyColumnProvider",
		Group = "SystemColumns", Position = 150, UsageType = DesignModeUsageType.Advanced,
		MetaPropertyName = "D7", ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "OwnerColumn", ValuesProvider = "EntitySchemaLookupColumnProvider",
		Group = "SystemColumns", Position = 160, UsageType = DesignModeUsageType.Advanced,
		MetaPropertyName = "D21", ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "CreatedByColumn", ValuesProvider = "EntitySchemaLookupColumnProvider",
		Group = "HistoricalColumns", Position = 180, UsageType = DesignModeUsageType.Advanced,
		MetaPropertyName = "D12")]
	[DesignModeProperty(Name = "CreatedOnColumn", ValuesProvider = "EntitySchemaDateTimeColumnProvider",
		Group = "HistoricalColumns", Position = 190, UsageType = DesignModeUsageType.Advanced,
		MetaPropertyName = "D11")]
	[DesignModeProperty(Name = "ModifiedByColumn", ValuesProvider = "EntitySchemaLookupColumnProvider",
		Group = "HistoricalColumns", Position = 200, UsageType = DesignModeUsageType.Advanced,
		MetaPropertyName = "D14")]
	[DesignModeProperty(Name = "ModifiedOnColumn", ValuesProvider = "EntitySchemaDateTimeColumnProvider",
		Group = "HistoricalColumns", Position = 210, UsageType = DesignModeUsageType.Advanced,
		MetaPropertyName = "D13")]
	[DesignModeProperty(Name = "Columns", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "D2", ForeignPackageEditMode = ForeignPackageEditMode.ItemsAdd)]
	[DesignModeProperty(Name = "Indexes", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "D6", ForeignPackageEditMode = ForeignPackageEditMode.ItemsAdd)]
	[DesignModeProperty(Name = "Events", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "D20", Group = "General", Position = 1000, ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "IsTrackChangesInDB", Group = "Behaviour", Position = 220,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D24", AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "UseRecordDeactivation", Group = "Behaviour", Position = 230,
		UsageType = DesignModeUsageType.General, MetaPropertyName = "D32", AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "MasterRecordColumn", ValuesProvider = "EntitySchemaLookupColumnProvider",
		Group = "Administration", Position = 250, UsageType = DesignModeUsageType.Advanced,
		MetaPropertyName = "D22", ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "IsSSPAvailable", Group = "Behaviour", Position = 240,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "D33", ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
    [DesignModeProperty(Name = "OwnerAdminUnitColumn", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "D34", ForeignPackageEditMode = ForeignPackageEditMode.ItemsAdd)]
	public class EntitySchema : ProcessBasedSchema, ISchemaManagerSchema<EntitySchema>
	{
		// Constants: MetaProperty Names - begin
		private const string IsVirtualPropertyName = "D1";
		// Keys under which WriteMetaData writes and ApplyMetaDataValue reads each property,
		// including the IsVirtual key just above. Most of them repeat a MetaPropertyName from the
		// class attributes. ApplyMetaDataValue switches on these exact strings, so metadata
		// written under a different key would no longer be applied.
		private const string PrimaryColumnPropertyName = "D3";
		private const string PrimaryDisplayColumnPropertyName = "D4";
		private const string PrimaryImageColumnPropertyName = "D5";
		private const string IndexesPropertyName = "D6";
		private const string OwnerColumnPropertyName = "D21";
		private const string MasterRecordColumnPropertyName = "D22";
		private const string HierarchyColumnPropertyName = "D7";
		private const string ParentSchemaUIdPropertyName = "D8";
		// Only ApplyMetaDataValue uses this key, to read into Methods; WriteMetaData does not
		// write a Methods collection.
		private const string MethodsPropertyName = "D9";
		private const string IsDBViewPropertyName = "D10";
		private const string CreatedOnColumnPropertyName = "D11";
		private const string CreatedByColumnPropertyName = "D12";
		private const string ModifiedOnColumnPropertyName = "D13";
		private const string ModifiedByColumnPropertyName = "D14";
		private const string EventsPropertyName = "D20";
		private const string AdministratedByOperationsPropertyName = "D15";
		private const string AdministratedByColumnsPropertyName = "D16";
		private const string AdministratedByRecordsPropertyName = "D17";
		private const string IsTrackChangesInDBPropertyName = "D24";
		private const string UseDenyRecordRightsPropertyName = "D26";
		private const string PrimaryOrderColumnPropertyName = "D28";
		// Name of the single parameter in the selects built by InitializeIncludeParentsSelect. Its
		// value starts as null and is set just before each execution.
		private const string SchemaIdParameterName = "schemaId";
		private const string TrackChangesSchemaNamePropertyName = "D29";
		private const string RightSchemaNamePropertyName = "D30";
		private const string DesignLocalizationSchemaNamePropertyName = "D31";
		private const string UseRecordDeactivationPropertyName = "D32";
		private const string IsSSPAvailablePropertyName = "D33";
		private const string OwnerAdminUnitColumnPropertyName = "D34";
		// Besides being the Columns key, this string serves as the numeric format in
		// GetDisplayColumnAlias, where it pads the alias counter to two digits.
		internal const string ColumnsPropertyName = "D2";
		// Constants: MetaProperty Names - end

		internal const string InactiveColumnName = "RecordInactive";
		// Fixed UId of the RecordInactive column. GetInactiveColumn,
		// InitializeRuntimeGeneratedColumns and ExcludeAutoGeneratedColumns recognise that column
		// by this value across all schema instances.
		internal static readonly Guid InactiveColumnUId = new Guid("E86949E7-1EE6-4277-8E20-982A9C673FDB");

		// UIds of the system columns as read from metadata. They stay here until
		// CompleteApplyingMetaDataValues looks them up in Columns, because the columns collection
		// may be read after the references.
		private Guid _primaryColumnUId,
				_primaryDisplayColumnUId,
				_primaryImageColumnUId,
				_primaryOrderColumnUId,
				_ownerColumnUId,
				_ownerAdminUnitColumnUId,
				_masterRecordColumnUId,
				_hierarchyColumnUId,
				_createdOnColumnUId,
				_createdByColumnUId,
				_modifiedOnColumnUId,
				_modifiedByColumnUId;
		// Translation-table schema built once by GetLocalizationSchema and returned on every later
		// call.
		private EntitySchema _localizationSchema;
		// The three factories below are compiled on first use from the matching runtime type
		// handles and reused afterwards, so reflection runs only once per schema instance.
		private Func<UserConnection, Entity> _entityFactory;
		private Func<ProcessSchemaManager, EntitySchema, ProcessSchema> _eventsProcessSchemaFactory;
		private Func<UserConnection, EmbeddedProcess> _eventsProcessFactory;
		// Path-to-column caches for FindSchemaColumnByPath and the meta-path lookups, keyed by the
		// full dotted path. The third cache maps strings in both directions, name path to UId path
		// and UId path to name path; each entry is keyed by the string the caller passed.
		private readonly ThreadSafeCache<string, EntitySchemaColumn> _columnsByPathCache = new ThreadSafeCache<string, EntitySchemaColumn>();
		private readonly ThreadSafeCache<string, EntitySchemaColumn> _columnsByMetaPathCache = new ThreadSafeCache<string, EntitySchemaColumn>();
		private readonly ThreadSafeCache<string, string> _columnsPathByMetaPathCache = new ThreadSafeCache<string, string>();
		// Matches one or two comparison characters (=, >, <, *) in a path segment. For example,
		// ">=Amount" matches ">=", which is then split off from the column name.
		private static readonly System.Text.RegularExpressions.Regex _regexReservedCharacter =
			new System.Text.RegularExpressions.Regex(@"[\=\>\<\*]{1,2}");
		// Parses a back-reference segment of the form [Table:Column] or
		// [Table:Column:PrimaryColumn]. For "[Activity:Contact:Owner]" the groups are Activity,
		// Contact and Owner; without the third part, PrimaryColumnName is empty.
		internal static readonly System.Text.RegularExpressions.Regex RegexColumnNameParser =
			new System.Text.RegularExpressions.Regex(@"\[(?<TableName>[\w\-]+):(?<ColumnName>[\w\-]+):?(?<PrimaryColumnName>[\w\-]*)\]$");
		// Parameterised selects built on first use by the IsTrackChangesInDBIncludeParentsSelect
		// and AdministratedByRecordsIncludeParentsSelect properties, then rerun with a new schema
		// id.
		private Select _isTrackChangesInDBIncludeParentsSelect;
		private Select _administratedByRecordsIncludeParentsSelect;
		// Each _isXInitialized flag records whether the field after it already holds a computed
		// value. While it is false, the matching getter computes the value.
		private bool _isIsTrackChangesInDBIncludeParentsInitialized;
		private bool _isTrackChangesInDBIncludeParents;
		private bool _isIsAutogeneratedInitialized;
		private bool _isAutogenerated;
		private Guid _parentSchemaUId;
		private bool _isParentSchemaInitialized;
		private EntitySchema _parentSchema;
		private bool _isIsVirtualInitialized;
		private bool _isVirtual;
		private bool _isIsDBViewInitialized;
		private bool _isDBView;
		private EntitySchemaColumnCollection _columns;
		private EntitySchemaColumn _primaryDisplayColumn;
		private EntitySchemaColumn _masterRecordColumn;
		private bool _isUseMasterRecordRightsInitialized;
		private bool _useMasterRecordRights;
		private EntitySchemaIndexCollection _indexes;
		private bool _isTrackChangesInDB;
		// Guards only the lazy construction in the Columns getter.
		private readonly object _lockObject = new object();
		private readonly EntitySchemaManager _entitySchemaManager;
		private SystemEntitySchemaManager _systemEntitySchemaManager;
		private EntitySchemaEvents _events;
		private bool _isAdministratedByOperationsInitialized;
		private bool _administratedByOperations;
		private bool _isAdministratedByColumnsInitialized;
		private bool _administratedByColumns;
		private bool _isAdministratedByRecordsInitialized;
		private bool _administratedByRecords;
		private bool _isAdministratedByRecordsIncludeParentsInitialized;
		private bool _administratedByRecordsIncludeParents;
		private bool _isIsLocalizableInitialized;
		private bool _isLocalizable;
		// Localised full captions per column path, filled by GetSchemaColumnFullCaptionByPath for
		// paths that contain a dot or colon.
		private ThreadSafeCache<string, LocalizableString> _fullCaptions =
			new ThreadSafeCache<string, LocalizableString>();
		// Chooses whether ParentSchema passes RealUId or UId as the connected project when loading
		// an extended parent from metadata.
		internal bool ExcludeCurrentSchemaOnParentLoading { get; set; } =
			GlobalAppSettings.ExcludeCurrentSchemaOnParentLoading;

		[Obsolete("7.12.0 | Property is not in use and will be removed in upcoming builds")]
		public bool DeleteOneToOneParentRecord { get; set; } = true;

		// When false, the Columns getter creates an empty collection and skips every
		// initialisation hook. AssignParentSchema copies this value from the parent.
		private bool _autoInitializeColumns = true;
		// An empty value means "not computed"; MasterRecordSchemaName then derives it from
		// MasterRecordColumn, and the MasterRecordColumn setter empties it again.
		private string _masterRecordSchemaName = string.Empty;
		private string _trackChangesSchemaName = string.Empty;
		private string _rightSchemaName = string.Empty;
		private string _designLocalizationSchemaName = string.Empty;

		#region Constructors: Public

		// Creates an empty schema bound to its manager. Columns, Indexes and ParentSchema are
		// created later, on first access.
		public EntitySchema(EntitySchemaManager entitySchemaManager) : base(entitySchemaManager) {
			_entitySchemaManager = entitySchemaManager;
			// The base class reaches the parent through this lazy value, so the parent is resolved
			// only when first needed and through the ParentSchema getter's rules.
			_parentProcessBasedSchema = new Lazy<ProcessBasedSchema>(() => ParentSchema);
			Caption = new LocalizableString("DorraVex.Core", "EntitySchema.Caption");
		}

		#endregion

		#region Constructors: Protected

		// Copy constructor. The identity and behaviour flags are always copied. The shallow form
		// stops there, and the full form also copies the rights flags, the columns and the
		// system-column references.
		public EntitySchema(EntitySchema source, bool isShallowClone) : base(source) {
			Kind = source.Kind;
			_entitySchemaManager = source.EntitySchemaManager;
			ParentSchemaUId = source.ParentSchemaUId;
			ParentSchema = source.ParentSchema;
			_parentProcessBasedSchema = new Lazy<ProcessBasedSchema>(() => ParentSchema);
			IsVirtual = source.IsVirtual;
			_rightSchemaName = source.RightSchemaName;
			_trackChangesSchemaName = source.TrackChangesSchemaName;
			_designLocalizationSchemaName = source.DesignLocalizationSchemaName;
			IsDBView = source.IsDBView;
			IsTrackChangesInDB = source.IsTrackChangesInDB;
			UseRecordDeactivation = source.UseRecordDeactivation;
			EntityTypeHandle = source.EntityTypeHandle;
			EventsProcessTypeHandle = source.EventsProcessTypeHandle;
			EventsProcessSchemaTypeHandle = source.EventsProcessSchemaTypeHandle;
			IsRuntimeSchema = source.IsRuntimeSchema;
			IsSSPAvailable = source.IsSSPAvailable;

			// A shallow clone keeps _columns null, so its Columns are built lazily on first
			// access, as for a new schema, rather than copied from the source.
			if (isShallowClone) {
				IsInitialized = true;
				return;
			}

			_administratedByOperations = source._administratedByOperations;
			_isAdministratedByOperationsInitialized = source._isAdministratedByOperationsInitialized;
			_administratedByColumns = source._administratedByColumns;
			_isAdministratedByColumnsInitialized = source._isAdministratedByColumnsInitialized;
			_administratedByRecords = source._administratedByRecords;
			_isAdministratedByRecordsInitialized = source._isAdministratedByRecordsInitialized;

			// Columns are copied into a new collection owned by this schema. Each system-column
			// reference below is then looked up again by UId in that copy, so the clone does not
			// point at the source's column objects.
			_columns = new EntitySchemaColumnCollection(source.Columns) {
				ParentMetaSchema = this
			};
			if (source.PrimaryColumn != null) {
				PrimaryColumn = Columns.FindByUId(source.PrimaryColumn.UId);
			}

			if (source.PrimaryDisplayColumn != null) {
				PrimaryDisplayColumn = Columns.FindByUId(source.PrimaryDisplayColumn.UId);
			}

			if (source.PrimaryImageColumn != null) {
				PrimaryImageColumn = Columns.FindByUId(source.PrimaryImageColumn.UId);
			}

			if (source.PrimaryOrderColumn != null) {
				PrimaryOrderColumn = Columns.FindByUId(source.PrimaryOrderColumn.UId);
			}

			if (source.OwnerColumn != null) {
				OwnerColumn = Columns.FindByUId(source.OwnerColumn.UId);
			}

			if (source.OwnerAdminUnitColumn != null) {
				OwnerAdminUnitColumn = source.OwnerAdminUnitColumn;
			}

			if (source.MasterRecordColumn != null) {
				MasterRecordColumn = Columns.FindByUId(source.MasterRecordColumn.UId);
			}

			if (source.HierarchyColumn != null) {
				HierarchyColumn = Columns.FindByUId(source.HierarchyColumn.UId);
				// The hierarchy column refers to its own schema, so after copying its reference is
				// pointed at the clone instead of the source.
				HierarchyColumn.ReferenceSchema = this;
			}

			if (source.CreatedOnColumn != null) {
				CreatedOnColumn = Columns.FindByUId(source.CreatedOnColumn.UId);
			}

			if (source.CreatedByColumn != null) {
				CreatedByColumn = Columns.FindByUId(source.CreatedByColumn.UId);
			}

			if (source.ModifiedOnColumn != null) {
				ModifiedOnColumn = Columns.FindByUId(source.ModifiedOnColumn.UId);
			}

			if (source.ModifiedByColumn != null) {
				ModifiedByColumn = Columns.FindByUId(source.ModifiedByColumn.UId);
			}

			IsInitialized = true;
		}

		// Full (non-shallow) copy; Clone uses this form.
		public EntitySchema(EntitySchema source) : this(source, false) { }

		#endregion

		#region Methods: Private

		// Builds the Boolean RecordInactive column with the fixed UId and name. It is marked
		// advanced and excluded from code generation.
		private EntitySchemaColumn CreateInactiveColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = InactiveColumnUId,
				Name = InactiveColumnName,
				Caption = GetInactiveColumnCaption(),
				UsageType = EntitySchemaColumnUsageType.Advanced,
				DenyCodeGeneration = true
			};
		}

		private void FillColumnsCollection(EntitySchemaColumnCollection columns) {
			if (ParentSchema != null) {
				foreach (EntitySchemaColumn column in ParentSchema.Columns) {
					if (column.Name != ParentSchema.GetDBPrimaryColumnName() && (columns.FindByUId(column.UId) == null)) {
						columns.Add(column);
					}
				}
				ParentSchema.FillColumnsCollection(columns);
			}
		}

		// Walks backwards because Remove shifts later items down; a forward loop would skip the
		// element after each removed one.
		private void RemoveInheritedColumns() {
			for (int i = Columns.Count - 1; i >= 0; i--) {
				EntitySchemaColumn column = Columns[i];
				if (column.IsInherited) {
					Columns.Remove(column);
				}
			}
		}

		// Points every system-column reference at the column in this schema's Columns that has the
		// same UId as the parent's, or clears it when the parent has none. This must run after the
		// parent's columns have been copied in, or the lookups find nothing.
		private void AssignSystemColumns(EntitySchema parentSchema) {
			PrimaryColumn = (parentSchema.PrimaryColumn != null) ? Columns.FindByUId(parentSchema.PrimaryColumn.UId) : null;
			PrimaryDisplayColumn = (parentSchema.PrimaryDisplayColumn != null) ?
				Columns.FindByUId(parentSchema.PrimaryDisplayColumn.UId) : null;
			PrimaryImageColumn = (parentSchema.PrimaryImageColumn != null) ?
				Columns.FindByUId(parentSchema.PrimaryImageColumn.UId) : null;
			PrimaryOrderColumn = (parentSchema.PrimaryOrderColumn != null) ?
				Columns.FindByUId(parentSchema.PrimaryOrderColumn.UId) : null;
			OwnerColumn = (parentSchema.OwnerColumn != null) ?
				Columns.FindByUId(parentSchema.OwnerColumn.UId) : null;
			OwnerAdminUnitColumn = (parentSchema.OwnerAdminUnitColumn != null) ?
				Columns.FindByUId(parentSchema.OwnerAdminUnitColumn.UId) : null;
			MasterRecordColumn = (parentSchema.MasterRecordColumn != null) ?
				Columns.FindByUId(parentSchema.MasterRecordColumn.UId) : null;
			if (parentSchema.HierarchyColumn != null) {
				HierarchyColumn = Columns.FindByUId(parentSchema.HierarchyColumn.UId);
				// When the schema does not extend its parent, the inherited hierarchy column must
				// point at this schema, not at the parent. An extending schema keeps the parent's
				// reference.
				if (!ExtendParent) {
					HierarchyColumn.ReferenceSchema = this;
				}
			} else {
				HierarchyColumn = null;
			}
			CreatedOnColumn = (parentSchema.CreatedOnColumn != null) ?
				Columns.FindByUId(parentSchema.CreatedOnColumn.UId) : null;
			CreatedByColumn = (parentSchema.CreatedByColumn != null) ?
				Columns.FindByUId(parentSchema.CreatedByColumn.UId) : null;
			ModifiedOnColumn = (parentSchema.ModifiedOnColumn != null) ?
				Columns.FindByUId(parentSchema.ModifiedOnColumn.UId) : null;
			ModifiedByColumn = (parentSchema.ModifiedByColumn != null) ?
				Columns.FindByUId(parentSchema.ModifiedByColumn.UId) : null;
		}

		// Makes this schema's events process inherit from the parent's. When the parent has none,
		// nothing changes. Otherwise a new embedded process schema is created if needed, named
		// after this schema with EventsProcessPartName, and then linked to the parent's process
		// schema.
		private void AssignEventsProcessSchema(EntitySchema parentSchema) {
			if (parentSchema.EventsProcessSchema == null) {
				return;
			}
			if (EventsProcessSchema == null) {
				EmbeddedProcessSchema defaultProcessSchema;
				ProcessSchema processSchemaDefSchema;
				// Without an entity schema manager there is no process schema manager to take
				// defaults from, so the call fails with ItemNotFoundException.
				if (EntitySchemaManager != null) {
					defaultProcessSchema = ProcessSchemaManager.DefEmbeddedProcessSchema;
					processSchemaDefSchema = ProcessSchemaManager.DefSchema;
				} else {
					throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
						"EntitySchemaManager.ItemNotFoundException.EntitySchemaManager"));
				}
				EventsProcessSchema = new EmbeddedProcessSchema(defaultProcessSchema) {
					OwnerSchema = this,
					UId = Guid.NewGuid(),
					Name = Name + EventsProcessPartName,
					ParentSchema = processSchemaDefSchema,
					Caption = new LocalizableString("DorraVex.Core", "ProcessSchema.Caption")
				};
			}
			EventsProcessSchema.AssignParentSchema(parentSchema.EventsProcessSchema);
		}

		// Copies the parent's indexes, if any were created. An extending schema shares the
		// parent's table and keeps the names as they are. A derived schema renames each index so
		// it does not clash in the database.
		private void AssignSourceIndexes(EntitySchema parentSchema) {
			var indexes = parentSchema._indexes;
			if (indexes == null) {
				return;
			}
			_indexes = new EntitySchemaIndexCollection(indexes, ExtendParent);
			if (ExtendParent) {
				return;
			}
			// Strips non-word characters after the random suffix is added, so the index name stays
			// a plain identifier. Auto-named indexes instead get a unique name built from "I" plus
			// the schema name and the index UId.
			var regex = new System.Text.RegularExpressions.Regex(@"\W");
			_indexes.ForEach((index) => {
				if (!index.IsAutoName) {
					index.Name += CryptoUtilities.GetRandomString().Substring(0, 5);
					index.Name = regex.Replace(index.Name, string.Empty);
				} else {
					index.Name = DBUtilities.GetUniqueDBObjectName("I" + Name, index.UId);
				}
			});
		}

		// Builds the select whose column order matches the Set calls in
		// CreateTrackChangesInsertSelect. The order is a new Id, the current time, the current
		// contact, the record's primary value, the change type id, each tracked column, the
		// display column and (appended later) the client IP. Any change in order or filtering must
		// be made in both methods together.
		private Select GetTrackChangesSelect(UserConnection userConnection, QueryParameter primaryValueParameter,
			EntityChangeType changeType, string primaryColumnName, string primaryDisplayColumnName) {

			bool hasLookupColumn = false;
		    EntitySchemaQuery entitySchemaQuery = new EntitySchemaQuery(this);
            // When the ChangeLogCulture setting exists, the display values of lookups are read in
            // that culture rather than the user's.
            if (SysSettings.TryGetValue(userConnection, "ChangeLogCulture", out object changeLogCulture)) {
                entitySchemaQuery.SetLocalizationCultureId((Guid)changeLogCulture);
            }
            // The query's own primary column is hidden so it does not add an extra column; the
            // primary value is supplied as a constant.
            entitySchemaQuery.PrimaryQueryColumn.IsVisible = false;
			DataValueTypeManager dataValueTypeManager = userConnection.DataValueTypeManager;
			entitySchemaQuery.AddColumn(Guid.NewGuid(), dataValueTypeManager.GetInstanceByName("Guid"));
			entitySchemaQuery.AddColumn(userConnection.CurrentUser.GetCurrentDateTime(),
				dataValueTypeManager.GetInstanceByName("DateTime"));
			entitySchemaQuery.AddColumn(userConnection.CurrentUser.ContactId, dataValueTypeManager.GetInstanceByName("Guid"));
			entitySchemaQuery.AddColumn(primaryValueParameter.Value, primaryValueParameter.ValueType);
			// Nested query that returns the Id of the SysEntityChangeType row whose Code equals
			// the enum name, for example "Update".
			var entityChangeTypeQuery = new EntitySchemaQuery(EntitySchemaManager, "SysEntityChangeType");
			entityChangeTypeQuery.AddColumn("Id");
			IEntitySchemaQueryFilterItem criteria = entityChangeTypeQuery.CreateFilterWithParameters(
				FilterComparisonType.Equal, "Code", changeType.ToString());
			entityChangeTypeQuery.Filters.Add(criteria);
			entitySchemaQuery.AddColumn(entityChangeTypeQuery);
			// This filter must stay identical to the one in CreateTrackChangesInsertSelect, so
			// that the inserted columns and the selected values line up one to one.
			foreach (EntitySchemaColumn column in Columns) {
				if (column.IsTrackChangesInDB
					&& column.Name != primaryColumnName
					&& column.Name != primaryDisplayColumnName && !CanNotColumnTrackChanges(userConnection, column)) {
					if (column.IsLookupType) {
						EntitySchema referenceSchema = null;
						if (column.IsLookupType) {
							referenceSchema = column.ReferenceSchema;
						}
						string displayColumnName = referenceSchema.FindPrimaryDisplayColumnName();
						string path = column.Name + "." + displayColumnName;
						// Lookup columns are logged by the referenced record's display value;
						// ISNULL with an empty-string parameter turns a missing reference into an
						// empty string.
						entitySchemaQuery.AddColumn(new EntitySchemaIsNullQueryFunction(entitySchemaQuery, entitySchemaQuery.CreateSchemaColumnExpression(path, true),
							EntitySchemaQuery.CreateParameterExpression(string.Empty)));
						hasLookupColumn = true;
					} else {
						entitySchemaQuery.AddColumn(column.Name);
					}
				}
			}
			if (!string.IsNullOrWhiteSpace(primaryDisplayColumnName)) {
				entitySchemaQuery.AddColumn(primaryDisplayColumnName);
			}
			criteria = entitySchemaQuery.CreateFilterWithParameters(FilterComparisonType.Equal, primaryColumnName,
				primaryValueParameter.Value);
			entitySchemaQuery.Filters.Add(criteria);
			Select selectBaseEntity = entitySchemaQuery.GetSelectQuery(userConnection);
			// Without lookup columns the base query is returned as is. Otherwise it is wrapped as
			// a subquery aliased TrackChangeSelect and re-selected column by column through each
			// alias.
			if (!hasLookupColumn) {
				return selectBaseEntity;
			}
			var select = new Select(userConnection).From(selectBaseEntity).As("TrackChangeSelect");
			foreach (QueryColumnExpression columnExpression in selectBaseEntity.Columns) {
				select.Column(columnExpression.Alias);
			}
			return select;
		}

		// Shortens an alias longer than maxAliasLength by keeping maxAliasLength - 3 characters
		// and appending a two-digit counter. It retries until the alias is not already a value in
		// columnMap. For a 34-character name with the default 30, the first try keeps 27
		// characters plus "01". If that exists, the same 27 characters get "02".
		private string GetDisplayColumnAlias(string columnName, Dictionary<string, string> columnMap, int maxAliasLength = 30) {
			string result = columnName;
			if (result.Length <= maxAliasLength) {
				return result;
			}
			var counter = 1;
			do {
				result = result.Remove(maxAliasLength - 3) + counter.ToString(ColumnsPropertyName);
				counter++;
			} while (columnMap.ContainsValue(result));
			return result;
		}

	    // A column is left out of change tracking only when the connection's read right for it is
	    // Deny and the column is not required at DB level.
	    private bool CanNotColumnTrackChanges(UserConnection userConnection, EntitySchemaColumn column) {
		    EntitySchemaColumnRightLevel columnRightLevel = userConnection.DBSecurityEngine.GetEntitySchemaColumnRightLevel(Name,
			    column.ColumnValueName, SchemaOperationRightLevels.CanRead);
		    return (columnRightLevel == EntitySchemaColumnRightLevel.Deny) &&
			       (column.RequirementType != EntitySchemaColumnRequirementType.DBLevel);
	    }

		// Builds a select that finds a SysSchemaProperty row with the given name and the text
		// value "True". The row may belong to the schema whose Id is given, or to a schema with
		// that ParentId that has ExtendParent set. A returned row means the property is switched
		// on for that schema or one of its extensions.
		private Select InitializeIncludeParentsSelect(string sysSchemaPropertyName) {
			var schemaIdParameter = new QueryParameter(SchemaIdParameterName, null);
			LongTextDataValueType longTextDataValueType =
				(LongTextDataValueType)(SystemUserConnection.DataValueTypeManager.GetInstanceByName("LongText"));
			var select = new Select(SystemUserConnection);
			select.Column("SysSchemaProperty", "Id").From("SysSchemaProperty").InnerJoin("SysSchema").On("SysSchema", "Id")
				.IsEqual("SysSchemaProperty", "SysSchemaId").Where("SysSchemaProperty", "Name").IsEqual(Column.Parameter(sysSchemaPropertyName))
				.And(Func.Cast("SysSchemaProperty", "Value", longTextDataValueType)).IsEqual(Column.Parameter("True")).And()
				.OpenBlock("SysSchema", "Id").IsEqual(schemaIdParameter).Or().OpenBlock("SysSchema", "ParentId")
				.IsEqual(schemaIdParameter).And("SysSchema", "ExtendParent").IsEqual(Column.Parameter(true)).CloseBlock().CloseBlock();
			return select;
		}

		private void InitializeIsTrackChangesInDBIncludeParentsSelect()
		{
			_isTrackChangesInDBIncludeParentsSelect = InitializeIncludeParentsSelect("IsTrackChangesInDB");
			// Parameters are initialised once here; each run then only replaces the schemaId
			// value.
			_isTrackChangesInDBIncludeParentsSelect.InitializeParameters();
		}

		private void InitializeAdministratedByRecordsIncludeParentsSelect()
		{
			_administratedByRecordsIncludeParentsSelect = InitializeIncludeParentsSelect("AdministratedByRecords");
			_administratedByRecordsIncludeParentsSelect.InitializeParameters();
		}

		// Works out whether change tracking is on for this schema or for another package's part of
		// it. The own flag wins directly. Otherwise it is looked up in the database only for
		// extending General schemas whose workspace Id is loaded; every other case gives false.
		private void InitializeIsTrackChangesInDBIncludeParents() {

			if (_isTrackChangesInDB) {
				_isTrackChangesInDBIncludeParents = true;
				return;
			}
			_isTrackChangesInDBIncludeParents = false;
			if (!ExtendParent || !Workspace.IsColumnValueLoaded("Id") || (Kind != EntitySchemaKind.General)) {
				return;
			}
			var parentSchemaUId = Guid.Empty;

			// Finds this schema's SysSchema row in the current workspace. If that row extends its
			// parent, the search goes on from ParentId, otherwise from the row's own Id.
			Select select = new Select(SystemUserConnection)
				.Column("SysSchema", "Id")
				.Column("SysSchema", "ParentId")
				.Column("SysSchema", "ExtendParent")
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
				.Where("SysSchema", UIdPropertyName).IsEqual(Column.Parameter(UId))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(Workspace.Id)) as Select;
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					if (reader.Read()) {
						bool extendParent = reader.GetColumnValue<bool>("ExtendParent");
						parentSchemaUId = extendParent ? reader.GetColumnValue<Guid>("ParentId") :
							reader.GetColumnValue<Guid>("Id");
					}
				}
			}
			// An empty id means no row was found, and the result stays false.
			if (!GuidUtilities.IsEmpty(parentSchemaUId)) {
				IsTrackChangesInDBIncludeParentsSelect.Parameters.GetByName(SchemaIdParameterName).Value = parentSchemaUId;
				using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
					using (IDataReader reader = IsTrackChangesInDBIncludeParentsSelect.ExecuteReader(dbExecutor)) {
						// Any returned row means some part of the schema hierarchy has
						// IsTrackChangesInDB set.
						_isTrackChangesInDBIncludeParents = reader.Read();
					}
				}
			}
		}

		// Same rules and queries as InitializeIsTrackChangesInDBIncludeParents, applied to the
		// AdministratedByRecords property.
		private void InitializeAdministratedByRecordsIncludeParents() {

			if (_administratedByRecords) {
				_administratedByRecordsIncludeParents = true;
				return;
			}
			_administratedByRecordsIncludeParents = false;
			if (!ExtendParent || !Workspace.IsColumnValueLoaded("Id") || (Kind != EntitySchemaKind.General)) {
				return;
			}
			var parentSchemaUId = Guid.Empty;
			Select select = new Select(SystemUserConnection)
				.Column("SysSchema", "Id")
				.Column("SysSchema", "ParentId")
				.Column("SysSchema", "ExtendParent")
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
				.Where("SysSchema", UIdPropertyName).IsEqual(Column.Parameter(UId))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(Workspace.Id)) as Select;
			// The callback takes ParentId or Id from the row it is handed, depending on that row's
			// ExtendParent value.
			select.ExecuteReader(dataReader => {
				bool extendParent = dataReader.GetColumnValue<bool>("ExtendParent");
				parentSchemaUId = extendParent ? dataReader.GetColumnValue<Guid>("ParentId") :
					dataReader.GetColumnValue<Guid>("Id");
			});
			if (!GuidUtilities.IsEmpty(parentSchemaUId)) {
				AdministratedByRecordsIncludeParentsSelect.Parameters.GetByName(SchemaIdParameterName).Value = parentSchemaUId;
				using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
					using (IDataReader reader = AdministratedByRecordsIncludeParentsSelect.ExecuteReader(dbExecutor)) {
						_administratedByRecordsIncludeParents = reader.Read();
					}
				}
			}
		}

		/// <summary>
		/// Ошибка длины имени схемы.
		/// </summary>
		/// <param name="name">Имя схемы.</param>
		/// <param name="errorMessage">Сообщение об ошибке.</param>
		/// <exception cref="InvalidNameException">Ошибка длины имени схемы.</exception>
		private void CheckMaxNameLength(string name, string errorMessage) {
			// errorMessage is a format string that receives the name as {0} and the limit as {1}.
			if (name.Length > MaxNameLength) {
				throw new InvalidNameException(string.Format(errorMessage, name, MaxNameLength));
			}
		}

		/// <summary>
		/// Имена равны.
		/// </summary>
		/// <param name="firstName">Имя первой схемы.</param>
		/// <param name="secondName">Имя второй схемы.</param>
		/// <param name="errorMessage">Сообщение об ошибке.</param>
		/// <exception cref="InvalidNameException">Имена равны.</exception>
		private void CheckAreNamesEqual(string firstName, string secondName, string errorMessage) {
			// The comparison ignores case, so "Account" and "ACCOUNT" count as equal names.
			if (string.Equals(firstName, secondName, StringComparison.OrdinalIgnoreCase)) {
				throw new InvalidNameException(errorMessage);
			}
		}

		/// <summary>
		/// Схема с указанным именем существует.
		/// </summary>
		/// <param name="name">Имя схемы.</param>
		/// <exception cref="InvalidNameException">Схема с указанным именем существует.</exception>
		private void CheckIsNameAlreadyExist(string name) {
			if (EntitySchemaManager.FindItemByName(name) != null) {
				throw new InvalidNameException(string.Format(new LocalizableString("DorraVex.Core",
															  "EntitySchema.Exception.TableAlreadyExist"), name));
			}
		}

		/// <summary>
		/// Проверка имени схемы для трекинга.
		/// </summary>
		private void CheckTrackChangesSchemaName() {
			// An empty name means the default derived name is used, so nothing is checked.
			// Otherwise the checks run in this order: identifier syntax, length, difference from
			// the schema name, absence from the manager, and difference from the other two derived
			// names.
			if (string.IsNullOrEmpty(TrackChangesSchemaName)) {
				return;
			}
			CheckIsNameValidIdentifier(TrackChangesSchemaName);
			CheckMaxNameLength(TrackChangesSchemaName, new LocalizableString("DorraVex.Core",
						  "EntitySchema.Exception.LongTrackChangesSchemaName"));
			CheckAreNamesEqual(TrackChangesSchemaName, Name, new LocalizableString("DorraVex.Core",
				"EntitySchema.Exception.TrackChangesNameAndNameAreEqual"));
			CheckIsNameAlreadyExist(TrackChangesSchemaName);
			CheckAreNamesEqual(TrackChangesSchemaName, RightSchemaName, new LocalizableString("DorraVex.Core",
				"EntitySchema.Exception.TrackChangesNameAndRightNameAreEqual"));
			CheckAreNamesEqual(TrackChangesSchemaName, DesignLocalizationSchemaName, new LocalizableString("DorraVex.Core",
				"EntitySchema.Exception.TrackChangesNameAndLocalizationNameAreEqual"));
		}

		/// <summary>
		/// Проверка имени схемы для прав.
		/// </summary>
		private void CheckRightSchemaName() {
			// Same sequence as CheckTrackChangesSchemaName, with the roles of the rights and
			// change-tracking names swapped.
			if (string.IsNullOrEmpty(RightSchemaName)) {
				return;
			}
			CheckIsNameValidIdentifier(RightSchemaName);
			CheckMaxNameLength(RightSchemaName, new LocalizableString("DorraVex.Core",
						  "EntitySchema.Exception.LongRightSchemaName"));
			CheckAreNamesEqual(RightSchemaName, Name, new LocalizableString("DorraVex.Core",
				"EntitySchema.Exception.RightNameAndNameAreEqual"));
			CheckIsNameAlreadyExist(RightSchemaName);
			CheckAreNamesEqual(RightSchemaName, TrackChangesSchemaName, new LocalizableString("DorraVex.Core",
				"EntitySchema.Exception.TrackChangesNameAndRightNameAreEqual"));
			CheckAreNamesEqual(RightSchemaName, DesignLocalizationSchemaName, new LocalizableString("DorraVex.Core",
				"EntitySchema.Exception.RightNameAndLocalizationNameAreEqual"));
		}

		/// <summary>
		/// Проверка имени схемы для локализации при дизайне.
		/// </summary>
		private void CheckDesignLocalizationSchemaName() {
			// The localisation name is checked against the schema name and the manager only; the
			// other two checks already compare it with the rights and change-tracking names.
			if (string.IsNullOrEmpty(DesignLocalizationSchemaName)) {
				return;
			}
			CheckIsNameValidIdentifier(DesignLocalizationSchemaName);
			CheckMaxNameLength(DesignLocalizationSchemaName, new LocalizableString("DorraVex.Core",
						  "EntitySchema.Exception.LongLocalizationSchemaName"));
			CheckAreNamesEqual(DesignLocalizationSchemaName, Name, new LocalizableString("DorraVex.Core",
				"EntitySchema.Exception.LocalizationNameAndNameAreEqual"));
			CheckIsNameAlreadyExist(DesignLocalizationSchemaName);
		}

		// Adds a translation column for each non-virtual column that is localizable here, or that
		// has the same name as a localizable column in a same-named parent schema. A non-text
		// column in that set raises ValidateException. The copy of the primary display column also
		// becomes the translation schema's display column.
		private void AddLocalizableColumns(EntitySchema localizationSchema, bool includeParents) {
			IEnumerable<EntitySchemaColumn> parentColumns = GetParentLocalizableColumns(includeParents);
			foreach (EntitySchemaColumn column in Columns) {
				if (column.IsVirtual) {
					continue;
				}
				// !All(name differs) is true when any parent localizable column has the same name
				// as this one.
				bool isLocalizableColumn = column.IsLocalizable ||
					!parentColumns.All(parentColumn => column.Name != parentColumn.Name);
				if (!isLocalizableColumn) {
					continue;
				}
				bool isNotLocalizableText = !column.DataValueType.IsLocalizableText;
				if (isNotLocalizableText) {
					string errorMessageFormat = new LocalizableString("DorraVex.Core",
						 "EntitySchema.Exception.Unspecified.CantUseIsLocalizableForNonTextColumn");
					string errorMessage = string.Format(errorMessageFormat, column.Name, localizationSchema.Name);
					throw new ValidateException(errorMessage);
				}
				EntitySchemaColumn localizationColumn = CreateLocalizableColumn(column);
				bool isPrimaryDisplayColumn = PrimaryDisplayColumn != null && column.Name == PrimaryDisplayColumn.Name;
				if (isPrimaryDisplayColumn) {
					localizationSchema.PrimaryDisplayColumn = localizationColumn;
				}
				localizationSchema.Columns.Add(localizationColumn);
			}
		}

		// The translation column is a copy stripped of requirements, default value, tracking,
		// indexing and its own localizable flag, and marked as holding localised text with a weak
		// reference.
		private EntitySchemaColumn CreateLocalizableColumn(EntitySchemaColumn column) {
			var localizationColumn = new EntitySchemaColumn(column);
			if (column.HasDefValue) {
				localizationColumn.DefValue = new EntitySchemaColumnDef();
			}
			localizationColumn.IsWeakReference = true;
			localizationColumn.RequirementType = EntitySchemaColumnRequirementType.None;
			localizationColumn.IsTrackChangesInDB = false;
			localizationColumn.IsIndexed = false;
			localizationColumn.IsLocalizable = false;
			localizationColumn.IsLocalizationText = true;
			return localizationColumn;
		}

		// Id column for generated schemas. Its default value comes from the SequentialGuid system
		// value, and it inherits this schema's IsDeserializedFromMetaData.
		private EntitySchemaColumn CreateIdColumn(Guid idColumnUId) {
			var idColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = idColumnUId,
				Name = "Id",
				UsageType = EntitySchemaColumnUsageType.Advanced,
				IsDeserializedFromMetaData = IsDeserializedFromMetaData,
				DefValue = new EntitySchemaColumnDef {
					Source = EntitySchemaColumnDefSource.SystemValue,
					ValueSource = SystemUserConnection.SystemValueManager.GetInstanceByName("SequentialGuid")
				}
			};
			return idColumn;
		}

		private EntitySchemaColumn CreateModifiedOnColumn(Guid modifiedOnUId) {
			var modifiedOnColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = modifiedOnUId,
				Name = "ModifiedOn",
				EntitySchemaManagerName = EntitySchemaManager.Name,
				Caption = new LocalizableString("DorraVex.Core", "SysBaseEntitySchema.Columns.ModifiedOn.Caption"),
				DefValue = new EntitySchemaColumnDef {
					Source = EntitySchemaColumnDefSource.SystemValue,
					ValueSource = SystemValueManager.GetInstanceByName("CurrentDateTime")
				},
				IsDeserializedFromMetaData = IsDeserializedFromMetaData
			};
			return modifiedOnColumn;
		}

		// Lookup back to the source record, cascading and indexed. GetLocalizationSchema passes
		// the primary column's UId as this column's UId.
		private EntitySchemaColumn CreateRecordLookupColumn(Guid schemaUId, Guid recordColumnUId) {
			var recordColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = schemaUId,
				UId = recordColumnUId,
				IsCascade = true,
				IsIndexed = true,
				Name = "Record",
				EntitySchemaManagerName = EntitySchemaManager.Name,
				IsDeserializedFromMetaData = IsDeserializedFromMetaData,
				Caption = new LocalizableString("DorraVex.Core", "EntitySchema.LocalizationSchemaRecord.Caption")
			};
			return recordColumn;
		}

		// Lookup to SysCulture, taken from the system entity schema manager rather than the
		// schema's own manager.
		private EntitySchemaColumn CreateSysCultureColumn(Guid cultureColumnUId) {
			var cultureColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchema = SystemEntitySchemaManager.GetInstanceByName("SysCulture"),
				UId = cultureColumnUId,
				IsIndexed = true,
				Name = "SysCulture",
				IsDeserializedFromMetaData = IsDeserializedFromMetaData,
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				Caption = new LocalizableString("DorraVex.Core", "EntitySchema.LocalizationSchemaCulture.Caption")
			};
			return cultureColumn;
		}

		private LocalizableString GetInactiveColumnCaption() {
			var caption = new LocalizableString("DorraVex.Core", "EntitySchema.InactiveColumn.Caption");
			return caption;
		}

		// Stores the resource names and applies them to the columns. When _columns is still null,
		// only the predefined system columns are initialised, so that a call here does not trigger
		// the lazy build of Columns.
		private void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName,
				bool resetCachedValues) {
			_resourceManagerName = resourceManagerName;
			_resourceGroupName = resourceGroupName;
			if (_columns != null) {
				InitializeColumnsLocalizableValues(resetCachedValues);
			} else {
				InitializePredefinedColumnsLocalizableValues(resetCachedValues);
			}
		}

		private void InitializeColumnsLocalizableValues(bool resetCachedValues) {
			var columnsGroupName = StringUtilities.ConcatIfNotEmpty(new[] { _resourceGroupName, "Columns" }, ".");
			// Core schemas take captions from the system resources for the whole collection at
			// once. Other schemas initialise each column under the group
			// "<group>.Columns.<ColumnName>".
			if (IsCoreSchema) {
				Columns.InitializeSysLocalizableValues(_resourceManagerName, columnsGroupName, resetCachedValues);
				return;
			}
			Columns.ForEach(c => {
				// The RecordInactive column always gets the fixed core caption instead of a
				// per-schema resource.
				if (c.Name == InactiveColumnName) {
					c.Caption = GetInactiveColumnCaption();
				} else {
					string groupName = columnsGroupName + '.' + c.Name;
					c.InitializeLocalizableValues(Storage, _resourceManagerName, groupName, resetCachedValues);
				}
			});
		}

		private bool IsHierarchyColumn(EntitySchemaColumn entitySchemaColumn) {
			return (HierarchyColumn != null) && entitySchemaColumn.Name.Equals(HierarchyColumn.Name);
		}

		private bool GetCanAddColumnToMap(bool useAdminRights, UserConnection userConnection, string columnAlias) {
			return !useAdminRights || userConnection.DBSecurityEngine.GetIsEntitySchemaColumnReadingAllowed(Name, columnAlias);
		}

		// Builds one caption per culture from the back-reference template, filled with the
		// referring schema's caption and the column's caption in that culture. The column is
		// looked up first by name, then by column value name.
		private static void BuildBackReferenceColumnCaption(ICollection<LocalizableString> localizableCaptionParts,
				EntitySchema backReferenceSchema, string columnName) {
			EntitySchemaColumn column = backReferenceSchema.Columns.FindByName(columnName) ??
				backReferenceSchema.Columns.GetByColumnValueName(columnName);
			var captionTemplate = new LocalizableString("DorraVex.Core", "EntitySchema.BackReference.Caption");
			var caption = new LocalizableString();
			captionTemplate.LoadCultureValues();
			foreach (KeyValuePair<CultureInfo, string> cultureValue in captionTemplate.CultureValues) {
				caption.SetCultureValue(cultureValue.Key, string.Format(cultureValue.Value,
					backReferenceSchema.Caption.GetCultureValueWithFallback(cultureValue.Key),
					column.Caption.GetCultureValueWithFallback(cultureValue.Key)));
			}
			localizableCaptionParts.Add(caption);
		}

		// Splits a leading comparison marker off a path segment. The first match is appended to
		// the builder and all matches are removed from the returned text. For example, ">=Amount"
		// appends ">=" and returns "Amount"; a segment without markers comes back unchanged.
		private static string ProcessSchemaColumnPathReservedCharacters(System.Text.StringBuilder sb, string partPath) {
			System.Text.RegularExpressions.Match match = _regexReservedCharacter.Match(partPath);
			if (!match.Success) {
				return partPath;
			}
			sb.Append(match.Value);
			return _regexReservedCharacter.Replace(partPath, string.Empty);
		}

		// Returns null for a virtual referenced schema, so no display column is added. It throws
		// when the lookup has no referenced schema or that schema has no name.
		private static string GetPrimaryDisplayColumnName(EntitySchemaColumn column) {
			EntitySchema referenceSchema = column.ReferenceSchema;
			if (referenceSchema == null) {
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.Unspecified.LookupReference"), column.Name);
			}
			if (referenceSchema.IsVirtual) {
				return null;
			}
			if (string.IsNullOrEmpty(referenceSchema.Name)) {
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.Unspecified.LookupReferenceName"), column.Name);
			}
			return referenceSchema.FindPrimaryDisplayColumnName();
		}

		// The collection is created only when InitializeInactiveColumn actually adds a column, so
		// null means there are no runtime columns to add.
		private EntitySchemaColumnCollection GetRuntimeGeneratedColumns() {
			var runtimeColumns = new Lazy<EntitySchemaColumnCollection>(() => new EntitySchemaColumnCollection(this));
			InitializeInactiveColumn(runtimeColumns);
			return runtimeColumns.IsValueCreated ? runtimeColumns.Value : null;
		}

		// Collects the localizable, non-virtual columns of every other schema in this schema's
		// hierarchy that has the same name. The result is empty for core schemas or when
		// includeParents is false.
		private IEnumerable<EntitySchemaColumn> GetParentLocalizableColumns(bool includeParents) {
			var parentColumns = new List<EntitySchemaColumn>();
			if (!includeParents || IsCoreSchema) {
				return parentColumns;
			}
			EntitySchemaManager.GetSchemaHierarchy(RealUId)
				.Where(uid => uid != RealUId)
				.Select(uid => EntitySchemaManager.GetItemFromMetaData(uid, SystemUserConnection, default(Guid?)))
				.Where(item => item.Name == Name)
				.ForEach(item => {
					IEnumerable<EntitySchemaColumn> localizableColumns = item.Instance.Columns
						.Where(column => !column.IsVirtual && column.IsLocalizable);
					parentColumns.AddRangeIfNotExists(localizableColumns);
				});
			return parentColumns;
		}

		// Entity creation for runtime schemas. The entity type is taken from EntityTypeHandle, and
		// a factory with a UserConnection constructor is compiled once. Without a handle it throws
		// InvalidObjectStateException.
		private Entity CreateEntityInstance(UserConnection userConnection) {
			if (_entityFactory == null) {
				if (!EntityTypeHandle.HasValue) {
					throw new InvalidObjectStateException(string.Format(new LocalizableString("DorraVex.Core",
						"EntitySchema.Exception.Unspecified.RuntimeEntitySchemaProperty"), "EntityTypeHandle"));
				}
				Type entityType = Type.GetTypeFromHandle(EntityTypeHandle.Value);
				_entityFactory = (Func<UserConnection, Entity>)ReflectionUtilities.GenerateNewInstanceFactory(
					entityType, new[] { typeof(UserConnection) });
			}
			return _entityFactory(userConnection);
		}

		// Same pattern as CreateEntityInstance, for the events process schema type, whose
		// constructor takes the process schema manager and this entity schema.
		private ProcessSchema CreateEventsProcessSchemaInstance(ProcessSchemaManager schemaManager,
				EntitySchema entitySchema) {
			if (_eventsProcessSchemaFactory == null) {
				if (!EventsProcessSchemaTypeHandle.HasValue) {
					throw new InvalidObjectStateException(string.Format(new LocalizableString("DorraVex.Core",
						"EntitySchema.Exception.Unspecified.RuntimeEntitySchemaProperty"), "EventsProcessSchemaTypeHandle"));
				}
				Type processSchemaType = Type.GetTypeFromHandle(EventsProcessSchemaTypeHandle.Value);
				_eventsProcessSchemaFactory = (Func<ProcessSchemaManager, EntitySchema, ProcessSchema>)
					ReflectionUtilities.GenerateNewInstanceFactory(processSchemaType,
						new[] { typeof(ProcessSchemaManager), typeof(EntitySchema) });
			}
			return _eventsProcessSchemaFactory(schemaManager, entitySchema);
		}

		// Same pattern as CreateEntityInstance, for the embedded events process type.
		private EmbeddedProcess CreateEventsProcessInstance(UserConnection userConnection) {
			if (_eventsProcessFactory == null) {
				if (!EventsProcessTypeHandle.HasValue) {
					throw new InvalidObjectStateException(string.Format(new LocalizableString("DorraVex.Core",
						"EntitySchema.Exception.Unspecified.RuntimeEntitySchemaProperty"), "EventsProcessTypeHandle"));
				}
				Type processType = Type.GetTypeFromHandle(EventsProcessTypeHandle.Value);
				_eventsProcessFactory = (Func<UserConnection, EmbeddedProcess>)ReflectionUtilities.GenerateNewInstanceFactory(
					processType, new[] { typeof(UserConnection) });
			}
			return _eventsProcessFactory(userConnection);
		}

		// A null column writes nothing; otherwise its UId is written with Guid.Empty as the
		// default value.
		private static void WriteColumnUIdValue(DataWriter writer, string propertyName, EntitySchemaColumn column) {
			if (column != null) {
				writer.WriteValue(propertyName, column.UId, Guid.Empty);
			}
		}
		#endregion

		// The limit comes from the system user connection, so it can differ between installations.
		internal int MaxNameLength {
			get {
				return SystemUserConnection.MaxEntitySchemaNameLength;
			}
		}


		// Extra characters reserved for derived object names. The reservation is 8 for a schema
		// that does not extend its parent, if it was renamed or still fits within MaxNameLength -
		// 8. Otherwise it is 0. With a limit of 30, an unchanged 25-character name gets 0 and
		// stays valid, while renaming it to another 25-character name gets 8 and fails.
		private int ReduceSystemNameAdditionalLength {
			get {
				if (!ExtendParent) {
					if (!string.Equals(Name, OldName, StringComparison.OrdinalIgnoreCase) || (Name.Length <= MaxNameLength - SystemNameAdditionalLength)) {
						return SystemNameAdditionalLength;
					}
				}
				return 0;
			}
		}

		public static int SystemNameAdditionalLength {
			get {
				return 8;
			}
		}

		internal bool IsAutogenerated {
			get {
				if (_isIsAutogeneratedInitialized) {
					return _isAutogenerated;
				}
				_isAutogenerated = (Kind == EntitySchemaKind.Localization) || (Kind == EntitySchemaKind.RecordRight) ||
					(Kind == EntitySchemaKind.TrackChangesInDB);
				_isIsAutogeneratedInitialized = true;
				return _isAutogenerated;
			}
		}



		#region Properties: Private

		// Built on first access and reused; callers set the schemaId parameter before each run.
		private Select IsTrackChangesInDBIncludeParentsSelect {
			get {
				if (_isTrackChangesInDBIncludeParentsSelect == null) {
					InitializeIsTrackChangesInDBIncludeParentsSelect();
				}
				return _isTrackChangesInDBIncludeParentsSelect;
			}
		}

		private Select AdministratedByRecordsIncludeParentsSelect {
			get {
				if (_administratedByRecordsIncludeParentsSelect == null) {
					InitializeAdministratedByRecordsIncludeParentsSelect();
				}
				return _administratedByRecordsIncludeParentsSelect;
			}
		}

		// Computed once on first access. Setting IsTrackChangesInDB clears the flag, so the next
		// read recomputes it.
		private bool IsTrackChangesInDBIncludeParents {
			get {
				if (!_isIsTrackChangesInDBIncludeParentsInitialized) {
					InitializeIsTrackChangesInDBIncludeParents();
					_isIsTrackChangesInDBIncludeParentsInitialized = true;
				}
				return _isTrackChangesInDBIncludeParents;
			}
		}
		#endregion

		#region Properties: Internal

		// Set for runtime schemas; the Create*Instance methods need them to build entities and
		// events processes without generated schema classes.
		internal RuntimeTypeHandle? EntityTypeHandle { get; set; }

		internal RuntimeTypeHandle? EventsProcessSchemaTypeHandle { get; set; }

		internal RuntimeTypeHandle? EventsProcessTypeHandle { get; set; }

		#endregion

		#region Properties: Public

		// A new Guid is returned on each call, but always with the same value. ParentSchema treats
		// this UId as "no parent" when loading from metadata.
		public static Guid BaseSchemaUId {
			get {
				return new Guid("{1B56B061-4E91-4974-9038-DF8340E534F2}");
			}
		}

		public override IManager Manager {
			get {
				return _entitySchemaManager;
			}
		}

		[DBMetaTypeProperty(DBMetaInfoItemType.Schema, typeof(GuidDBMetaTypeConverter))]
		public override Guid UId {
			get {
				return base.UId;
			}
			set {
				base.UId = value;
			}
		}

		public override ProcessSchemaManager ProcessSchemaManager {
			get {
				return EntitySchemaManager.ProcessSchemaManager;
			}
		}

		[DBMetaTypeProperty(DBMetaInfoItemType.Schema)]
		public EntitySchemaKind Kind { get; set; }

		/// <summary>
		/// Стратегия при простом наследовании.
		/// </summary>
		[Obsolete("7.12.0 | Property is not in use and will be removed in upcoming builds")]
		public EntitySchemaDBInheritanceType DBInheritanceType { get; set; }

		// Changing the UId drops the cached parent, so the next ParentSchema read resolves it
		// again.
		[DBMetaTypeProperty(DBMetaInfoItemType.Schema, typeof(GuidDBMetaTypeConverter))]
		public Guid ParentSchemaUId {
			get {
				return _parentSchemaUId;
			}
			set {
				_parentSchemaUId = value;
				_parentSchema = null;
				_isParentSchemaInitialized = false;
			}
		}

		// Resolved once on first read. A schema not loaded from metadata asks the manager for an
		// instance by UId. A deserialised one loads the parent from metadata unless the UId is
		// empty or BaseSchemaUId. An extending schema passes its own UId, or RealUId when
		// ExcludeCurrentSchemaOnParentLoading is set, as the connected project; a derived one
		// passes Guid.Empty.
		public EntitySchema ParentSchema {
			get {
				if (!_isParentSchemaInitialized) {
					if (!IsDeserializedFromMetaData) {
						_parentSchema = EntitySchemaManager.FindInstanceByUId(ParentSchemaUId);
					} else {
						if (!GuidUtilities.IsEmpty(ParentSchemaUId) && (ParentSchemaUId != EntitySchema.BaseSchemaUId)) {
							Guid connectedProjectUId;
							if (ExcludeCurrentSchemaOnParentLoading) {
								connectedProjectUId = ExtendParent ? RealUId : Guid.Empty;
							} else {
								connectedProjectUId = ExtendParent ? UId : Guid.Empty;
							}
							_parentSchema = EntitySchemaManager.GetInstanceFromMetaData(ParentSchemaUId, Workspace.UserConnection,
								PackageUId, connectedProjectUId);
						} else {
							_parentSchema = null;
						}
					}
					_isParentSchemaInitialized = true;
				}
				return _parentSchema;
			}
			// Setting the parent also sets ParentSchemaUId, or Guid.Empty for null, and marks the
			// value resolved, so no lookup follows.
			set {
				_parentSchemaUId = (value == null) ? Guid.Empty : value.UId;
				_parentSchema = value;
				_isParentSchemaInitialized = true;
			}
		}

		// Until a value is set, the answer comes from an IsVirtual attribute on the exact runtime
		// type (the attribute search does not look at base classes). A plain EntitySchema
		// therefore reads as virtual, while a subclass without its own attribute does not.
		[MetaTypeProperty("{E922C759-381C-4679-A9D9-48A95AEBDF34}", IsExtraProperty = true)]
		public bool IsVirtual {
			get {
				if (!_isIsVirtualInitialized) {
					return Attribute.GetCustomAttribute(GetType(), typeof(IsVirtualAttribute), false) != null;
				}
				return _isVirtual;
			}
			set {
				_isVirtual = value;
				_isIsVirtualInitialized = true;
			}
		}

		// Same fallback as IsVirtual, using IsDBViewAttribute on the runtime type.
		[MetaTypeProperty("{CA155F3F-FCEB-4989-8155-8E987238734C}")]
		public bool IsDBView {
			get {
				if (!_isIsDBViewInitialized) {
					return Attribute.GetCustomAttribute(GetType(), typeof(IsDBViewAttribute), false) != null;
				}
				return _isDBView;
			}
			set {
				_isDBView = value;
				_isIsDBViewInitialized = true;
			}
		}

		public bool AutoInitializeColumns {
			get {
				return _autoInitializeColumns;
			}
			set {
				_autoInitializeColumns = value;
			}
		}

		// Built once under the lock. _columns is assigned before the hooks run. The lock can be
		// re-entered on the same thread, so a hook that reads Columns gets the collection being
		// filled instead of recursing. The hooks run in a fixed order: system columns, runtime
		// columns, then InitializeColumns, and captions last when a resource manager is already
		// known.
		[MetaTypeProperty("{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumnCollection Columns {
			get {
				lock (_lockObject) {
					if (_columns == null) {
						_columns = new EntitySchemaColumnCollection(this) {
							ParentMetaSchema = this
						};
						if (_autoInitializeColumns) {
							InitializePrimaryColumn();
							InitializePrimaryDisplayColumn();
							InitializePrimaryImageColumn();
							InitializePrimaryOrderColumn();
							InitializeOwnerColumn();
							InitializeOwnerAdminUnitColumn();
							InitializeHierarchyColumn();
							InitializeCreatedOnColumn();
							InitializeCreatedByColumn();
							InitializeModifiedOnColumn();
							InitializeModifiedByColumn();
							InitializeRuntimeGeneratedColumns();
							InitializeColumns();
							if (!string.IsNullOrEmpty(_resourceManagerName)) {
								InitializeColumnsLocalizableValues();
							}
						}
					}
					return _columns;
				}
			}
		}

		[MetaTypeProperty("{A71B72FE-76FA-4047-BD46-87121A70B188}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn PrimaryColumn { get; set; }

		// Setting the display column clears the cached display column name on every lookup column
		// that references this same schema. Those names depend on the new value. Because the loop
		// reads Columns, setting this property also triggers the lazy build of Columns.
		[MetaTypeProperty("{068A7874-3656-497b-B9B5-7C489A87FF9C}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn PrimaryDisplayColumn {
			get {
				return _primaryDisplayColumn;
			}
			set {
				_primaryDisplayColumn = value;
				foreach (EntitySchemaColumn column in Columns) {
					if (column.IsLookupType && column.ReferenceSchemaUId == UId) {
						column.ClearDisplayColumnValueNameCache();
					}
				}
			}
		}

		[MetaTypeProperty("{6FD012E3-64EA-4ba0-BA59-91D0F5E7B2AA}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn PrimaryImageColumn { get; set; }

		[MetaTypeProperty("{7277CDFA-81D8-42B0-AE1C-5F258E93D7DB}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn PrimaryOrderColumn { get; set; }
		/// <summary>
		/// Колонка одно-к-одному.
		/// </summary>
		[Obsolete("7.12.0 | Property is not in use and will be removed in upcoming builds")]
		public EntitySchemaColumn OneToOneParentAssociationColumn { get; set; }

		[MetaTypeProperty("{CFF235A3-A968-46B3-A642-CB942C67E891}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn OwnerColumn { get; set; }

		[MetaTypeProperty("{7C25B6D3-2B8D-4E30-A14D-2EA06077CC7D}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn MasterRecordColumn {
			get {
				return _masterRecordColumn;
			}
			set {
				_masterRecordColumn = value;
				_isUseMasterRecordRightsInitialized = false;
				_masterRecordSchemaName = string.Empty;
				if (!GlobalAppSettings.UseRightCachesManagementFix) {
					var dbSecurityEngine = SystemUserConnection?.DBSecurityEngine;
					dbSecurityEngine?.SetEntitySchemaAdministratedByMasterRecords(this, value);
				}
			}
		}

		[MetaTypeProperty("{2179DF58-CC3E-4AC8-BDF9-B75523299D5B}", IsExtraProperty = true, DefValue = false)]
		public bool IsSSPAvailable { get; set; }

		// When the global master-record-rights setting is on, the first read derives the value
		// from whether MasterRecordColumn is set. The flag is marked initialised even when the
		// setting is off, so the value stays as it was until MasterRecordColumn or the internal
		// setter changes it.
		public bool UseMasterRecordRights {
			get {
				if (!_isUseMasterRecordRightsInitialized && GlobalAppSettings.UseMasterRecordRights) {
					_useMasterRecordRights = (MasterRecordColumn != null);
				}
				_isUseMasterRecordRightsInitialized = true;
				return _useMasterRecordRights;
			}
			internal set {
				_isUseMasterRecordRightsInitialized = true;
				// An assigned true only holds when the global setting is also on.
				_useMasterRecordRights = GlobalAppSettings.UseMasterRecordRights & value;
			}
		}

		[MetaTypeProperty("{387020A0-AC03-42A1-ACFA-2C19DBE4D437}", IsExtraProperty = true)]
		public string MasterRecordSchemaName {
			get {
				if (CollectionUtilities.IsEmpty(_masterRecordSchemaName) && GlobalAppSettings.UseMasterRecordRights) {
					_masterRecordSchemaName = (MasterRecordColumn != null) ? MasterRecordColumn.ReferenceSchema.Name : string.Empty;
				}
				return _masterRecordSchemaName;
			}
			internal set {
				_masterRecordSchemaName = value;
			}
		}

		[MetaTypeProperty("{E1453316-7782-4879-84FE-F5A52BF1B575}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn HierarchyColumn { get; set; }


		[MetaTypeProperty("{BF96BE34-BF05-4FAC-92AC-E51013FCC905}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn CreatedOnColumn { get; set; }

		[MetaTypeProperty("{5FD383BA-C0EF-42E5-AAF2-21340CBF1736}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn CreatedByColumn { get; set; }


		[MetaTypeProperty("{35EF0216-88CE-41D8-A4BC-9FDF9F8B34A1}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn ModifiedOnColumn { get; set; }

		[MetaTypeProperty("{039F18C9-9A3C-4532-91CD-599C52720A8B}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn ModifiedByColumn { get; set; }


		// Created on first access, then filled by the InitializeIndexes hook.
		[MetaTypeProperty("{B3318A2E-51CB-44b2-B69F-7C67EA7E1BD4}")]
		public EntitySchemaIndexCollection Indexes {
			get {
				if (_indexes == null) {
					_indexes = new EntitySchemaIndexCollection() {
						ParentMetaSchema = this
					};
					InitializeIndexes();
				}
				return _indexes;
			}
		}

		// Setting the flag clears the cached parent-inclusive result, so GetTrackChangesInDBSchema
		// checks again.
		[MetaTypeProperty("{D3FA0A53-F081-43E1-B394-2700B46AF89B}", DefValue = false, IsExtraProperty = true)]
		public bool IsTrackChangesInDB {
			get {
				return _isTrackChangesInDB;
			}
			set {
				_isTrackChangesInDB = value;
				_isIsTrackChangesInDBIncludeParentsInitialized = false;
			}
		}

		public EntitySchemaManager EntitySchemaManager {
			get {
				return _entitySchemaManager;
			}
		}

		// The data value type and system value managers below both come from the entity schema
		// manager; without one they throw ItemNotFoundException.
		public DataValueTypeManager DataValueTypeManager {
			get {
				if (EntitySchemaManager != null) {
					return EntitySchemaManager.DataValueTypeManager;
				}
				throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
															  "EntitySchemaManager.ItemNotFoundException.EntitySchemaManager"));
			}
		}

		public SystemValueManager SystemValueManager {
			get {
				if (EntitySchemaManager != null) {
					return EntitySchemaManager.SystemValueManager;
				}
				throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
															  "EntitySchemaManager.ItemNotFoundException.EntitySchemaManager"));
			}
		}

		// Resolved by name from the schema manager provider on first access and cached.
		public SystemEntitySchemaManager SystemEntitySchemaManager {
			get {
				return _systemEntitySchemaManager ?? (_systemEntitySchemaManager = (SystemEntitySchemaManager)
					_entitySchemaManager.SchemaManagerProvider.GetManager("SystemEntitySchemaManager"));
			}
		}

		// Reading Events creates an empty collection. HasEvents and WriteMetaData look at the
		// field instead, so they do not create one.
		public EntitySchemaEvents Events {
			get {
				return _events ?? (_events = new EntitySchemaEvents() {
					ParentMetaSchema = this
				});
			}
			set {
				_events = value;
			}
		}

		public bool HasEvents {
			get {
				return _events != null;
			}
		}

		// When no value was set or read from metadata, the getter checks whether this UId is
		// listed in the workspace's operations-administered schemas and caches the result. The
		// setter stores the value and, unless the rights-cache setting is on, passes it to the
		// security engine of the system connection. AdministratedByColumns and
		// AdministratedByRecords follow the same pattern.
		[MetaTypeProperty("{E897E7E7-6D35-4820-AD76-9D6B8EEDF1EC}", IsExtraProperty = true)]
		public bool AdministratedByOperations {
			get {
				if (_isAdministratedByOperationsInitialized) {
					return _administratedByOperations;
				}
				_administratedByOperations = Workspace.AdministratedByOperationsSchemaUIds.Exists(guid => guid.Equals(UId));
				_isAdministratedByOperationsInitialized = true;
				return _administratedByOperations;
			}
			set {
				_administratedByOperations = value;
				if (!GlobalAppSettings.UseRightCachesManagementFix) {
					SystemUserConnection.DBSecurityEngine.SetEntitySchemaAdministratedByOperations(this, value);
				}
				_isAdministratedByOperationsInitialized = true;
			}
		}

		[MetaTypeProperty("{43FF0622-7255-43C7-A175-5491A56A998F}", IsExtraProperty = true)]
		public bool AdministratedByColumns {
			get {
				if (_isAdministratedByColumnsInitialized) {
					return _administratedByColumns;
				}
				_administratedByColumns = Workspace.AdministratedByColumnsSchemaUIds.Exists(guid => guid.Equals(UId));
				_isAdministratedByColumnsInitialized = true;
				return _administratedByColumns;
			}
			set {
				_administratedByColumns = value;
				if (!GlobalAppSettings.UseRightCachesManagementFix) {
					SystemUserConnection.DBSecurityEngine.SetEntitySchemaAdministratedByColumns(this, value);
				}
				_isAdministratedByColumnsInitialized = true;
			}
		}

		[MetaTypeProperty("{FC321306-6F9E-4493-895D-81E92FB0A0FF}", IsExtraProperty = true)]
		public bool AdministratedByRecords {
			get {
				if (_isAdministratedByRecordsInitialized) {
					return _administratedByRecords;
				}
				_administratedByRecords = Workspace.AdministratedByRecordsSchemaUIds.Exists(guid => guid.Equals(UId));
				_isAdministratedByRecordsInitialized = true;
				return _administratedByRecords;
			}
			set {
				_administratedByRecords = value;
				if (!GlobalAppSettings.UseRightCachesManagementFix) {
					SystemUserConnection.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(this, value);
				}
				_isAdministratedByRecordsInitialized = true;
			}
		}

		// Computed once on first read through InitializeAdministratedByRecordsIncludeParents.
		public bool AdministratedByRecordsIncludeParents {
			get {
				if (!_isAdministratedByRecordsIncludeParentsInitialized) {
					InitializeAdministratedByRecordsIncludeParents();
					_isAdministratedByRecordsIncludeParentsInitialized = true;
				}
				return _administratedByRecordsIncludeParents;
			}
		}

		[MetaTypeProperty("{E112AEFA-7D99-45FA-8621-0F26B3B85450}", DefValue = false)]
		public bool UseDenyRecordRights { get; set; }

		[MetaTypeProperty("{2210C239-82AC-468F-91C2-5E154807112D}", DefValue = false)]
		public bool HasIndependentProcessListeners { get; set; }

		public bool IsDynamicallyCreated { get; set; }

		public EntitySchema TrackChangesInDBEntitySchema { get; set; }

		// Setting the same value, by ordinal comparison, does nothing; any other value must pass
		// the identifier check before it is stored. Metadata reading writes the field directly and
		// skips this check.
		[MetaTypeProperty("{7FA86DEA-D3CB-49BE-B262-19F83C06B248}")]
		public virtual string TrackChangesSchemaName {
			get {
				return _trackChangesSchemaName;
			}
			set {
				if (string.CompareOrdinal(_trackChangesSchemaName, value) == 0) {
					return;
				}
				CheckIsNameValidIdentifier(value);
				_trackChangesSchemaName = value;
			}
		}

		[MetaTypeProperty("{29922532-79B9-4424-947F-3598A6038A03}")]
		public virtual string RightSchemaName {
			get {
				return _rightSchemaName;
			}
			set {
				if (string.CompareOrdinal(_rightSchemaName, value) == 0) {
					return;
				}
				CheckIsNameValidIdentifier(value);
				_rightSchemaName = value;
			}
		}

		// The explicit design name wins. Otherwise "Lcz" is appended, and "Sys" is prefixed unless
		// the name already starts with it. For example, "Account" gives "SysAccountLcz" and
		// "SysAdminUnit" gives "SysAdminUnitLcz".
		public string LocalizationSchemaName {
			get {
				return StringUtilities.IsNullOrEmpty(DesignLocalizationSchemaName) ? ((!Name.StartsWith("Sys")) ? "Sys" + Name + "Lcz" :
					Name + "Lcz") : DesignLocalizationSchemaName;
			}
		}

		[MetaTypeProperty("{B59E5D74-9ECE-4762-B5AB-719F0296E79D}")]
		public string DesignLocalizationSchemaName {
			get {
				return _designLocalizationSchemaName;
			}
			set {
				if (string.CompareOrdinal(_designLocalizationSchemaName, value) == 0) {
					return;
				}
				CheckIsNameValidIdentifier(value);
				_designLocalizationSchemaName = value;
			}
		}

		// Computed once from Columns and not recomputed when columns change later.
		public bool IsLocalizable {
			get {
				if (_isIsLocalizableInitialized) {
					return _isLocalizable;
				}
				_isLocalizable = Columns.Any(column => column.IsLocalizable);
				_isIsLocalizableInitialized = true;
				return _isLocalizable;
			}
		}

		/// <summary>
		/// Признак возможности деактивации записей.
		/// </summary>
		[MetaTypeProperty("{187EA8EC-49F3-49ED-BFB3-4DD9ED4565BC}", DefValue = false)]
		public bool UseRecordDeactivation { get; set; }

		[MetaTypeProperty("{FF7A5266-324F-4EEB-8111-88D116F23066}", "{8ED2B55D-0442-4d2a-8FCF-65E2118515B6}")]
		public EntitySchemaColumn OwnerAdminUnitColumn { get; set; }

		#endregion

		#region Methods: Internal

		// System columns are matched by name: the four created/modified columns when set,
		// RecordInactive and ProcessListeners. ValidateNames exempts them from the prefix rule.
		internal bool GetIsSystemColumn(EntitySchemaColumn column) {
			if (column == null) {
				return false;
			}
			if ((CreatedOnColumn != null) && (column.Name == CreatedOnColumn.Name)) {
				return true;
			}
			if ((CreatedByColumn != null) && (column.Name == CreatedByColumn.Name)) {
				return true;
			}
			if ((ModifiedOnColumn != null) && (column.Name == ModifiedOnColumn.Name)) {
				return true;
			}
			if ((ModifiedByColumn != null) && (column.Name == ModifiedByColumn.Name)) {
				return true;
			}
			if (column.Name == InactiveColumnName) {
				return true;
			}
			if (column.Name == "ProcessListeners") {
				return true;
			}
			return false;
		}

		// Builds the translation table once and caches it. Later calls return the cached one
		// whatever isBaseStructureOnly they pass, even if columns have changed since. Only General
		// schemas with at least one localizable column get a translation table; all others get
		// null. For the database structure (isBaseStructureOnly) the table also takes the localizable
		// columns of the parent schemas of the same name, which share it.
		internal EntitySchema GetLocalizationSchema(bool isBaseStructureOnly) {
			if (_localizationSchema != null) {
				return _localizationSchema;
			}
			if ((Kind != EntitySchemaKind.General) || !IsLocalizable) {
				return null;
			}
			// The translation schema shares this schema's UId and differs in Kind.
			var localizationSchema = new EntitySchema(EntitySchemaManager) {
				UId = UId,
				Kind = EntitySchemaKind.Localization,
				Name = LocalizationSchemaName
			};
			// IsVirtual is set to false before Columns is first read, because
			// InitializeInactiveColumn returns early for a virtual schema, and a plain
			// EntitySchema reads as virtual until the value is set.
			localizationSchema.IsVirtual = false;
			localizationSchema.Caption = Caption;
			localizationSchema.IsDeserializedFromMetaData = IsDeserializedFromMetaData;
			EntitySchemaColumnCollection localizationSchemaColumns = localizationSchema.Columns;
			var idColumnUId = new Guid("04890F09-8A8A-4178-A2FF-4517A5631FEC");
			var modifiedOnUId = new Guid("21DF0FAB-FE15-435F-B48A-C1CCB79466DB");
			// The Record column reuses the primary column's UId; the Id, ModifiedOn and SysCulture
			// columns have fixed UIds.
			var recordColumnUId = PrimaryColumn.UId;
			var cultureColumnUId = new Guid("910D00AB-2FA3-42AE-9B86-DA287BC6922A");
			EntitySchemaColumn idColumn = CreateIdColumn(idColumnUId);
			localizationSchema.PrimaryColumn = idColumn;
			localizationSchemaColumns.Add(idColumn);
			EntitySchemaColumn modifiedOnColumn = CreateModifiedOnColumn(modifiedOnUId);
			localizationSchema.ModifiedOnColumn = modifiedOnColumn;
			localizationSchemaColumns.Add(modifiedOnColumn);
			// An extending schema shares its parent's table, so the record lookup points at the
			// parent's UId.
			Guid connectedSchemaUId = ExtendParent ? ParentSchemaUId : UId;
			EntitySchemaColumn recordColumn = CreateRecordLookupColumn(connectedSchemaUId, recordColumnUId);
			localizationSchemaColumns.Add(recordColumn);
			EntitySchemaColumn cultureColumn = CreateSysCultureColumn(cultureColumnUId);
			localizationSchemaColumns.Add(cultureColumn);
			AddLocalizableColumns(localizationSchema, isBaseStructureOnly);
			EntitySchemaIndexColumn indexRecordColumn = EntitySchemaIndexUtilities.CreateEntitySchemaIndexColumn(recordColumn,
				OrderDirectionStrict.Asc);
			EntitySchemaIndexColumn indexCultureColumn = EntitySchemaIndexUtilities.CreateEntitySchemaIndexColumn(cultureColumn,
				OrderDirectionStrict.Asc);
			var indexColumnsLocalization = new EntitySchemaIndexColumnCollection();
			indexColumnsLocalization.Add(indexRecordColumn);
			indexColumnsLocalization.Add(indexCultureColumn);
			// For "Account" the index is named "IRC_Account". Longer names are cut to
			// MaxNameLength characters.
			string indexName = "IRC_" + Name;
			if (indexName.Length > MaxNameLength) {
				indexName = indexName.Substring(0, MaxNameLength);
			}
			EntitySchemaIndex localizationSchemaIndex = EntitySchemaIndexUtilities.CreateEntitySchemaIndex(
				indexColumnsLocalization, true, false, indexName);
			localizationSchema.Indexes.Add(localizationSchemaIndex);
			_localizationSchema = localizationSchema;
			return localizationSchema;
		}

		// Filters by UId, so only the RecordInactive column is excluded.
		internal IEnumerable<EntitySchemaColumn> ExcludeAutoGeneratedColumns() {
			return Columns.Where(column => column.UId != InactiveColumnUId);
		}

		#endregion

		#region Methods: Public

		// Resource manager names for runtime schemas are their plain names; other schemas ask
		// Schema for a name derived from the UId.
		public override string GetResourceManagerName() {
			if (!IsRuntimeSchema) {
				return Schema.GetShemaResourceManagerName(UId);
			}
			return Name;
		}

		// Sets identity first, so that the column hooks and later steps see the final UId and
		// Name. Then it runs each system-column hook and the runtime-column step before the base
		// initialisation. After that it requires a name, and it loads captions for non-core
		// schemas.
		public override void InitializePrimaryInfo() {
			InitializeProperties();
			InitializePrimaryColumn();
			InitializePrimaryDisplayColumn();
			InitializePrimaryImageColumn();
			InitializeOwnerColumn();
			InitializeOwnerAdminUnitColumn();
			InitializeMasterRecordColumn();
			InitializeHierarchyColumn();
			InitializeCreatedOnColumn();
			InitializeCreatedByColumn();
			InitializeModifiedOnColumn();
			InitializeModifiedByColumn();
			InitializeRuntimeGeneratedColumns();
			base.InitializePrimaryInfo();
			if (string.IsNullOrEmpty(Name)) {
				throw new InvalidObjectStateException(string.Format(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.CannotInitializeLocalizableValuesForSchemaWithOutName"), UId));
			}
			if (!IsCoreSchema) {
				InitializeLocalizableValues();
			}
		}

		// IsVirtual is reset before reading. If the metadata has no IsVirtual value,
		// CompleteApplyingMetaDataValues still marks it initialised, so it reads as false instead
		// of coming from the class attribute.
		public override void ReadMetaData(DataReader reader) {
			_isIsVirtualInitialized = false;
			_isVirtual = false;
			base.ReadMetaData(reader);
			if (string.IsNullOrEmpty(Name)) {
				throw new InvalidObjectStateException(string.Format(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.CannotInitializeLocalizableValuesForSchemaWithNoName"), UId));
			}
		}

		// Flags are written with false, Guid.Empty or an empty string as their default values.
		// Column references are written as UIds, then the columns and indexes collections. Events
		// are written only when the collection was created.
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(IsVirtualPropertyName, IsVirtual, false);
			writer.WriteValue(IsDBViewPropertyName, IsDBView, false);
			writer.WriteValue(IsTrackChangesInDBPropertyName, IsTrackChangesInDB, false);
			writer.WriteValue(AdministratedByOperationsPropertyName, AdministratedByOperations, false);
			writer.WriteValue(AdministratedByColumnsPropertyName, AdministratedByColumns, false);
			writer.WriteValue(AdministratedByRecordsPropertyName, AdministratedByRecords, false);
			writer.WriteValue(UseDenyRecordRightsPropertyName, UseDenyRecordRights, false);
			writer.WriteValue(ParentSchemaUIdPropertyName, ParentSchemaUId, Guid.Empty);
			writer.WriteValue(TrackChangesSchemaNamePropertyName, TrackChangesSchemaName, string.Empty);
			writer.WriteValue(RightSchemaNamePropertyName, RightSchemaName, string.Empty);
			writer.WriteValue(DesignLocalizationSchemaNamePropertyName, DesignLocalizationSchemaName, string.Empty);
			writer.WriteValue(UseRecordDeactivationPropertyName, UseRecordDeactivation, false);
			writer.WriteValue(IsSSPAvailablePropertyName, IsSSPAvailable, false);
			WriteColumnUIdValue(writer, PrimaryColumnPropertyName, PrimaryColumn);
			WriteColumnUIdValue(writer, PrimaryDisplayColumnPropertyName, PrimaryDisplayColumn);
			WriteColumnUIdValue(writer, PrimaryImageColumnPropertyName, PrimaryImageColumn);
			WriteColumnUIdValue(writer, PrimaryOrderColumnPropertyName, PrimaryOrderColumn);
			WriteColumnUIdValue(writer, OwnerColumnPropertyName, OwnerColumn);
			WriteColumnUIdValue(writer, OwnerAdminUnitColumnPropertyName, OwnerAdminUnitColumn);
			WriteColumnUIdValue(writer, MasterRecordColumnPropertyName, MasterRecordColumn);
			WriteColumnUIdValue(writer, HierarchyColumnPropertyName, HierarchyColumn);
			WriteColumnUIdValue(writer, CreatedOnColumnPropertyName, CreatedOnColumn);
			WriteColumnUIdValue(writer, CreatedByColumnPropertyName, CreatedByColumn);
			WriteColumnUIdValue(writer, ModifiedOnColumnPropertyName, ModifiedOnColumn);
			WriteColumnUIdValue(writer, ModifiedByColumnPropertyName, ModifiedByColumn);
			writer.WriteStartCollection(ColumnsPropertyName);
			Columns.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartCollection(IndexesPropertyName);
			Indexes.WriteMetaData(writer);
			writer.WriteFinishCollection();
			if (_events == null) {
				return;
			}
			writer.WriteStartObject(EventsPropertyName);
			_events.WriteMetaData(writer);
			writer.WriteFinishObject();
		}

		public override void InitializeCreatedInSchemaUId() {
		}

		public override void InitializeModifiedInSchemaUId() {
		}

		// After the base class, any column with an empty CreatedInSchemaUId is attributed to this
		// schema.
		public override void SetDefInheritance() {
			base.SetDefInheritance();
			SetColumnsDefInheritance(UId);
		}

		// Deep copy through the full copy constructor; CloneShallow gives the lighter form.
		public override object Clone() {
			return new EntitySchema(this);
		}

		// The private overload is given resetCachedValues false here and true in
		// ReInitializeLocalizableValues, so only the re-initialisation discards cached column
		// captions.
		public override void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName = null) {
			base.InitializeLocalizableValues(resourceManagerName, resourceGroupName);
			InitializeLocalizableValues(resourceManagerName, resourceGroupName, false);
		}

		public override void ReInitializeLocalizableValues(string resourceManagerName, string resourceGroupName = null) {
			base.ReInitializeLocalizableValues(resourceManagerName, resourceGroupName);
			InitializeLocalizableValues(resourceManagerName, resourceGroupName, true);
		}

		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			base.GetMetaItems(metaItems);
			Columns.GetMetaItems(metaItems);
			Indexes.GetMetaItems(metaItems);
		}

		// Adds the caption and description of every column except RecordInactive, whose caption is
		// fixed, then the events process values if one exists.
		public override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			foreach (EntitySchemaColumn column in Columns.Where(c => c.Name != InactiveColumnName)) {
				values.Add(column.Caption);
				values.Add(column.Description);
			}
			EventsProcessSchema?.GetLocalizableValues(values, includeInherited);
		}

		// Runtime-metadata schemas build the events process from EventsProcessTypeHandle when the
		// schema is a runtime one or generated embedded process classes are off; all other cases
		// use the base implementation.
		public override EmbeddedProcess CreateEventsProcess(UserConnection userConnection) {
			if (GlobalAppSettings.FeatureUseRuntimeEntitySchemaMetadata &&
					(IsRuntimeSchema || !GlobalAppSettings.FeatureGenerateEmbeddedProcessSchemaClasses)) {
				return CreateEventsProcessInstance(userConnection);
			}
			return base.CreateEventsProcess(userConnection);
		}

		// Applies one metadata value by key. System-column references are kept as UIds until
		// CompleteApplyingMetaDataValues. The rights flags and derived schema names are written to
		// their fields directly, so none of their setters run: no security-engine call and no
		// identifier check.
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			string currentName = reader.CurrentName;
			switch (currentName) {
				case IsVirtualPropertyName:
					IsVirtual = reader.GetBoolValue();
					break;
				case PrimaryColumnPropertyName:
					_primaryColumnUId = reader.GetGuidValue();
					break;
				case PrimaryDisplayColumnPropertyName:
					_primaryDisplayColumnUId = reader.GetGuidValue();
					break;
				case PrimaryImageColumnPropertyName:
					_primaryImageColumnUId = reader.GetGuidValue();
					break;
				case PrimaryOrderColumnPropertyName:
					_primaryOrderColumnUId = reader.GetGuidValue();
					break;
				case OwnerColumnPropertyName:
					_ownerColumnUId = reader.GetGuidValue();
					break;
				case OwnerAdminUnitColumnPropertyName:
					_ownerAdminUnitColumnUId = reader.GetGuidValue();
					break;
				case MasterRecordColumnPropertyName:
					_masterRecordColumnUId = reader.GetGuidValue();
					break;
				case HierarchyColumnPropertyName:
					_hierarchyColumnUId = reader.GetGuidValue();
					break;
				case CreatedOnColumnPropertyName:
					_createdOnColumnUId = reader.GetGuidValue();
					break;
				case CreatedByColumnPropertyName:
					_createdByColumnUId = reader.GetGuidValue();
					break;
				case ModifiedOnColumnPropertyName:
					_modifiedOnColumnUId = reader.GetGuidValue();
					break;
				case ModifiedByColumnPropertyName:
					_modifiedByColumnUId = reader.GetGuidValue();
					break;
				// Goes through the property setter, so any parent resolved earlier is dropped.
				case ParentSchemaUIdPropertyName:
					ParentSchemaUId = reader.GetGuidValue();
					break;
				// Collections are read between ReadInto and ReadOut, which step into and back out
				// of the nested element.
				case ColumnsPropertyName:
					reader.ReadInto();
					Columns.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case IndexesPropertyName:
					reader.ReadInto();
					Indexes.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case IsTrackChangesInDBPropertyName:
					IsTrackChangesInDB = reader.GetBoolValue();
					break;
				case MethodsPropertyName:
					reader.ReadInto();
					Methods.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case IsDBViewPropertyName:
					IsDBView = reader.GetBoolValue();
					break;
				case EventsPropertyName: {
					reader.ReadInto();
					Events.ReadMetaData(reader);
					reader.ReadOut();
					break;
				}
				case AdministratedByOperationsPropertyName:
					_administratedByOperations = reader.GetBoolValue();
					_isAdministratedByOperationsInitialized = true;
					break;
				case AdministratedByColumnsPropertyName:
					_administratedByColumns = reader.GetBoolValue();
					_isAdministratedByColumnsInitialized = true;
					break;
				case AdministratedByRecordsPropertyName:
					_administratedByRecords = reader.GetBoolValue();
					_isAdministratedByRecordsInitialized = true;
					break;
				case UseDenyRecordRightsPropertyName:
					UseDenyRecordRights = reader.GetBoolValue();
					break;
				case TrackChangesSchemaNamePropertyName:
					_trackChangesSchemaName = reader.GetStringValue();
					break;
				case RightSchemaNamePropertyName:
					_rightSchemaName = reader.GetStringValue();
					break;
				case DesignLocalizationSchemaNamePropertyName:
					_designLocalizationSchemaName = reader.GetStringValue();
					break;
				case UseRecordDeactivationPropertyName:
					UseRecordDeactivation = reader.GetBoolValue();
					break;
				case IsSSPAvailablePropertyName:
					IsSSPAvailable = reader.GetBoolValue();
					break;
			}
		}

		// Runs after all values are read. It fixes IsVirtual as read, resolves each stored UId
		// against the now complete Columns, and loads captions for non-core schemas. Stored
		// localisable values are loaded only for non-runtime schemas.
		protected override void CompleteApplyingMetaDataValues() {
			base.CompleteApplyingMetaDataValues();
			_isIsVirtualInitialized = true;
			PrimaryColumn = Columns.FindByUId(_primaryColumnUId);
			PrimaryDisplayColumn = Columns.FindByUId(_primaryDisplayColumnUId);
			PrimaryImageColumn = Columns.FindByUId(_primaryImageColumnUId);
			PrimaryOrderColumn = Columns.FindByUId(_primaryOrderColumnUId);
			OwnerColumn = Columns.FindByUId(_ownerColumnUId);
			OwnerAdminUnitColumn = Columns.FindByUId(_ownerAdminUnitColumnUId);
			MasterRecordColumn = Columns.FindByUId(_masterRecordColumnUId);
			HierarchyColumn = Columns.FindByUId(_hierarchyColumnUId);
			CreatedOnColumn = Columns.FindByUId(_createdOnColumnUId);
			CreatedByColumn = Columns.FindByUId(_createdByColumnUId);
			ModifiedOnColumn = Columns.FindByUId(_modifiedOnColumnUId);
			ModifiedByColumn = Columns.FindByUId(_modifiedByColumnUId);
			if (!IsCoreSchema) {
				InitializeLocalizableValues();
			}
			if (!IsRuntimeSchema) {
				LoadLocalizableValues();
			}
		}

		// For runtime schemas with both features on, the events process schema is built from its
		// type handle and initialised before assignment. A generated subclass used with generated
		// process classes off gets a plain embedded process schema and a warning in the process
		// log.
		protected override void InitializeEventsProcessSchema() {
			if (GlobalAppSettings.FeatureUseRuntimeEntitySchemaMetadata && GlobalAppSettings.FeatureGenerateEmbeddedProcessSchemaClasses
					&& IsRuntimeSchema) {
				ProcessSchema processSchema = CreateEventsProcessSchemaInstance(ProcessSchemaManager, this);
				processSchema.InitializePrimaryInfo();
				EventsProcessSchema = processSchema;
			} else if (!GlobalAppSettings.FeatureGenerateEmbeddedProcessSchemaClasses && GetType() != typeof(EntitySchema)) {
				CommonProcessUtilities.ProcessLog.Warn("Usage of generated entity schema class detected, if any errors occured try to disable Feature-GenerateEmbeddedProcessSchemaClasses");
				EventsProcessSchema = new EmbeddedProcessSchema(ProcessSchemaManager,this);
			}
		}

		protected override bool GetIsPrefixRequired() {
			return true;
		}

		/// <summary>
		/// Инициализация свойств схемы.
		/// </summary>
		protected virtual void InitializeProperties() {
			// InitializePrimaryInfo calls this first. Subclasses override it to set their own UId
			// and Name before the column hooks run.
			UId = BaseSchemaUId;
			Name = "Entity";
		}

		#region Methods: Protected

		// The Initialize*Column hooks below do nothing in this class; subclasses override them to
		// create columns and set the matching references. They are called from the Columns getter
		// and from InitializePrimaryInfo.
		protected virtual void InitializePrimaryColumn() {

		}


		protected virtual void InitializePrimaryDisplayColumn() {

		}


		protected virtual void InitializePrimaryImageColumn() {

		}

		protected virtual void InitializePrimaryOrderColumn() {

		}

		[Obsolete("7.12.0 | Method is not in use and will be removed in upcoming builds")]
		protected virtual void InitializeOneToOneParentAssociationColumn() {

		}

		protected virtual void InitializeOwnerColumn() {

		}

		protected virtual void InitializeOwnerAdminUnitColumn() {

		}

		protected virtual void InitializeMasterRecordColumn() {

		}

		protected virtual void InitializeHierarchyColumn() {

		}

		protected virtual void InitializeCreatedOnColumn() {

		}

		protected virtual void InitializeCreatedByColumn() {

		}


		protected virtual void InitializeModifiedOnColumn() {

		}


		protected virtual void InitializeModifiedByColumn() {

		}

		// Virtual schemas get no RecordInactive column. Otherwise the column from
		// GetInactiveColumn, when there is one, is added, which creates the lazy collection.
		protected virtual void InitializeInactiveColumn(Lazy<EntitySchemaColumnCollection> columns) {
			if (IsVirtual) {
				return;
			}
			EntitySchemaColumn inactiveColumn = GetInactiveColumn();
			if (inactiveColumn != null) {
				columns.Value.Add(inactiveColumn);
			}
		}

		protected virtual void InitializeColumns() {

		}


		protected virtual void InitializeQueries() {

		}

		protected virtual void InitializeIndexes() {

		}

		protected virtual void InitializeColumnsLocalizableValues() {
			InitializeColumnsLocalizableValues(false);
		}

		// Initialises captions for only the system columns that are set. It serves when the full
		// Columns collection has not been built yet. OwnerAdminUnitColumn is not in this list.
		protected void InitializePredefinedColumnsLocalizableValues(bool resetCachedValues = false) {
			string columnsGroupName = StringUtilities.ConcatIfNotEmpty(new[] { _resourceGroupName, "Columns" }, ".");
			var columns = new EntitySchemaColumn[] {
				PrimaryColumn,
				PrimaryDisplayColumn,
				PrimaryImageColumn,
				PrimaryOrderColumn,
				OwnerColumn,
				HierarchyColumn,
				CreatedOnColumn,
				CreatedByColumn,
				ModifiedOnColumn,
				ModifiedByColumn,
				MasterRecordColumn
			};
			foreach (var column in columns) {
				if (column != null) {
					string groupName = columnsGroupName + '.' + column.Name;
					if (IsCoreSchema) {
						column.InitializeSysLocalizableValues(_resourceManagerName, groupName, resetCachedValues);
					} else {
						column.InitializeLocalizableValues(Storage, _resourceManagerName, groupName, resetCachedValues);
					}
				}
			}
		}

		protected void SetColumnsDefInheritance(Guid schemaUId) {
			foreach (EntitySchemaColumn column in Columns) {
				if (GuidUtilities.IsEmpty(column.CreatedInSchemaUId)) {
					column.CreatedInSchemaUId = schemaUId;
				}
			}
		}

		// After the base values, loads caption and description cultures for every column.
		internal override void LoadLocalizableValues(IEnumerable<CultureInfo> culturesInfo) {
			base.LoadLocalizableValues(culturesInfo);
			foreach (EntitySchemaColumn column in Columns) {
				column.Caption.LoadCultureValues(culturesInfo);
				column.Description.LoadCultureValues(culturesInfo);
			}
		}

		// Builds the select that reads records of this schema. With database-side localisation
		// off, it delegates to CreateSelectWithoutLocalization. Otherwise it builds an
		// EntitySchemaQuery over the non-virtual columns, each aliased by its column value name.
		// columnMap gives the alias under which each value can be read.
		internal virtual Select CreateSelect(UserConnection userConnection, IEnumerable<EntitySchemaColumn> columns,
					bool takeDisplayLookupValues, out EntitySchemaColumnMap columnMap, bool useAdminRights,
					Guid? localizationCultureId = null) {
			if (!GlobalAppSettings.UseLocalizableFetchFromDB) {
				return CreateSelectWithoutLocalization(userConnection, columns, takeDisplayLookupValues, out columnMap, useAdminRights);
			}
			// With admin rights, a schema the user cannot read fails at once with
			// SecurityException.
			if (useAdminRights && !userConnection.DBSecurityEngine.GetIsEntitySchemaReadingAllowed(Name)) {
				throw new System.Security.SecurityException(string.Format(new LocalizableString("DorraVex.Core", "EntitySchema.Exception.NoRightForRead"), Name));
			}
			var entitySchemaQuery = new EntitySchemaQuery(this) {
				UseAdminRights = useAdminRights,
				IgnoreDisplayValues = true,
				UseLocalization = true
			};
			if (localizationCultureId.HasValue && localizationCultureId.Value.IsNotEmpty()) {
				entitySchemaQuery.SetLocalizationCultureId(localizationCultureId.Value);
			}
			columnMap = new EntitySchemaColumnMap();
			foreach (EntitySchemaColumn column in columns.Where(column => !column.IsVirtual)) {
				EntitySchemaQueryColumn entitySchemaQueryColumn = entitySchemaQuery.AddColumn(column.Name);
				string columnValueName = column.ColumnValueName;
				entitySchemaQueryColumn.SetForcedQueryColumnValueAlias(columnValueName);
				// A column the user cannot read is still queried but left out of the map, so
				// callers do not read its value.
				if (GetCanAddColumnToMap(useAdminRights, userConnection, columnValueName)) {
					columnMap.Add(columnValueName, columnValueName);
				}
				// Display values are skipped for the hierarchy column and for lookups whose
				// referenced schema is virtual or has no display column.
				if (takeDisplayLookupValues && (column.IsLookupType) && !IsHierarchyColumn(column)) {
					string refPrimaryDisplayColumnName = GetPrimaryDisplayColumnName(column);
					if (!String.IsNullOrEmpty(refPrimaryDisplayColumnName)) {
						string path = $"{column.Name}.{refPrimaryDisplayColumnName}";
						EntitySchemaQueryColumn entitySchemaQueryDisplayValueColumn = entitySchemaQuery.AddColumn(path);
						string displayValueColumnValueName = column.DisplayColumnValueName;
						// Display aliases may be shortened by GetDisplayColumnAlias; the map links
						// the full display name to the alias actually used.
						columnValueName = GetDisplayColumnAlias(displayValueColumnValueName, columnMap);
						entitySchemaQueryDisplayValueColumn.SetForcedQueryColumnValueAlias(columnValueName);
						columnMap.Add(displayValueColumnValueName, columnValueName);
					}
				}
			}
			return entitySchemaQuery.GetSelectQuery(userConnection);
		}

		// Builds the select by hand from the schema's table, aliased by its own name. Unreadable
		// columns become NULL constants under the same alias and are left out of the map. Each
		// displayed lookup adds a join aliased by the column name to fetch the referenced display
		// column.
		internal virtual Select CreateSelectWithoutLocalization(UserConnection userConnection, IEnumerable<EntitySchemaColumn> columns,
			bool takeDisplayLookupValues, out EntitySchemaColumnMap columnMap, bool useAdminRights) {
			DBSecurityEngine securityEngine = userConnection.DBSecurityEngine;
			if (useAdminRights && !securityEngine.GetIsEntitySchemaReadingAllowed(Name)) {
				throw new System.Security.SecurityException(string.Format(new LocalizableString("DorraVex.Core",
									"EntitySchema.Exception.NoRightForRead"), Name));
			}
			var result = new Select(userConnection).From(Name).As(Name);
			columnMap = new EntitySchemaColumnMap();
			foreach (EntitySchemaColumn column in columns) {
				if (column.IsVirtual) {
					continue;
				}
				EntitySchema mainSchema = this;
				string schemaName = Name;
				string columnValueName = column.ColumnValueName;
				if (!useAdminRights || securityEngine.GetIsEntitySchemaColumnReadingAllowed(schemaName, columnValueName)) {
					result.Column(schemaName, columnValueName).As(columnValueName);
					columnMap.Add(columnValueName, columnValueName);
				} else {
					result.Column(Column.Const(null)).As(columnValueName);
				}
				if (!takeDisplayLookupValues || !column.IsLookupType) {
					continue;
				}
				// The hierarchy column gets no display join.
				if ((mainSchema.HierarchyColumn != null) && column.Name.Equals(mainSchema.HierarchyColumn.Name)) {
					continue;
				}
				EntitySchema refSchema = column.ReferenceSchema;
				if (refSchema == null) {
					throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
						"EntitySchema.Exception.Unspecified.LookupReference"), column.Name);
				}
				if (refSchema.IsVirtual) {
					continue;
				}
				string refSchemaName = refSchema.Name;
				if (string.IsNullOrEmpty(refSchemaName)) {
					throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
												"EntitySchema.Exception.Unspecified.LookupReferenceName"), column.Name);
				}
				string refSchemaPrimaryColumnName = refSchema.GetDBPrimaryColumnName();
				string refSchemaPrimaryDisplayColumnName = refSchema.FindPrimaryDisplayColumnName();
				if (string.IsNullOrEmpty(refSchemaPrimaryDisplayColumnName)) {
					continue;
				}
				if (!useAdminRights || securityEngine.GetIsEntitySchemaReadingAllowed(refSchemaName)) {
					// A left outer join is the default. It becomes an inner join only when the
					// column is required at DB level and the referenced schema is not administered
					// by records.
					JoinType joinType = JoinType.LeftOuter;
					if ((column.RequirementType == EntitySchemaColumnRequirementType.DBLevel) &&
							!securityEngine.GetIsEntitySchemaAdministratedByRecords(refSchemaName)) {
						joinType = JoinType.Inner;
					}
					result.Join(joinType, refSchemaName).As(column.Name).On(column.Name, refSchemaPrimaryColumnName)
						.IsEqual(mainSchema.Name, columnValueName);
					// For a referenced schema administered by records, its read-rights condition
					// is added to the join, so referenced rows the user may not see give no
					// display value.
					if (useAdminRights && securityEngine.GetIsEntitySchemaAdministratedByRecords(refSchemaName)) {
						QueryCondition readRecordCondition = userConnection.GetReadRecordRightConditions(typeof(Join).Name,
								refSchema.Name.Equals(refSchemaName) ? refSchema : refSchema.ParentSchema,  column.Name);
						if (readRecordCondition != null) {
							result.And(readRecordCondition);
						}
					}
				}
				// The display value is selected only when the user may read the referenced display
				// column; otherwise a NULL constant stands in. The map entry is added in both
				// cases.
				columnValueName = GetDisplayColumnAlias(column.DisplayColumnValueName, columnMap);
				if (!useAdminRights || securityEngine.GetIsEntitySchemaColumnReadingAllowed(refSchemaName,
							refSchemaPrimaryDisplayColumnName)) {
					result.Column(column.Name, refSchemaPrimaryDisplayColumnName).As(columnValueName);
				} else {
					result.Column(Column.Const(null)).As(columnValueName);
				}
				columnMap.Add(column.DisplayColumnValueName, columnValueName);
			}
			// Last, the schema's own record read rights are added to the whole select with AND.
			if (useAdminRights && securityEngine.GetIsEntitySchemaAdministratedByRecords(Name)) {
				QueryCondition readRecordCondition = userConnection.GetReadRecordRightConditions(typeof(Select).Name, this, Name);
				if (readRecordCondition != null) {
					result.AddCondition(readRecordCondition, LogicalOperation.And);
				}
			}
			return result;
		}

		#endregion

		#region Methods: Public

		// Copies identity and flags only; see the copy constructor.
		public virtual EntitySchema CloneShallow() {
			return new EntitySchema(this, true);
		}

		// Runtime schemas use the compiled entity factory when runtime metadata is on; otherwise a
		// plain Entity is created. In both cases the entity is tied to this schema.
		public virtual Entity CreateEntity(UserConnection userConnection) {
			Entity result;
			if (GlobalAppSettings.FeatureUseRuntimeEntitySchemaMetadata && IsRuntimeSchema) {
				result = CreateEntityInstance(userConnection);
			} else {
				result = new Entity(userConnection);
			}
			result.Schema = this;
			return result;
		}

		// Builds the INSERT … SELECT that writes one change-log row for the record with the given
		// primary value. The Set calls must follow the column order of GetTrackChangesSelect. The
		// target column for the record is "ChangeTracked" plus the primary column name, for
		// example "ChangeTrackedId" when the primary column is Id.
		public InsertSelect CreateTrackChangesInsertSelect(UserConnection userConnection, object primaryColumnValue, EntityChangeType changeType) {
			string primaryColumnName = GetPrimaryColumnName();
			string trackChangesSchemaName = GetTrackChangesInDBSchemaName();
			var result = new InsertSelect(userConnection)
				.Into(trackChangesSchemaName)
				.Set("Id").Set("ChangeTrackedOn").Set("ChangeTrackedById").Set("ChangeTracked" + primaryColumnName)
				.Set("ChangeTypeId");
			EntitySchemaColumn primaryColumn = Columns.GetByName(primaryColumnName);
			string primaryDisplayColumnName = FindPrimaryDisplayColumnName();
			var primaryValueParameter = new QueryParameter(primaryColumnName, primaryColumnValue, primaryColumn.DataValueType);
			foreach (EntitySchemaColumn column in Columns) {
				if (column.IsTrackChangesInDB
						&& column.Name != primaryColumnName
						&& column.Name != primaryDisplayColumnName && !CanNotColumnTrackChanges(userConnection, column)) {
					result.Set(column.Name);
				}
			}
			// The select must be built after the tracked columns are listed, and with the same
			// filter, so that the values match the target columns one to one.
			Select select = GetTrackChangesSelect(userConnection, primaryValueParameter, changeType, primaryColumnName,
				primaryDisplayColumnName);
			result.FromSelect(select);
			if (!string.IsNullOrWhiteSpace(primaryDisplayColumnName)) {
				result.Set(primaryDisplayColumnName);
			}
			// ClientIP is the last target, so its parameter is appended to the end of the select
			// object that the insert already references.
			result.Set("ClientIP");
			select.Column(Column.Parameter(userConnection.CurrentUser.ClientIP));
			return result;
		}

		// These public overloads read all Columns by default and always apply admin rights.
		public virtual Select CreateSelect(UserConnection userConnection, bool takeDisplayLookupValues) {
			EntitySchemaColumnMap columnMap;
			return CreateSelect(userConnection, Columns, takeDisplayLookupValues, out columnMap);
		}

		public virtual Select CreateSelect(UserConnection userConnection, bool takeDisplayLookupValues, out EntitySchemaColumnMap columnMap) {
			return CreateSelect(userConnection, Columns, takeDisplayLookupValues, out columnMap);
		}

		public virtual Select CreateSelect(UserConnection userConnection, IEnumerable<EntitySchemaColumn> columns,
					bool takeDisplayLookupValues) {
			EntitySchemaColumnMap columnMap;
			return CreateSelect(userConnection, columns, takeDisplayLookupValues, out columnMap);
		}

		public virtual Select CreateSelect(UserConnection userConnection, IEnumerable<EntitySchemaColumn> columns,
					bool takeDisplayLookupValues, out EntitySchemaColumnMap columnMap) {
			return CreateSelect(userConnection, columns, takeDisplayLookupValues, out columnMap, true);
		}

		// Selects every non-virtual column with rights always applied: unreadable columns become
		// NULL constants, and record read conditions are added when the schema is administered by
		// records. No display values are fetched.
		public virtual Select CreateGeneralSelect(UserConnection userConnection) {
			DBSecurityEngine securityEngine = userConnection.DBSecurityEngine;
			if (!securityEngine.GetIsEntitySchemaReadingAllowed(Name)) {
				throw new System.Security.SecurityException(string.Format(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.NoRightForRead"), Name));
			}
			var result = new Select(userConnection).From(Name).As(Name);
			foreach (EntitySchemaColumn column in Columns) {
				if (column.IsVirtual) {
					continue;
				}
				string columnValueName = column.ColumnValueName;
				if (securityEngine.GetIsEntitySchemaColumnReadingAllowed(Name, columnValueName)) {
					result.Column(Name, columnValueName).As(columnValueName);
				} else {
					result.Column(Column.Const(null)).As(columnValueName);
				}
			}
			if (securityEngine.GetIsEntitySchemaAdministratedByRecords(Name)) {
				QueryCondition readRecordCondition = userConnection.GetReadRecordRightConditions(typeof(Select).Name, this, Name);
				if (readRecordCondition != null) {
					result.AddCondition(readRecordCondition, LogicalOperation.And);
				}
			}
			return result;
		}


		// Resolves a path of column UIds. Each intermediate segment is either a lookup column UId,
		// which moves to the referenced schema, or a [SchemaUId:ColumnUId…] back reference, which
		// moves to that schema. The last segment names the column. Empty input, a missing column,
		// a non-lookup step or a lookup without a reference give null. Only dotted paths are
		// cached.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ByPath",
			Justification = "Соответствует спецификации")]
		public virtual EntitySchemaColumn FindSchemaColumnByMetaPath(string columnMetaPath) {
			if (string.IsNullOrEmpty(columnMetaPath)) {
				return null;
			}
			if (!columnMetaPath.Contains('.')) {
				return Columns.FindByUId(new Guid(columnMetaPath));
			}
			EntitySchemaColumn result = _columnsByMetaPathCache.Find(columnMetaPath);
			if (result != null) {
				return result;
			}
			string[] columnUIds = columnMetaPath.Split(new[] { '.' });
			EntitySchema currentSchema = this;
			int lastIndex = columnUIds.Length - 1;
			for (int i = 0; i < lastIndex; i++) {
				string columnUId = columnUIds[i];
				System.Text.RegularExpressions.Match match = RegexColumnNameParser.Match(columnUId);
				if (match.Success) {
					currentSchema = EntitySchemaManager.GetInstanceByUId(new Guid(match.Groups["TableName"].Value));
				} else {
					EntitySchemaColumn column = currentSchema.Columns.FindByUId(new Guid(columnUId));
					if (column == null) {
						return null;
					}
					if (!column.IsLookupType) {
						return null;
					}
					currentSchema = column.ReferenceSchema;
					if (currentSchema == null) {
						return null;
					}
				}
			}
			// The final column is resolved inside the cache's factory; currentSchema is the schema
			// reached by the walk.
			return _columnsByMetaPathCache.FindAndAdd(columnMetaPath, () => currentSchema.Columns.FindByUId(new Guid(columnUIds[lastIndex])));
		}

		// Same walk as FindSchemaColumnByMetaPath, but it throws: empty input, a non-lookup step
		// and a missing reference schema raise exceptions, and columns are fetched with GetByUId.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ByPath",
			Justification = "Соответствует спецификации")]
		public virtual EntitySchemaColumn GetSchemaColumnByMetaPath(string columnMetaPath) {
			if (string.IsNullOrEmpty(columnMetaPath)) {
				throw new ArgumentNullOrEmptyException("columnMetaPath");
			}
			if (!columnMetaPath.Contains('.')) {
				return Columns.GetByUId(new Guid(columnMetaPath));
			}
			EntitySchemaColumn result = _columnsByMetaPathCache.Find(columnMetaPath);
			if (result != null) {
				return result;
			}
			string[] columnUIds = columnMetaPath.Split(new[] { '.' });
			EntitySchema currentSchema = this;
			int lastIndex = columnUIds.Length - 1;
			for (int i = 0; i < lastIndex; i++) {
				string columnUId = columnUIds[i];
				System.Text.RegularExpressions.Match match = RegexColumnNameParser.Match(columnUId);
				if (match.Success) {
					currentSchema = EntitySchemaManager.GetInstanceByUId(new Guid(match.Groups["TableName"].Value));
				} else {
					EntitySchemaColumn column = currentSchema.Columns.GetByUId(new Guid(columnUId));
					if (!column.IsLookupType) {
						throw new InvalidTypeCastException(new LocalizableString("DorraVex.Core",
																		   "Common.Exception.ColumnMustHaveLookupType"));
					}
					if (column.IsLookupType) {
						currentSchema = column.ReferenceSchema;
						if (currentSchema == null) {
							throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
								"EntitySchemaColumn.Exception.ReferenceSchemaEmpty"), column.Caption);
						}
					}
				}
			}
			return _columnsByMetaPathCache.FindAndAdd(columnMetaPath, () =>
				currentSchema.Columns.GetByUId(new Guid(columnUIds[lastIndex])));
		}

		// Resolves a name path such as "Account.Owner.Name" by following lookup columns. A
		// [Table:Column] segment switches to the named schema. Empty input throws, a missing
		// intermediate column gives null, and a non-lookup intermediate column or a lookup without
		// a reference throws. Only dotted paths are cached.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ByPath",
			Justification = "Соответствует спецификации")]
		public virtual EntitySchemaColumn FindSchemaColumnByPath(string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException("columnPath");
			}
			if (!columnPath.Contains('.')) {
				return Columns.FindByName(columnPath);
			}
			EntitySchemaColumn result = _columnsByPathCache.Find(columnPath);
			if (result != null) {
				return result;
			}
			string[] columnNames = columnPath.Split(new[] { '.' });
			EntitySchema currentSchema = this;
			int lastIndex = columnNames.Length - 1;
			for (int i = 0; i < lastIndex; i++) {
				string columnName = columnNames[i];
				System.Text.RegularExpressions.Match match = RegexColumnNameParser.Match(columnName);
				if (match.Success) {
					currentSchema = EntitySchemaManager.GetInstanceByName(match.Groups["TableName"].Value);
				} else {
					EntitySchemaColumn column = currentSchema.Columns.FindByName(columnName);
					if (column == null) {
						return null;
					}
					if (!column.IsLookupType) {
						throw new InvalidTypeCastException(new LocalizableString("DorraVex.Core",
																		   "Common.Exception.ColumnMustHaveLookupType"));
					}
					currentSchema = column.ReferenceSchema;
					if (currentSchema == null) {
						throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
							"EntitySchemaColumn.Exception.ReferenceSchemaEmpty"), column.Caption);
					}
				}
			}
			return _columnsByPathCache.FindAndAdd(columnPath, () => currentSchema.Columns.FindByName(columnNames[lastIndex]));
		}

		// Same lookup, but a path that resolves to nothing raises ItemNotFoundException with the
		// path and the schema name.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ByPath",
			Justification = "Соответствует спецификации")]
		public virtual EntitySchemaColumn GetSchemaColumnByPath(string columnPath) {
			EntitySchemaColumn column = FindSchemaColumnByPath(columnPath);
			if (column != null) {
				return column;
			}
			throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
				"MetaItemCollection.Exception.ColumnByPathNotFound.Name"), columnPath, Name);
		}


		public EntitySchemaColumn GetDBPrimaryColumn() {
			if (PrimaryColumn == null) {
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.Unspecified.PrimaryColumn"), Name);
			}
			return PrimaryColumn;
		}

		// Same as GetDBPrimaryColumnName: it throws when there is no primary column or it has no
		// name.
		public string GetPrimaryColumnName() {
			return GetDBPrimaryColumnName();
		}

		public string GetDBPrimaryColumnName() {
			if (PrimaryColumn == null) {
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.Unspecified.PrimaryColumn"), Name);
			}
			string result = PrimaryColumn.Name;
			if (string.IsNullOrEmpty(result)) {
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.Unspecified.PrimaryColumnName"), Name);
			}
			return result;
		}

		public EntitySchemaColumn GetPrimaryDisplayColumn() {
			if (PrimaryDisplayColumn == null) {
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.Unspecified.PrimaryDisplayColumn"), Name);
			}
			return PrimaryDisplayColumn;
		}

		// Non-throwing form: returns null when no display column is set.
		public string FindPrimaryDisplayColumnName() {
			if (PrimaryDisplayColumn != null) {
				return PrimaryDisplayColumn.Name;
			}
			return null;
		}

		public string GetPrimaryDisplayColumnName() {
			if (PrimaryDisplayColumn == null) {
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.Unspecified.PrimaryDisplayColumn"), Name);
			}
			string result = PrimaryDisplayColumn.Name;
			if (string.IsNullOrEmpty(result)) {
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.Unspecified.DisplayColumnName"), Name);
			}
			return result;
		}

		// Maps each column value name to itself, and for lookups also the display name and, when
		// the referenced schema has one, the image column name.
		[DorraVexObsolete("Метод устарел и будет удален")]
		public EntitySchemaColumnMap CreateColumnMap(bool takeDisplayValues) {
			var columnMap = new EntitySchemaColumnMap();
			foreach (EntitySchemaColumn column in Columns) {
				columnMap.Add(column.ColumnValueName, column.ColumnValueName);
				if ((takeDisplayValues) && (column.DataValueType is LookupDataValueType)) {
					columnMap.Add(column.DisplayColumnValueName, column.DisplayColumnValueName);
					if (column.ReferenceSchema.PrimaryImageColumn != null) {
						columnMap.Add(column.PrimaryImageColumnValueName, column.PrimaryImageColumnValueName);
					}
				}
			}
			return columnMap;
		}

		// The result is always a one-element array holding columnPath as given. The loop only
		// walks the segments, removing join symbols before looking up each plain column with
		// GetByName, and moves to referenced schemas.
		public string[] GetMultiLookupPathParts(string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException("columnPath");
			}
			if (!columnPath.Contains('.')) {
				return new[] { columnPath };
			}
			var sb = new System.Text.StringBuilder(128);
			string[] columnNames = columnPath.Split(new[] { '.' });
			EntitySchema currentSchema = this;
			int lastIndex = columnNames.Length - 1;
			for (int i = 0; i < lastIndex; i++) {
				string columnName = columnNames[i];
				System.Text.RegularExpressions.Match match = RegexColumnNameParser.Match(columnName);
				if (match.Success) {
					currentSchema = EntitySchemaManager.GetInstanceByName(match.Groups["TableName"].Value);
					sb.Append(columnName).Append(".");
				} else {
					string colName = EntitySchemaQuery.RegexJoinSymbols.Replace(columnName, string.Empty);
					EntitySchemaColumn column = currentSchema.Columns.GetByName(colName);
					if (column.IsLookupType) {
						currentSchema = column.ReferenceSchema;
					}
				}
			}
			return new[] { columnPath };
		}

		// Builds the path leading back from the last schema reached to this schema by inserting
		// each step at the front. For "Account.Owner.Name" on a schema whose primary column is Id,
		// the first step inserts "Id". The second inserts "." and then "[Account:Owner]", giving
		// "[Account:Owner].Id". A path without a dot gives the primary column name.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ByPath",
			Justification = "Соответствует спецификации")]
		public string GetSchemaColumnReversePathByPath(string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException("columnPath");
			}
			if (!columnPath.Contains('.')) {
				return GetPrimaryColumnName();
			}
			var sb = new System.Text.StringBuilder();
			string[] columnNames = columnPath.Split(new[] { '.' });
			EntitySchema currentSchema = this;
			int lastIndex = columnNames.Length - 1;
			for (int i = 0; i < lastIndex; i++) {
				if (i > 0) {
					sb.Insert(0, ".");
				}
				string columnName = columnNames[i];
				System.Text.RegularExpressions.Match match = RegexColumnNameParser.Match(columnName);
				if (match.Success) {
					var byEntitySchema = EntitySchemaManager.GetInstanceByName(match.Groups["TableName"].Value);
					var calumnName = match.Groups["ColumnName"].Value;
					// When a back-reference segment names a lookup column, that name is enough for
					// the reverse step. Otherwise a bracketed step is rebuilt with the current
					// schema, its primary column (or the one given in the segment) and the column;
					// on the first step only the column name is appended.
					if (byEntitySchema.Columns.GetByName(calumnName).IsLookupType) {
						sb.Insert(0, calumnName);
					} else {
						var PrimaryColumnName = match.Groups["PrimaryColumnName"].Value;
						if (string.IsNullOrEmpty(PrimaryColumnName)) {
							PrimaryColumnName = currentSchema.GetDBPrimaryColumnName();
						}
						if (i == 0) {
							sb.Append(calumnName);
						}
						else {
							sb.Insert(0, "[" + currentSchema.Name + ":" + PrimaryColumnName + ":" + calumnName + "]");
						}
					}
					currentSchema = byEntitySchema;
				} else {
					EntitySchemaColumn column = currentSchema.Columns.GetByName(columnName);
					if (!column.IsLookupType) {
						throw new InvalidTypeCastException(new LocalizableString("DorraVex.Core",
																		   "Common.Exception.ColumnMustHaveLookupType"));
					}
					if (i == 0) {
						sb.Insert(0, currentSchema.GetDBPrimaryColumnName());
					} else {
						sb.Insert(0, "[" + currentSchema.Name + ":" + columnName + "]");
					}
					if (column.IsLookupType) {
						currentSchema = column.ReferenceSchema;
						if (currentSchema == null) {
							throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
								"EntitySchemaColumn.Exception.ReferenceSchemaEmpty"), column.Caption);
						}
					}
				}
			}
			return sb.ToString();
		}

		// Returns the column of this schema that the first step of the path starts from. For a
		// plain path like "Account.Name" that is "Account". For "[Activity:Contact:Owner].Title"
		// it is the column named, or value-named, Owner. Without a third part it is the primary
		// column, as it is for a path without a dot.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ByPath",
			Justification = "Соответствует спецификации")]
		public string GetFirstSchemaColumnNameByPath(string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException("columnPath");
			}
			if (!columnPath.Contains('.')) {
				return GetDBPrimaryColumnName();
			}
			string columnName = columnPath.Split(new[] { '.' })[0];
			System.Text.RegularExpressions.Match match = RegexColumnNameParser.Match(columnName);
			if (!match.Success) {
				return columnName;
			}
			var primaryColumnName = match.Groups["PrimaryColumnName"].Value;
			if (string.IsNullOrEmpty(primaryColumnName)) {
				return GetDBPrimaryColumnName();
			}
			return (Columns.FindByName(primaryColumnName) ?? Columns.GetByColumnValueName(primaryColumnName)).Name;
		}

		// Builds a localised caption such as "Account.Owner.Full name" from the captions along the
		// path, joined by delimiter in every culture. A plain column is looked up by value name
		// first, then by name, and is not cached. Back-reference segments use the back-reference
		// caption template.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ByPath",
			Justification = "Соответствует спецификации")]
		public LocalizableString GetSchemaColumnFullCaptionByPath(string columnPath, string delimiter = ".") {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException("columnPath");
			}
			// A cached caption is returned even if delimiter differs from the one used when it was
			// built, because the cache key is the path alone.
			var result = _fullCaptions.Find(columnPath);
			if (result != null) {
				return result;
			}
			if (!columnPath.Contains('.') && !columnPath.Contains(':')) {
				EntitySchemaColumn column = Columns.FindByColumnValueName(columnPath);
				return column?.Caption ?? Columns.GetByName(columnPath).Caption;
			}
			string[] columnNames = columnPath.Split(new[] { '.' });
			EntitySchema currentSchema = this;
			int lastIndex = columnNames.Length - 1;
			var localizedNames = new List<LocalizableString>();
			var localizableDelimiter = new LocalizableString();
			// The delimiter is wrapped in a LocalizableString with the same text in every culture,
			// so it joins the per-culture parts like any other caption.
			foreach (CultureInfo culture in GeneralResourceStorage.Cultures) {
				localizableDelimiter.SetCultureValue(culture, delimiter);
			}
			for (int i = 0; i < lastIndex; i++) {
				string columnName = columnNames[i];
				System.Text.RegularExpressions.Match match = RegexColumnNameParser.Match(columnName);
				if (match.Success) {
					currentSchema = EntitySchemaManager.GetInstanceByName(match.Groups["TableName"].Value);
					BuildBackReferenceColumnCaption(localizedNames, currentSchema, match.Groups["ColumnName"].Value);
					localizedNames.Add(localizableDelimiter);
				} else {
					EntitySchemaColumn column = currentSchema.Columns.GetByName(columnNames[i]);
					if (!column.IsLookupType) {
						throw new InvalidTypeCastException(new LocalizableString("DorraVex.Core",
							"Common.Exception.ColumnMustHaveLookupType"));
					}
					currentSchema = column.ReferenceSchema;
					if (currentSchema == null) {
						throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
							"EntitySchemaColumn.Exception.ReferenceSchemaEmpty"), column.Caption);
					}
					localizedNames.Add(column.Caption);
					localizedNames.Add(localizableDelimiter);
				}
			}
			string columnValueName = columnNames[lastIndex];
			EntitySchemaColumn schemaColumn = currentSchema.Columns.FindByName(columnValueName) ??
				currentSchema.Columns.GetByColumnValueName(columnNames[lastIndex]);
			localizedNames.Add(schemaColumn.Caption);
			result = new LocalizableString();
			foreach (CultureInfo culture in GeneralResourceStorage.Cultures) {
				var fullCaption = new System.Text.StringBuilder();
				foreach (LocalizableString realocalizableName in localizedNames) {
					fullCaption.Append(realocalizableName.GetCultureValueWithFallback(culture) ?? String.Empty);
				}
				result.SetCultureValue(culture, fullCaption.ToString());
			}
			return _fullCaptions.FindAndAdd(columnPath, () => result);
		}

		// Converts a name path into a UId path. A leading comparison marker is kept: ">=Amount"
		// gives ">=" followed by that column's UId. Back references become [SchemaUId:ColumnUId]
		// or [SchemaUId:ColumnUId:PrimaryColumnUId]. Non-lookup intermediate columns and lookups
		// without a reference throw.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ByPath",
			Justification = "Соответствует спецификации")]
		public string GetSchemaColumnMetaPathByPath(string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException("columnPath");
			}
			var result = _columnsPathByMetaPathCache.Find(columnPath);
			if (result != null) {
				return result;
			}
			var columnPathBuilder = new System.Text.StringBuilder(128);
			// A single-segment path is returned without being cached.
			if (!columnPath.Contains('.')) {
				columnPath = ProcessSchemaColumnPathReservedCharacters(columnPathBuilder, columnPath);
				EntitySchemaColumn column = Columns.FindByName(columnPath) ?? Columns.GetByColumnValueName(columnPath);
				columnPathBuilder.Append(column.UId.ToString());
				return columnPathBuilder.ToString();
			}
			string[] columnNames = columnPath.Split(new[] { '.' });
			EntitySchema currentSchema = this;
			int lastIndex = columnNames.Length - 1;
			for (int i = 0; i < lastIndex; i++) {
				columnPathBuilder.AppendIfNotEmpty(".");
				string columnName = ProcessSchemaColumnPathReservedCharacters(columnPathBuilder, columnNames[i]);
				System.Text.RegularExpressions.Match match = RegexColumnNameParser.Match(columnName);
				if (match.Success) {
					GroupCollection groupCollect = match.Groups;
					// In a back reference, the optional third part names a column of the schema
					// being left (byEntitySchema), not of the schema entered.
					var byEntitySchema = currentSchema;
					currentSchema = EntitySchemaManager.GetInstanceByName(groupCollect["TableName"].Value);
					columnPathBuilder.Append("[");
					columnPathBuilder.Append(currentSchema.UId.ToString());
					columnPathBuilder.Append(":");
					columnName = groupCollect["ColumnName"].Value;
					EntitySchemaColumn column = currentSchema.Columns.GetByName(columnName);
					columnPathBuilder.Append(column.UId.ToString());
					string primaryColumnName = groupCollect["PrimaryColumnName"].Value;
					if (!string.IsNullOrEmpty(primaryColumnName)) {
						columnPathBuilder.Append(":");
						columnPathBuilder.Append((byEntitySchema.Columns.FindByName(primaryColumnName) ??
							byEntitySchema.Columns.GetByColumnValueName(primaryColumnName)).UId.ToString());
					}
					columnPathBuilder.Append("]");
				} else {
					EntitySchemaColumn column = currentSchema.Columns.GetByName(columnName);
					if (!column.IsLookupType) {
						throw new InvalidTypeCastException(new LocalizableString("DorraVex.Core",
							"Common.Exception.ColumnMustHaveLookupType"));
					}
					currentSchema = column.ReferenceSchema;
					if (currentSchema == null) {
						throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
							"EntitySchemaColumn.Exception.ReferenceSchemaEmpty"), column.Caption);
					}
					columnPathBuilder.Append(column.UId.ToString());
				}
			}
			columnPathBuilder.AppendIfNotEmpty(".");
			string lastColumnName = ProcessSchemaColumnPathReservedCharacters(columnPathBuilder, columnNames[lastIndex]);
			EntitySchemaColumn lastColumn = currentSchema.Columns.FindByName(lastColumnName) ??
				currentSchema.Columns.GetByColumnValueName(lastColumnName);
			columnPathBuilder.Append(lastColumn.UId.ToString());
			return _columnsPathByMetaPathCache.FindAndAdd(columnPath, columnPathBuilder.ToString);
		}

		// Reverse of GetSchemaColumnMetaPathByPath: rebuilds names from UIds, keeping any
		// comparison marker in front. A column UId that is not found gives null. A non-lookup
		// intermediate column, or a lookup without a reference, throws.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ByPath",
			Justification = "Соответствует спецификации")]
		public string FindSchemaColumnPathByMetaPath(string columnMetaPath) {
			if (string.IsNullOrEmpty(columnMetaPath)) {
				return null;
			}
			string result = _columnsPathByMetaPathCache.Find(columnMetaPath);
			if (result != null) {
				return result;
			}
			EntitySchemaColumn column = null;
			var columnPathBuilder = new System.Text.StringBuilder(128);
			if (!columnMetaPath.Contains('.')) {
				columnMetaPath = ProcessSchemaColumnPathReservedCharacters(columnPathBuilder, columnMetaPath);
				column = Columns.FindByUId(new Guid(columnMetaPath));
				if (column != null) {
					return columnPathBuilder.Append(column.Name).ToString();
				}
				return null;
			}
			string[] columnUIds = columnMetaPath.Split(new[] { '.' });
			EntitySchema currentSchema = this;
			int lastIndex = columnUIds.Length - 1;
			for (int i = 0; i < lastIndex; i++) {
				columnPathBuilder.AppendIfNotEmpty(".");
				string columnUId = columnUIds[i];
				System.Text.RegularExpressions.Match match = RegexColumnNameParser.Match(columnUId);
				if (match.Success) {
					GroupCollection groupCollect = match.Groups;
					var byEntitySchema = currentSchema;
					currentSchema = EntitySchemaManager.GetInstanceByUId(new Guid(groupCollect["TableName"].Value));
					columnPathBuilder.Append("[");
					columnPathBuilder.Append(currentSchema.Name);
					columnPathBuilder.Append(":");
					column = currentSchema.Columns.FindByUId(new Guid(groupCollect["ColumnName"].Value));
					if (column == null) {
						return null;
					}
					columnPathBuilder.Append(column.Name);
					string primaryColumnUId = groupCollect["PrimaryColumnName"].Value;
					if (!string.IsNullOrEmpty(primaryColumnUId)) {
						columnPathBuilder.Append(":");
						column = byEntitySchema.Columns.GetByUId(new Guid(primaryColumnUId));
						if (column == null) {
							return null;
						}
						columnPathBuilder.Append(column.Name);
					}
					columnPathBuilder.Append("]");
				} else {
					column = currentSchema.Columns.FindByUId(new Guid(columnUId));
					if (column == null) {
						return null;
					}
					if (!column.IsLookupType) {
						throw new InvalidTypeCastException(new LocalizableString("DorraVex.Core",
							"Common.Exception.ColumnMustHaveLookupType"));
					}
					currentSchema = column.ReferenceSchema;
					if (currentSchema == null) {
						throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
							"EntitySchemaColumn.Exception.ReferenceSchemaEmpty"), column.Caption);
					}
					columnPathBuilder.Append(column.Name);
				}
			}
			columnPathBuilder.AppendIfNotEmpty(".");
			column = currentSchema.Columns.FindByUId(new Guid(columnUIds[lastIndex]));
			if (column == null) {
				return null;
			}
			columnPathBuilder.Append(column.Name);
			return _columnsPathByMetaPathCache.FindAndAdd(columnMetaPath, columnPathBuilder.ToString);
		}

		// Throwing form of FindSchemaColumnPathByMetaPath: every column is fetched with GetByUId,
		// and an empty path raises ArgumentNullOrEmptyException.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ByPath",
			Justification = "Соответствует спецификации")]
		public string GetSchemaColumnPathByMetaPath(string columnMetaPath) {
			if (string.IsNullOrEmpty(columnMetaPath)) {
				throw new ArgumentNullOrEmptyException("columnPath");
			}
			string result = _columnsPathByMetaPathCache.Find(columnMetaPath);
			if (result != null) {
				return result;
			}
			var columnPathBuilder = new System.Text.StringBuilder(128);
			if (!columnMetaPath.Contains('.')) {
				columnMetaPath = ProcessSchemaColumnPathReservedCharacters(columnPathBuilder, columnMetaPath);
				EntitySchemaColumn column1 = Columns.GetByUId(new Guid(columnMetaPath));
				return columnPathBuilder.Append(column1.Name).ToString();
			}
			string[] columnUIds = columnMetaPath.Split(new[] { '.' });
			EntitySchema currentSchema = this;
			int lastIndex = columnUIds.Length - 1;
			for (int i = 0; i < lastIndex; i++) {
				columnPathBuilder.AppendIfNotEmpty(".");
				string columnUId = columnUIds[i];
				System.Text.RegularExpressions.Match match = RegexColumnNameParser.Match(columnUId);
				if (match.Success) {
					GroupCollection groupCollect = match.Groups;
					var byEntitySchema = currentSchema;
					currentSchema = EntitySchemaManager.GetInstanceByUId(new Guid(groupCollect["TableName"].Value));
					columnPathBuilder.Append("[");
					columnPathBuilder.Append(currentSchema.Name);
					columnPathBuilder.Append(":");
					columnPathBuilder.Append(currentSchema.Columns.GetByUId(new Guid(groupCollect["ColumnName"].Value)).Name);
					string primaryColumnUId = groupCollect["PrimaryColumnName"].Value;
					if (!string.IsNullOrEmpty(primaryColumnUId)) {
						columnPathBuilder.Append(":");
						columnPathBuilder.Append(byEntitySchema.Columns.GetByUId(new Guid(primaryColumnUId)).Name);
					}
					columnPathBuilder.Append("]");
				} else {
					EntitySchemaColumn column = currentSchema.Columns.GetByUId(new Guid(columnUIds[i]));
					if (!column.IsLookupType) {
						throw new InvalidTypeCastException(new LocalizableString("DorraVex.Core",
							"Common.Exception.ColumnMustHaveLookupType"));
					}
					currentSchema = column.ReferenceSchema;
					if (currentSchema == null) {
						throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
							"EntitySchemaColumn.Exception.ReferenceSchemaEmpty"), column.Caption);
					}
					columnPathBuilder.Append(column.Name);
				}
			}
			columnPathBuilder.AppendIfNotEmpty(".");
			columnPathBuilder.Append(currentSchema.Columns.GetByUId(new Guid(columnUIds[lastIndex])).Name);
			return _columnsPathByMetaPathCache.FindAndAdd(columnMetaPath, columnPathBuilder.ToString);
		}

		// Adds a column of the named data value type with a new UId; the name is left for the
		// caller to set.
		public EntitySchemaColumn AddColumn(string typeName) {
			var column = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName(typeName)) {
				UId = Guid.NewGuid()
			};
			Columns.Add(column);
			return column;
		}

		public EntitySchemaColumn AddColumn(string typeName, string name) {
			return AddColumn(typeName, name, Guid.NewGuid());
		}

		public EntitySchemaColumn AddColumn(string typeName, string name, Guid uid) {
			var column = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName(typeName)) {
				Name = name,
				UId = uid
			};
			Columns.Add(column);
			return column;
		}

		public EntitySchemaColumn AddColumn(string typeName, string name, Guid uid,
				EntitySchemaColumnRequirementType requirementType) {
			EntitySchemaColumn column = AddColumn(typeName, name, uid);
			column.RequirementType = requirementType;
			return column;
		}

		public EntitySchemaColumn AddLookupColumn(string referenceSchemaName, string name) {
			return AddLookupColumn(referenceSchemaName, name, Guid.NewGuid());
		}

		// The referenced schema comes from the system entity schema manager, unlike
		// AddLookupColumn, which uses this schema's own manager.
		public EntitySchemaColumn AddSystemLookupColumn(string referenceSchemaName, string name) {
			EntitySchemaColumn column = AddColumn("Lookup", name);
			column.ReferenceSchema = SystemEntitySchemaManager.GetInstanceByName(referenceSchemaName);
			return column;
		}

		public EntitySchemaColumn AddLookupColumn(string referenceSchemaName, string name, Guid uid) {
			EntitySchemaColumn column = AddColumn("Lookup", name, uid);
			column.ReferenceSchema = EntitySchemaManager.GetInstanceByName(referenceSchemaName);
			return column;
		}

		public EntitySchemaColumn AddLookupColumn(string referenceSchemaName, string name, Guid uid,
				EntitySchemaColumnRequirementType requirementType) {
			var column = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchema = EntitySchemaManager.GetInstanceByName(referenceSchemaName),
				Name = name,
				UId = uid,
				RequirementType = requirementType
			};
			Columns.Add(column);
			return column;
		}

		// Rebuilds this schema from a parent. It copies Kind and the parent link, and when
		// extending also the name, caption and IsVirtual. Inherited columns are replaced by fresh
		// copies of the parent's columns, and system-column references and indexes are re-pointed
		// to them. Rights flags, derived names and deactivation are copied, and the events process
		// is linked. It always returns true.
		public bool AssignParentSchema(EntitySchema parentSchema) {
			IsCreatedInSchemaUIdInitialized = false;
			Kind = parentSchema.Kind;
			ParentSchemaUId = parentSchema.UId;
			ParentSchema = parentSchema;
			if (ExtendParent) {
				Name = parentSchema.Name;
				Caption = parentSchema.Caption;
				IsVirtual = parentSchema.IsVirtual;
			}
			RemoveInheritedColumns();
			// Parent columns are inserted from index 0 in the parent's order, so they come before
			// this schema's own columns. They are copies detached from the parent's collection.
			for (int i = 0; i < parentSchema.Columns.Count; i++) {
				EntitySchemaColumn parentSchemaColumn = parentSchema.Columns[i];
				var column = new EntitySchemaColumn(parentSchemaColumn) {
					ParentMetaSchema = null
				};
				if (ExtendParent) {
					column.IsTrackChangesInDB = parentSchemaColumn.IsTrackChangesInDB;
				}
				Columns.Insert(i, column);
			}
			// Must follow the column copy, because it finds each system column by UId in this
			// schema's Columns.
			AssignSystemColumns(parentSchema);
			AssignSourceIndexes(parentSchema);
			IsDBView = parentSchema.IsDBView;
			AutoInitializeColumns = parentSchema.AutoInitializeColumns;
			// Reading the parent's properties may compute them from its workspace lists; the
			// parent's initialised flags are copied as they are.
			_administratedByOperations = parentSchema.AdministratedByOperations;
			_isAdministratedByOperationsInitialized = parentSchema._isAdministratedByOperationsInitialized;
			_administratedByColumns = parentSchema.AdministratedByColumns;
			_isAdministratedByColumnsInitialized = parentSchema._isAdministratedByColumnsInitialized;
			_administratedByRecords = parentSchema.AdministratedByRecords;
			_isAdministratedByRecordsInitialized = parentSchema._isAdministratedByRecordsInitialized;
			_rightSchemaName = parentSchema.RightSchemaName;
			_trackChangesSchemaName = parentSchema.TrackChangesSchemaName;
			_designLocalizationSchemaName = parentSchema.DesignLocalizationSchemaName;
			UseRecordDeactivation = parentSchema.UseRecordDeactivation;
			// The schema is marked initialised before its events process is linked.
			IsInitialized = true;
			AssignEventsProcessSchema(parentSchema);
			return true;
		}

		/// <summary>
		/// Проверка правил генерации имен схемы, колонок и индексов.
		/// </summary>
		/// <exception cref="InvalidNameException">
		/// Системное ограничение на имя схемы MS SQL Server или
		/// ошибка в соглашении о именовании на наличие префиксов.
		/// </exception>
		public void ValidateNames(bool validatePrefixes = true) {
			// Checks the naming rules. A schema that does not extend its parent needs the prefix,
			// and its name must fit within MaxNameLength minus the reservation for derived names.
			// Then come the derived schema names, each column's prefix, characters and lengths,
			// and each index name length. The first violation raises InvalidNameException.
			if (validatePrefixes && !ExtendParent && !GetIsNamePrefixValid(Name)) {
				string errorMessage = string.Format(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.InvalidSchemaNamePrefix"), Name, Caption,
					SystemUserConnection.SchemaNamePrefix);
				throw new InvalidNameException(errorMessage);
			}
			// The full 8-character reservation is forced when a rights or change-log table will
			// take a default name. With a MaxNameLength of 30, the schema name may then have at
			// most 22 characters.
			int reduceSystemNameAdditionalLength = ReduceSystemNameAdditionalLength;
			if ((AdministratedByRecords && string.IsNullOrEmpty(RightSchemaName)) ||
				(IsTrackChangesInDB && string.IsNullOrEmpty(TrackChangesSchemaName))) {
				reduceSystemNameAdditionalLength = SystemNameAdditionalLength;
			}
			int maxNameLength = MaxNameLength - reduceSystemNameAdditionalLength;
			if (Name.Length > maxNameLength) {
				throw new InvalidNameException(string.Format(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.LongSchemaName"), Name, Caption, maxNameLength));
			}
			// Derived names are checked only for schemas that do not extend a parent.
			if (!ExtendParent) {
				CheckTrackChangesSchemaName();
				CheckRightSchemaName();
				CheckDesignLocalizationSchemaName();
			}
			foreach (EntitySchemaColumn column in Columns) {
				// Prefixes are required only on non-system columns created in this very schema
				// (RealUId); inherited columns are not checked.
				if (validatePrefixes && !GetIsSystemColumn(column) && column.CreatedInSchemaUId == RealUId &&
					!GetIsNamePrefixValid(column.Name)) {
					string errorMessage = string.Format(new LocalizableString("DorraVex.Core",
						"EntitySchema.Exception.InvalidColumnNamePrefix"), column.Name, column.Caption,
						SystemUserConnection.SchemaNamePrefix);
					throw new InvalidNameException(errorMessage);
				}
				if (!StringUtilities.IsValidColumnName(column.Name)) {
					string errorMessage = string.Format(new LocalizableString("DorraVex.Core",
						"EntitySchema.Exception.InvalidSymbolsInColumnName"), column.Name, column.Caption, Caption);
					throw new InvalidNameException(errorMessage);
				}
				// For lookups the stored column value name must fit too. The message reports the
				// room left after subtracting the referenced primary column's name length.
				if (column.IsLookupType && (!GuidUtilities.IsEmpty(column.ReferenceSchemaUId)) &&
					(column.ColumnValueName.Length > MaxNameLength)) {
					string errorMessage = string.Format(new LocalizableString("DorraVex.Core",
						"EntitySchema.Exception.LongColumnName"), column.Name, column.Caption, Caption,
						MaxNameLength - column.ReferenceSchema.PrimaryColumn.Name.Length);
					throw new InvalidNameException(errorMessage);
				}
				if (column.Name.Length > MaxNameLength) {
					string errorMessage = string.Format(new LocalizableString("DorraVex.Core",
						"EntitySchema.Exception.LongColumnName"), column.Name, column.Caption, Caption, MaxNameLength);
					throw new InvalidNameException(errorMessage);
				}
			}
			foreach (EntitySchemaIndex index in Indexes) {
				if (index.Name.Length > MaxNameLength) {
					string errorMessage = string.Format(new LocalizableString("DorraVex.Core",
						"EntitySchema.Exception.LongIndexName"), index.Name, Caption, MaxNameLength);
					throw new InvalidNameException(errorMessage);
				}
			}
		}

		// An explicit name wins. Otherwise "Sys" and "Log" are added, for example "Account" gives
		// "SysAccountLog".
		public string GetTrackChangesInDBSchemaName() {
			if (!StringUtilities.IsNullOrEmpty(TrackChangesSchemaName)) {
				return TrackChangesSchemaName;
			}
			return "Sys" + Name + "Log";
		}

		// Returns a column only when both the schema and the global setting allow deactivation,
		// reusing an existing RecordInactive column before creating one.
		public EntitySchemaColumn GetInactiveColumn() {
			if (UseRecordDeactivation && GlobalAppSettings.UseRecordDeactivation) {
				return Columns.FindByName(InactiveColumnName) ?? CreateInactiveColumn();
			}
			return null;
		}

		// Returns null unless tracking is on for this schema or its extensions. Otherwise it
		// builds the change-log schema once and keeps it in TrackChangesInDBEntitySchema. The log
		// has Id, time, user, change type and client IP, followed by a copy of each non-virtual
		// column.
		public EntitySchema GetTrackChangesInDBSchema() {
			if (!IsTrackChangesInDBIncludeParents) {
				return null;
			}
			if (TrackChangesInDBEntitySchema != null) {
				return TrackChangesInDBEntitySchema;
			}
			// The log schema shares this schema's UId, and IsVirtual is false before its Columns
			// are read.
			var trackChangesInDBEntitySchema = new EntitySchema(EntitySchemaManager) {
				UId = UId,
				Kind = EntitySchemaKind.TrackChangesInDB,
				Name = GetTrackChangesInDBSchemaName(),
				IsVirtual = false,
				Caption = new LocalizableString(string.Format(new LocalizableString("DorraVex.Core",
					"EntitySchema.TrackChangesInDBSchema.Caption"), Caption ?? new LocalizableString(Name)))
			};
			DataValueTypeManager valuesTypeManager = DataValueTypeManager;
			EntitySchemaColumnCollection entityColumnCollection = trackChangesInDBEntitySchema.Columns;
			var idColumnUId = new Guid("{8DD8DCB7-4513-4D90-A143-11D8CB9F9F99}");
			var changeTrackingOnUId = new Guid("{BA5D26A5-82B4-4D46-B785-F41EBD77F876}");
			var changeTrackingUserUId = new Guid("{9542F160-9122-448B-912B-3350E7B49655}");
			var entityChangeTypeUId = new Guid("{5892957C-98C7-4262-9F46-2178191E7C6B}");
			var clientIPUId = new Guid("{1FE65E60-84A1-4D2F-AAD9-020DFA897A17}");

			EntitySchemaColumn idColumn = CreateIdColumn(idColumnUId);
			trackChangesInDBEntitySchema.PrimaryColumn = idColumn;
			entityColumnCollection.Add(idColumn);

			var changeTrackedOnColumn = new EntitySchemaColumn(this, valuesTypeManager.GetInstanceByName("DateTime")) {
				UId = changeTrackingOnUId,
				Name = "ChangeTrackedOn",
				EntitySchemaManagerName = EntitySchemaManager.Name,
				Caption = new LocalizableString("DorraVex.Core", "EntitySchema.ChangeTrackedOnColumn.Caption"),
				DefValue = new EntitySchemaColumnDef {
					Source = EntitySchemaColumnDefSource.SystemValue,
					ValueSource = SystemValueManager.GetInstanceByName("CurrentDateTime")
				}
			};
			entityColumnCollection.Add(changeTrackedOnColumn);

			var changeTrackedByColumn = new EntitySchemaColumn(this, valuesTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchema = SystemEntitySchemaManager.GetInstanceByName("Contact"),
				IsWeakReference = true,
				UId = changeTrackingUserUId,
				Name = "ChangeTrackedBy",
				EntitySchemaManagerName = EntitySchemaManager.Name,
				Caption = new LocalizableString("DorraVex.Core", "EntitySchema.ChangeTrackedByIdColumn.Caption"),
				DefValue = new EntitySchemaColumnDef {
					Source = EntitySchemaColumnDefSource.SystemValue,
					ValueSource = SystemValueManager.GetInstanceByName("CurrentUserContact")
				}
			};
			entityColumnCollection.Add(changeTrackedByColumn);

			var entityChangeTypeColumn = new EntitySchemaColumn(this, valuesTypeManager.GetInstanceByName("Lookup")) {
				UId = entityChangeTypeUId,
				Name = "ChangeType",
				ReferenceSchema = SystemEntitySchemaManager.GetInstanceByName("SysEntityChangeType"),
				EntitySchemaManagerName = EntitySchemaManager.Name,
				Caption = new LocalizableString("DorraVex.Core", "EntitySchema.EntityChangeTypeIdColumn.Caption"),
			};
			entityColumnCollection.Add(entityChangeTypeColumn);
			
			var clientIPColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("ShortText")) {
				UId = clientIPUId,
				Name = "ClientIP",
				Caption = new LocalizableString("DorraVex.Core", "EntitySchema.ClientIPColumn.Caption")
			};
			entityColumnCollection.Add(clientIPColumn);
			// Columns are first copied into a collection owned by the log schema, then each is
			// copied again with the log settings below.
			var entityColumns = new EntitySchemaColumnCollection(trackChangesInDBEntitySchema);
			foreach (EntitySchemaColumn column in Columns) {
				entityColumns.Add(new EntitySchemaColumn(column) {
					ParentMetaSchema = null
				});
			}
			foreach (EntitySchemaColumn column in entityColumns) {
				if (column.IsVirtual) {
					continue;
				}
				var newColumn = new EntitySchemaColumn(column);
				// Lookups are stored by display value, so their type becomes the referenced
				// display column's type, or MediumText when there is none.
				if (column.IsLookupType) {
					if (column.ReferenceSchema?.PrimaryDisplayColumn == null) {
						newColumn.DataValueType = valuesTypeManager.GetInstanceByName("MediumText");
					} else {
						newColumn.DataValueType = column.ReferenceSchema.PrimaryDisplayColumn.DataValueType;
					}
				}
				if (PrimaryDisplayColumn != null && column.Name == PrimaryDisplayColumn.Name) {
					trackChangesInDBEntitySchema.PrimaryDisplayColumn = newColumn;
				}
				if (column.HasDefValue) {
					newColumn.DefValue = new EntitySchemaColumnDef();
				}

				// The copy of the primary column is replaced by a cascading "ChangeTracked" lookup
				// to this schema. It keeps the primary column's UId, since UId is assigned after
				// this step.
				if (newColumn.Name == GetDBPrimaryColumnName()) {
					newColumn = new EntitySchemaColumn(this, valuesTypeManager.GetInstanceByName("Lookup")) {
						Name = "ChangeTracked",
						ReferenceSchema = this,
						EntitySchemaManagerName = EntitySchemaManager.Name,
						Caption = new LocalizableString(Caption),
						IsCascade = true
					};
				}
				// Every copied column is a weak, optional, untracked, unindexed, non-localizable
				// column, so the log accepts any value without constraints.
				newColumn.IsWeakReference = true;
				newColumn.RequirementType = EntitySchemaColumnRequirementType.None;
				newColumn.UId = column.UId;
				newColumn.IsTrackChangesInDB = false;
				newColumn.IsIndexed = false;
				newColumn.IsLocalizable = false;
				entityColumnCollection.Add(newColumn);
			}
			TrackChangesInDBEntitySchema = trackChangesInDBEntitySchema;
			return trackChangesInDBEntitySchema;
		}

		public EntitySchema GetLocalizationSchema() {
			return GetLocalizationSchema(false);
		}

		// Localization gives "L", TrackChangesInDB gives "TC", and every other kind gives an empty
		// string.
		public string GetKindSuffix() {
			string result = string.Empty;
			switch (Kind) {
				case EntitySchemaKind.Localization: {
					result = "L";
					break;
				}
				case EntitySchemaKind.TrackChangesInDB: {
					result = "TC";
					break;
				}
			}
			return result;
		}

		// RecordRight comes from the security engine and the other derived kinds from the methods
		// above; any other kind returns this schema.
		public EntitySchema GetEntitySchemaByKind(EntitySchemaKind kind) {
			switch (kind) {
				case EntitySchemaKind.RecordRight: {
					return SystemUserConnection.DBSecurityEngine.GetRecordRightsSchema(this);
				}
				case EntitySchemaKind.TrackChangesInDB: {
					return GetTrackChangesInDBSchema();
				}
				case EntitySchemaKind.Localization: {
					return GetLocalizationSchema();
				}
			}
			return this;
		}

		// Adds each runtime column, currently only RecordInactive, whose UId is not yet in
		// Columns, so repeated calls do not add duplicates.
		public virtual void InitializeRuntimeGeneratedColumns() {
			EntitySchemaColumnCollection runtimeGeneratedColumns = GetRuntimeGeneratedColumns();
			if (runtimeGeneratedColumns != null) {
				IEnumerable<EntitySchemaColumn> missingColumns = runtimeGeneratedColumns.Where(c => Columns.FindByUId(c.UId) == null);
				Columns.AddRange(missingColumns);
			}
		}

		#endregion

		[Obsolete("Метод устарел и будет удален")]
		public virtual string GetMobileBody() {
			return string.Empty;
		}

		[Obsolete("Метод устарел и будет удален")]
		public string GenerateMobileBody() {
			return string.Empty;
		}


		#endregion
	}

	#endregion
}
