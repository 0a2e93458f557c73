namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Common.Json;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Store;
	using System.Threading;
	using DorraVex.Core.Entities.Optimization;
	using DorraVex.Core.DI;

	#region Class: EntitySchemaQuery

	/// <summary>
	/// Entity schema query.
	/// Запрос к сущности.
	/// Представленасобойобъектнуюмодельзапроса.  Может быть сериализована в json формат и обратно.
	/// </summary>
	///<seealso cref="EntitySchemaManager"/>
	[MetaType("{DBE36562-96FA-4d4f-B171-8C18EAAEA20D}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core")]
	public partial class EntitySchemaQuery : IManagerItemInstance, ICloneable
	{

		#region Constants

		private const string InnerJoinSpecSymbol = "=";
		private const string LeftJoinSpecSymbol = ">";
		private const string RightJoinSpecSymbol = "<";
		private const string FullJoinSpecSymbol = "<>";
		private const string CrossJoinSpecSymbol = "*";

		private const int AliasMaxLength = 30;
		private const int AliasMinLength = 2;

		private const string QueryColumnAliasDelimiter = ".";

		private const string QueryExpressions = "expressions";
		private const string ColumnPath = "columnPath";
		private const int MinHour = 0;
		private const int MaxHour = 23;
		private const int MinDayOfMonth = 1;
		private const int MaxDayOfMonth = 31;
		private const int MinMonth = 1;
		private const int MaxMonth = 12;
		private const int MinYear = 0;
		private const int MaxYear = int.MaxValue;
		private const int DefaultChunkSize = 2000;
		#endregion

		#region Fields: Static

		/// <summary>
		/// Таблица для пересчета значений периодов.
		/// </summary>
		private static IDictionary<DayOfWeek, int> _daysOfWeek;

		#endregion

		#region Fields: Private

		/// <summary>
		/// Для хранения параметров пейджинга в ReverseSorting
		/// Попадают в _lastPageableSelectConditionParameters перед GetPageableSelectQuery
		/// </summary>
		private readonly Dictionary<string, QueryParameter> _lastPageableSelectConditionParameters = new Dictionary<string, QueryParameter>();

		/// <summary>
		/// Псевдонимы источников запроса.
		/// </summary>
		private readonly Dictionary<string, string> _sourceAliases = new Dictionary<string, string>();

		/// <summary>
		/// Источники по псевдонимам.
		/// </summary>
		private readonly Dictionary<string, string> _aliasSources = new Dictionary<string, string>();

		/// <summary>
		/// Направление последней постраничной выборки.
		/// </summary>
		private PageableSelectDirection _lastPageableSelectDirection = PageableSelectDirection.Current;

		/// <summary>
		/// Alias parent schema query.
		/// </summary>
		private Dictionary<string,string> _parentSourceAliases;

		/// <summary>
		/// Object model for representation the entity scheme.
		/// </summary>
		private EntitySchema _schema;

		/// <summary>
		/// Сформированный sql-запрос к DB - структура на диакритике.
		/// </summary>
		private Select _selectQuery;

		/// <summary>
		/// Объект формирования pageable sql-запроса к DB - структура на диакритике.
		/// </summary>
		private Select _pageableSelectQuery;


		/// <summary>
		/// Объект соединения с базой.
		/// </summary>
		private UserConnection _userConnection;

		/// <summary>
		/// Шаблон схемы, которая используется в текущий момент.
		/// </summary>
		private EntitySchema _currentRootSchema;

		/// <summary>
		/// Поддержка для работы с секьюрити.
		/// </summary>
		private DBSecurityEngine _dbSecurityEngine;

		/// <summary>
		/// Запрос, который используется в текущий момент.
		/// </summary>
		private Select _currentSelectQuery;

		/// <summary>
		/// для поиска существующих псевдонимов currentalias
		/// </summary>
		private Dictionary<string, string> _currentAliases;

		/// <summary>
		/// Проверяется уникальность псевдонима схемы
		/// </summary>
		private Func<string, bool> _currentIsUniqueAliasFunc;

		/// <summary>
		/// Было ли принудительно установлено получение ключевой записи
		/// </summary>
		private bool _primaryQueryColumnIsForciblySelected;

		/// <summary>
		/// Пути массивов для обработки данных из таблиц с типом 'Записи'.
		/// </summary>
		private List<string> _joinPathsAdministratedByRecords;

		/// <summary>
		/// Параметр для фильтрации по ключевому столбцу
		/// </summary>
		private QueryParameter _primaryColumnFilterParameter;

		/// <summary>
		/// Инициализировано ли свойство <see cref="CanUseLocalization"/>
		/// </summary>
		private bool _isCanUseLocalizationInitialized;

		/// <summary>
		/// Возможно ли использовать локализацию.
		/// </summary>
		private bool _canUseLocalization;

		/// <summary>
		/// Имя текущей схемы
		/// </summary>
		private string _currentRootSchemaName;

		/// <summary>
		/// Инициализировано ли свойство <see cref="LocalizationCultureId"/>
		/// </summary>
		private bool _isLocalizationCultureIdInitialized;

		/// <summary>
		/// Идентификатор культуры рабочей локализации.
		/// </summary>
		private Guid _localizationCultureId = Guid.Empty;

		/// <summary>
		/// Выбирать ли null-значения локализованных колонок на лету.
		/// </summary>
		private bool _useDefLocalizationOnNulls = true;

		/// <summary>
		/// Анализатор запроса
		/// </summary>
		private EntitySchemaQueryAnalyzer _entitySchemaQueryAnalyzer;
		/// <summary>
		/// Оптимизатор запроса
		/// </summary>
		private EntitySchemaQueryOptimizer _entitySchemaQueryOptimizer;

		private string _name;
		private EntitySchemaQueryCollection _parentCollection;
		private LocalizableString _caption;
		private readonly EntitySchemaManager _entitySchemaManager;
		private DataValueTypeManager _dataValueTypeManager;
		private readonly EntitySchema _rootSchema;
		private EntitySchemaQueryColumn _primaryQueryColumn;
		private EntitySchemaQueryColumnCollection _columns;
		private EntitySchemaQueryFilterCollection _filters;
		private QueryJoinRightLevel? _joinRightState;
		private ICacheStore _cache;

		#endregion

		#region Constructors: Internal

		/// <summary>
		/// Only this constructor stores a UserConnection. The others leave it null, so localization
		/// culture and SysSettings lookups have no connection to use.
		/// </summary>
		internal EntitySchemaQuery(EntitySchema rootSchema, UserConnection userConnection) {
			_rootSchema = rootSchema;
			_entitySchemaManager = rootSchema.EntitySchemaManager;
			_userConnection = userConnection;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQuery" /> class.
		/// </summary>
		public EntitySchemaQuery() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQuery" /> class.
		/// </summary>
		/// <param name="rootSchema"><see cref="EntitySchema" /> root entity schema.</param>
		public EntitySchemaQuery(EntitySchema rootSchema) {
			_rootSchema = rootSchema;
			_entitySchemaManager = rootSchema.EntitySchemaManager;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQuery" /> class.
		/// </summary>
		/// <param name="rootSchema"><see cref="EntitySchema" /> root entity schema.</param>
		/// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
		public EntitySchemaQuery(EntitySchema rootSchema, CancellationToken cancellationToken) {
			_cancellationToken = cancellationToken;
			_rootSchema = rootSchema;
			_entitySchemaManager = rootSchema.EntitySchemaManager;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQuery" /> class.
		/// </summary>
		/// <param name="entitySchemaManager">Entity schema manager.<see cref="DorraVex.Core.Entities.EntitySchemaManager" /></param>
		/// <param name="sourceSchemaName">Name of the source entity schema.</param>
		public EntitySchemaQuery(EntitySchemaManager entitySchemaManager, string sourceSchemaName) {
			_rootSchema = entitySchemaManager.GetInstanceByName(sourceSchemaName);
			_entitySchemaManager = entitySchemaManager;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQuery" /> class.
		/// </summary>
		/// <param name="source">The source entity schema query. <see cref="EntitySchemaQuery" /></param>
		public EntitySchemaQuery(EntitySchemaQuery source) {
			// Name is assigned before IsInherited is copied, so the setter's inherited check still
			// sees false and the copy cannot throw for an inherited source. Columns and filters
			// are copied into new collections rather than shared. The UserConnection and the built
			// selects are not carried over.
			Name = source.Name;
			IsInherited = source.IsInherited;
			_entitySchemaManager = source.EntitySchemaManager;
			_rootSchema = source.RootSchema;
			CanReadUncommitedData = source.CanReadUncommitedData;
			if (source._caption != null) {
				_caption = new LocalizableString(source.Caption);
			}
			ManagerItem = source.ManagerItem;
			if (source._columns != null) {
				_columns = new EntitySchemaQueryColumnCollection(source.Columns);
			}
			if (source._filters != null) {
				_filters = new EntitySchemaQueryFilterCollection(source.Filters);
			}
			_cancellationToken = source._cancellationToken;
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Пути массивов для обработки данных из таблиц с типом 'Записи'.
		/// </summary>
		private List<string> JoinPathsAdministratedByRecords {
			get {
				// Created on first use, so ClearCurrentVariables can skip clearing when no list
				// exists yet.
				return _joinPathsAdministratedByRecords ?? (_joinPathsAdministratedByRecords = new List<string>());
			}
		}

		/// <summary>
		/// Параметр для фильтрации по ключевому столбцу
		/// </summary>
		private QueryParameter PrimaryColumnFilterParameter {
			get {
				// Bound to whatever _selectQuery is at first access. Later rebuilds of
				// _selectQuery keep the parameter created against the old one.
				return _primaryColumnFilterParameter ?? (_primaryColumnFilterParameter = new QueryParameter(_selectQuery));
			}
		}

		/// <summary>
		/// Идентификатор типа запроса к таблицам.
		/// </summary>
		internal QueryKind QueryKind { get; set; }

		/// <summary>
		/// Возможно ли использование текущей локализации.
		/// </summary>
		private bool CanUseLocalization {
			get {
				if (!_isCanUseLocalizationInitialized) {
					var defaultCultureId = GeneralResourceStorage.DefCultureId;
					_canUseLocalization = defaultCultureId.IsNotEmpty();
					// Localization is turned off only when all three hold: the default culture is
					// set, the working culture equals it, and it equals the culture id read from
					// the "EntitySchemaQuery.IdEnglishCulture" resource. An empty default culture
					// leaves localization enabled.
					_canUseLocalization = !(_canUseLocalization && defaultCultureId.Equals(LocalizationCultureId)
						&& defaultCultureId == new Guid((string)new LocalizableString("DorraVex.Core", "EntitySchemaQuery.IdEnglishCulture")));
					_isCanUseLocalizationInitialized = true;
				}
				// The culture check is cached in _canUseLocalization, but UseLocalization is read
				// on every call, so changing it later takes effect at once.
				return _canUseLocalization && UseLocalization;
			}
		}

		/// <summary>
		/// Флаг, указывающий на то, следует ли выбирать null-значения, локализованных колонок на лету. 
		/// </summary>
		internal bool UseDefLocalizationOnNulls {
			get {
				return _useDefLocalizationOnNulls;
			}
			set {
				_useDefLocalizationOnNulls = value;
			}
		}

		/// <summary>
		/// Имя текущей схемы
		/// </summary>
		private string CurrentRootSchemaName {
			get {
				if (_currentRootSchema == null) {
					return _currentRootSchemaName;
				}
				return _currentRootSchema.Name;
			}
		}

		/// <summary>
		/// Использование рабочей локализации.
		/// </summary>
		public bool UseLocalization { get; set; } = true;

		/// <summary>
		/// LocalizationID рабочей локализации
		/// </summary>
		private Guid LocalizationCultureId {
			get {
				// Without a UserConnection the flag stays unset, so the culture is looked up again
				// once a connection is present. Until then Guid.Empty is returned.
				if (!_isLocalizationCultureIdInitialized && _userConnection != null) {
					if (_userConnection.CurrentUser != null) {
						SysUserInfo currentUserInfo = _userConnection.CurrentUser;
						// The culture is taken only when SysCultureId has been loaded on the user
						// record; otherwise the working culture stays Guid.Empty.
						if (currentUserInfo.IsColumnValueLoaded("SysCultureId")) {
							_localizationCultureId = currentUserInfo.SysCultureId;
						}
					}
					_isLocalizationCultureIdInitialized = true;
				}
				return _localizationCultureId;
			}
			set {
				_localizationCultureId = value;
				_isLocalizationCultureIdInitialized = true;
				// A new working culture changes the outcome of the CanUseLocalization check, so
				// its cached value is dropped and recomputed on the next read.
				_isCanUseLocalizationInitialized = false;
			}
		}

		private EntitySchemaQueryAnalyzer EntitySchemaQueryAnalyzer {
			get {
				// The analyzer and the optimizer are resolved only while QueryOptimize is true.
				// Once resolved, they are kept even if QueryOptimize is switched off.
				if (_entitySchemaQueryAnalyzer == null && QueryOptimize) {
					_entitySchemaQueryAnalyzer = CoreApiContainer.Resolve<EntitySchemaQueryAnalyzer>();
				}
				return _entitySchemaQueryAnalyzer;
			}
		}

		/// <summary>
		/// Флаг применения оптимизации
		/// </summary>
		internal bool QueryOptimizationApplied { get; private set; }

		/// <summary>
		/// Флаг, указывающий на необходимость чтения "грязных" записей. Флаг предназначен для совсем наболевших
		/// случаев при решении проблем с взаимоблокровками на высоконагруженных сайтах. Не рекомендуется ставить
		/// за плечами ни под каким предлогом, кроме такого аргументированного как производительность.
		/// </summary>
		private bool _canReadUncommitedData = false;

		/// <summary>
		/// Кол-во строк в результате, которые нужно выбрать, 0 - все строки
		/// </summary>
		private int _rowCount = -1;

		/// <summary>
		/// Cancellation token.
		/// </summary>
		private System.Threading.CancellationToken _cancellationToken = System.Threading.CancellationToken.None;
		#endregion

		#region Properties: Private

		/// <summary>
		/// Chunking is on for any positive ChunkSize; 0 or a negative value reads all rows at once.
		/// </summary>
		private bool CanUseChunk => ChunkSize > 0;

		private EntitySchemaQueryOptimizer EntitySchemaQueryOptimizer {
			get {
				if (_entitySchemaQueryOptimizer == null && QueryOptimize) {
					_entitySchemaQueryOptimizer = CoreApiContainer.Resolve<EntitySchemaQueryOptimizer>();
				}
				return _entitySchemaQueryOptimizer;
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Indicates whether the current user has administrative right for the entity schema data.
		/// </summary>
		public bool UseAdminRights { get; set; } = true;

		/// <summary>
		/// Gets or sets the name of the query.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get {
				return _name;
			}
			set {
				// Inherited queries keep their name. Names must be valid identifiers or empty, and
				// value is checked without a null test of its own.
				if (IsInherited) {
					throw new ArgumentException(new LocalizableString("DorraVex.Core",
						"EntitySchemaQuery.Exception.InheritedQueryNameCanBeChanged"));
				}
				if (!value.IsValidIdentifierOrEmpty()) {
					throw new ArgumentException(string.Format(new LocalizableString("DorraVex.Core",
						"EntitySchemaQuery.Exception.QueryNameIsNotValidIdentifier"), value));
				}
				_name = value;
			}
		}

		/// <summary>
		/// Ключ запроса в кэше.
		/// </summary>
		public string CacheItemName {
			get; set;
		}

		/// <summary>
		/// Количество строк, возвращаемых схемой запроса за один запрос. Значение 0 указывает на все строки.
		/// </summary>
		public int ChunkSize {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the parent collection.
		/// </summary>
		/// <value>The parent collection.</value>
		public EntitySchemaQueryCollection ParentCollection {
			get {
				return _parentCollection;
			}
			internal set {
				_parentCollection = value;
				ParentEntitySchema = (_parentCollection == null) ? null : _parentCollection.ParentEntitySchema;
			}
		}

		/// <summary>
		/// Gets the parent schema.
		/// </summary>
		/// <value>The parent schema.</value>
		public EntitySchema ParentEntitySchema {
			get; internal set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the object is inherited from parent collection.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is inherited; otherwise, <c>false</c>.
		/// </value>
		public bool IsInherited {
			get;
			set;
		}

		/// <summary>
		/// Признак чтения незафиксированных данных.
		/// </summary>
		public bool CanReadUncommitedData {
			get {
				return _canReadUncommitedData;
			}
			set {
				// Setting the same value again does nothing. A real change discards the built
				// select so the next build uses the new read mode.
				if (_canReadUncommitedData == value) return;
				_canReadUncommitedData = value;
				ResetSelectQuery();
			}
		}

		/// <summary>
		/// For internal usage. Indicates whether the query should return the DisplayValue instead of Id for lookup columns.
		/// </summary>
		public bool IgnoreDisplayValues {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the caption.
		/// </summary>
		/// <value>The caption.</value>
		public LocalizableString Caption {
			get {
				if (_caption == null) {
					_caption = new LocalizableString(_rootSchema.Caption);
				}
				return _caption;
			}
			set {
				_caption = value;
			}
		}

		/// <summary>
		/// Gets or sets the manager item.
		/// </summary>
		/// <value>The manager item.</value>
		public IManagerItem ManagerItem {
			get;
			set;
		}

		/// <summary>
		/// Gets the manager.
		/// </summary>
		/// <value>The manager.</value>
		public IManager Manager {
			get {
				return _entitySchemaManager;
			}
		}

		/// <summary>
		/// Gets the entity schema manager.
		/// </summary>
		/// <value>The entity schema manager.</value>
		public EntitySchemaManager EntitySchemaManager {
			get {
				return _entitySchemaManager;
			}
		}

		/// <summary>
		/// Gets the data value type manager.
		/// </summary>
		/// <value>The data value type manager.</value>
		public DataValueTypeManager DataValueTypeManager {
			get {
				if (_dataValueTypeManager == null) {
					if (EntitySchemaManager != null) {
						_dataValueTypeManager = EntitySchemaManager.DataValueTypeManager;
					} else {
						throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
							"EntitySchemaManager.ItemNotFoundException.EntitySchemaManager"));
					}
				}
				return _dataValueTypeManager;
			}
		}

		/// <summary>
		/// The entity schema that was set as such when the query was created.
		/// </summary>
		public EntitySchema RootSchema {
			get {
				return _rootSchema;
			}
		}

		/// <summary>
		/// Gets the primary query column (which is auto added to queue to provide records updates).
		/// </summary>
		/// <value>The primary query column.</value>
		public EntitySchemaQueryColumn PrimaryQueryColumn {
			get {
				// Built once and cached. Its source alias comes from the root schema alias at
				// first access.
				if (_primaryQueryColumn != null) {
					return _primaryQueryColumn;
				}
				string primaryColumnName = _rootSchema.GetDBPrimaryColumnName();
				_primaryQueryColumn = new EntitySchemaQueryColumn(primaryColumnName) {
					ValueExpression = new EntitySchemaQueryExpression(_rootSchema, _rootSchema.GetDBPrimaryColumn(), primaryColumnName),
					Path = _rootSchema.GetPrimaryColumnName(), IsVisible = false, ParentQuery = this
				};
				EntitySchemaQueryExpression valueExpression = _primaryQueryColumn.ValueExpression;
				valueExpression.SourceAlias = GetRootSchemaAlias(_rootSchema.Name);
				valueExpression.SourceName = _rootSchema.Name;
				valueExpression.ParentQuery = this;
				return _primaryQueryColumn;
			}
		}

		/// <summary>
		/// Gets the columns collection.
		/// </summary>
		/// <value>The columns collection.</value>
		public EntitySchemaQueryColumnCollection Columns {
			get {
				if (_columns == null) {
					_columns = new EntitySchemaQueryColumnCollection(this);
					// A new column collection starts with the hidden primary column whenever the
					// root schema has one, so loaded records can be identified.
					if (_rootSchema.PrimaryColumn != null) {
						_columns.Add(PrimaryQueryColumn);
					}
				}
				return _columns;
			}
		}

		/// <summary>
		/// Gets the filters collection.
		/// </summary>
		/// <value>The filters collection.</value>
		public EntitySchemaQueryFilterCollection Filters {
			get {
				return _filters ?? (_filters = new EntitySchemaQueryFilterCollection(this));
			}
		}

		/// <summary>
		/// Admin unit role sources.
		/// </summary>
		public AdminUnitRoleSources AdminUnitRoleSources {
			get; set;
		}

		/// <summary>
		/// Record deactivation option.
		/// </summary>
		public bool UseRecordDeactivation {
			get; set;
		}

		/// <summary>
		/// PermissionedEntityColumn option.
		/// </summary>
		public bool HideSecurityValue {
			get; set;
		}

		/// <summary>
		/// Gets or sets ability for calculation of join clause for localized and additional columns.
		/// </summary>
		public QueryJoinRightLevel JoinRightState {
			get {
				if (!_joinRightState.HasValue) {
					// The first read with no explicit value loads the system setting, falling back
					// to EnabledForAdditionalColumns, and caches it for the lifetime of this
					// query.
					_joinRightState = SysSettings.GetValue<QueryJoinRightLevel>(_userConnection,
						"QueryJoinRightLevel", QueryJoinRightLevel.EnabledForAdditionalColumns);
				}
				return _joinRightState.Value;
			}
			set {
				_joinRightState = value;
			}
		}

		/// <summary>
		/// Признак выборки только уникальных записей.
		/// </summary>
		public bool IsDistinct {
			get;
			set;
		}

		/// <summary>
		/// Количество строк, возвращаемых схемой запроса.
		/// </summary>
		public int RowCount {
			get {
				return _rowCount;
			}
			set {
				_rowCount = value;
			}
		}

		/// <summary>
		/// Количество строк результата, которые необходимо пропустить, перед возвратом результата.
		/// </summary>
		public int SkipRowCount {
			get;
			set;
		}

		/// <summary>
		/// Кэш хранилище, которое используется схемой запроса для кэширования сущностей
		/// </summary>
		public ICacheStore Cache {
			get {
				return _cache;
			}
			set {
				_cache = value;
			}
		}

		/// <summary>
		/// Использование OFFSET/FETCH вместо ROW_NUBMER/BETWEEN при постраничном выборе
		/// </summary>
		public bool UseOffsetFetchPaging {
			get {
				// The global setting is read once on first access; an explicit set overrides it
				// and stops further reads.
				if (!_isUseOffsetFetchPagingInitialized) {
					_useOffsetFetchPaging = GlobalAppSettings.UseOffsetFetchPaging;
					_isUseOffsetFetchPagingInitialized=true;
				}
				return _useOffsetFetchPaging;
			}
			set {
				_useOffsetFetchPaging = value;
				_isUseOffsetFetchPagingInitialized = true;
			}
		}

		private bool _isUseOffsetFetchPagingInitialized;
		private bool _useOffsetFetchPaging;
		private bool _queryOptimize;

		/// <summary>
		/// Включая оптимизацию sql-запроса.
		/// </summary>
		public bool QueryOptimize {
			get {
				return _queryOptimize;
			}
			set {
				// The setter is ignored unless the global UseQueryOptimize setting is on, so
				// QueryOptimize cannot be enabled when the global setting is off.
				if (GlobalAppSettings.UseQueryOptimize) {
					_queryOptimize = value;
				}
			}
		}

		/// <summary>
		/// Префикс псевдонима схемы.
		/// </summary>
		public string SchemaAliasPrefix {
			get;
			set;
		}

		/// <summary>
		/// Псевдоним для схемы корневой таблицы
		/// </summary>
		public string RootSchemaAlias {
			get; internal set;
		}
		#endregion

		#region Events

		/// <summary>
		/// Событие формирование запроса к данным вызывается непосредственно перед формированием конечного SQL
		/// запроса, позволяет модифицировать запрос.
		/// </summary>
		public event EntitySchemaQueryLoadingEventHandler Loading;

		#endregion

		#region Methods: Private

		/// <summary>
		/// Subscribers may replace the Select in the event args, and the returned query is the one
		/// that gets used. With no subscribers the input is returned unchanged.
		/// </summary>
		private Select OnLoading(Select selectQuery) {
			if (Loading == null) {
				return selectQuery;
			}
			var eventArgs = new EntitySchemaQueryLoadingEventArgs {
				SelectQuery = selectQuery};
			Loading(this, eventArgs);
			return eventArgs.SelectQuery;
		}

		private static IEntitySchemaQueryFilterItem CreateFilterWithOneParameter(EntitySchemaQuery parentQuery,
				EntitySchema rootSchema, FilterComparisonType comparisonType, string leftExpressionColumnPath,
				IEnumerable<object> rightExpressionParameterValues) {
			var filter = new EntitySchemaQueryFilter(comparisonType);
			EntitySchemaColumn selectedColumn = rootSchema.GetSchemaColumnByPath(leftExpressionColumnPath);
			var textType = selectedColumn.DataValueType as TextDataValueType;
			EntitySchemaQueryExpression expression;
			// When this setting is on, a max-size text column is compared through a cast to
			// LongText. Otherwise the column expression is used directly.
			if (GlobalAppSettings.NeedCastMaxSizeTextColumnInEsqCondition && textType != null && textType.IsMaxSize) {
				var valueType = (DBDataValueType)selectedColumn.DataValueTypeManager.GetInstanceByName("LongText");
				EntitySchemaCastQueryFunction castFunction = new EntitySchemaCastQueryFunction(parentQuery, valueType);
				castFunction.CheckIsSupportedDataValueType(selectedColumn.DataValueType);
				castFunction.Expression = CreateSchemaColumnQueryExpression(leftExpressionColumnPath, rootSchema, selectedColumn, false);
				expression = new EntitySchemaQueryExpression(castFunction) { ParentQuery = parentQuery };
			} else {
				expression = CreateSchemaColumnExpression(parentQuery, rootSchema, leftExpressionColumnPath, true, false);
			}
			filter.LeftExpression = expression;
			filter.RightExpressions.AddRange(CreateParameterExpressions(
				filter.LeftExpression.GetResultDataValueType(rootSchema.DataValueTypeManager), rightExpressionParameterValues));
			return filter;
		}

		private static IEntitySchemaQueryFilterItem CreateFilterWithCollectionParameters(EntitySchemaQuery parentQuery,
				EntitySchema rootSchema, FilterComparisonType comparisonType, bool useDisplayValue, string leftExpressionColumnPath,
				IEnumerable<object> rightExpressionParameterValues) {
			// For a lookup column, the filter compares against the referenced schema's primary
			// display column rather than the Id. The column is looked up by name first, then by
			// path.
			if (useDisplayValue) {
				EntitySchemaColumn entitySchemaColumn = rootSchema.Columns.FindByName(leftExpressionColumnPath) ??
					rootSchema.GetSchemaColumnByPath(leftExpressionColumnPath);
				if (entitySchemaColumn.IsLookupType) {
					leftExpressionColumnPath = string.Concat(leftExpressionColumnPath, ".", entitySchemaColumn.ReferenceSchema.FindPrimaryDisplayColumnName());
				}
			}
			string[] leftExpressionColumnPathCollection = rootSchema.GetMultiLookupPathParts(leftExpressionColumnPath);
			// A single-part path gives a plain filter. A multi-lookup path gives an OR group with
			// one filter per part, so a match on any part qualifies. Recursion passes
			// useDisplayValue false, so the display column is never appended twice.
			if (leftExpressionColumnPathCollection.Length == 1) {
				return CreateFilterWithOneParameter(parentQuery, rootSchema, comparisonType, leftExpressionColumnPath,
					rightExpressionParameterValues);
			}
			var filterGroup = new EntitySchemaQueryFilterCollection(parentQuery, LogicalOperationStrict.Or);
			foreach (string leftExpressionColumnPathItem in leftExpressionColumnPathCollection) {
				filterGroup.Add(CreateFilterWithCollectionParameters(parentQuery, rootSchema, comparisonType, false, leftExpressionColumnPathItem,
					rightExpressionParameterValues));
			}
			return filterGroup;
		}

		private static string GetSubQueryRootSchemaAlias(string schemaName) {
			const string prefix = "Sub";
			var alias = prefix + schemaName;
			// Cut to AliasMaxLength (30). Example: "Sub" plus a 35-character schema name is 38
			// characters and keeps the first 30.
			return alias.Length > AliasMaxLength ? alias.Substring(0, AliasMaxLength) : alias;
		}

		/// <summary>
		/// Sort comparison that puts columns with OrderPosition 0 (unordered) after every ordered
		/// column, and orders the rest ascending. Equal positions return 0, so two unordered
		/// columns count as equal. Only the sign of the result matters, so MaxYear (int.MaxValue)
		/// and int.MinValue serve only as "greater" and "less". Example: positions 3 and 0 give
		/// int.MinValue, so 3 sorts first; 2 and 5 give -3.
		/// </summary>
		private static int OrderPositionComparer(EntitySchemaQueryColumn firstColumn, EntitySchemaQueryColumn secondColumn) {
			if (firstColumn.OrderPosition == secondColumn.OrderPosition) {
				return 0;
			}
			if (firstColumn.OrderPosition == 0) {
				return MaxYear;
			}
			if (secondColumn.OrderPosition == 0) {
				return int.MinValue;
			}
			// Subtraction can only overflow when positions are far apart in sign, which needs
			// OrderPosition values near the int limits.
			return firstColumn.OrderPosition - secondColumn.OrderPosition;
		}

		private static int RounInBound(int actual, int min, int max) {
			return actual < min ? min : (actual > max ? max : actual);
		}

		private static IDictionary<DayOfWeek, int> GetDaysOfWeek(AppConnection appConnection) {
			// The day-of-week table is filled once per process under a lock and then shared by all
			// queries. Its numbers come from the database engine's own day numbering, read through
			// the system user connection. A duplicate day name in the result would make Add throw,
			// leaving the field set to a partly filled dictionary.
			lock (_daysOfWeekSyncObject) {
				if (_daysOfWeek == null) {
					_daysOfWeek = new Dictionary<DayOfWeek, int>();
					UserConnection userConnection = appConnection.SystemUserConnection;
					string sql = userConnection.DBEngine.GetDaysOfWeekSqlText();
					using (DBExecutor adoEventLogNext = userConnection.EnsureDBConnection()) {
						using (IDataReader adoEvent = adoEventLogNext.InternalExecuteReader(sql)) {
							while (adoEvent.Read()) {
								var dayOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek),
									DBUtilities.GetColumnValue<string>(adoEvent, "DayOfWeekName"));
								_daysOfWeek.Add(dayOfWeek, DBUtilities.GetColumnValue<int>(adoEvent, "DayOfWeekNumber"));
							}
						}
					}
				}
				return _daysOfWeek;
			}
		}

		private static ICacheStore GetDefaultCacheStore(UserConnection userConnection) {
			return userConnection.SessionCache.WithLocalCaching();
		}

		private static void RemoveFromStore(IBaseStore store, string key) {
			if (string.IsNullOrEmpty(key)) {
				throw new ArgumentNullOrEmptyException("key");
			}
			store.Remove(key);
		}

		private void InitializeCurrentVariables(Select currentSelectQuery) {
			_currentRootSchema = _rootSchema;
			_currentRootSchemaName = _rootSchema.Name;
			_currentSelectQuery = currentSelectQuery;
			_currentAliases = _sourceAliases;
			// The root query has only its own aliases to check against for uniqueness.
			_currentIsUniqueAliasFunc = uniqueAlias => _sourceAliases.ContainsValueIgnoreCase(uniqueAlias);
		}

		private void InitializeCurrentVariables(FilterInfo existsFilterInfo) {
			_currentRootSchema = existsFilterInfo.RootSchema;
			_currentRootSchemaName = existsFilterInfo.RootSchemaName;
			_currentSelectQuery = existsFilterInfo.SubSelect;
			_currentAliases = existsFilterInfo.Aliases;
			// An exists-filter subquery must avoid its own aliases, the outer query's aliases,
			// and, when present, the parent query's aliases, since they share one SQL scope. &&
			// binds tighter than ||, so the parent check applies only when _parentSourceAliases is
			// not null.
			_currentIsUniqueAliasFunc = uniqueAlias => _sourceAliases.ContainsValueIgnoreCase(uniqueAlias)
				|| _currentAliases.ContainsValueIgnoreCase(uniqueAlias) || _parentSourceAliases != null
				&& _parentSourceAliases.ContainsValueIgnoreCase(uniqueAlias);
		}

		/// <summary>
		/// Only alias maps and join paths are reset. The current schema, select and alias-function
		/// fields keep their last values until the next InitializeCurrentVariables call.
		/// </summary>
		private void ClearCurrentVariables() {
			_sourceAliases.Clear();
			_aliasSources.Clear();
			if (_joinPathsAdministratedByRecords != null) {
				_joinPathsAdministratedByRecords.Clear();
			}
		}

		private void InitializeJoinInfo() {
			// Join paths are collected only when join rights are enabled for additional columns;
			// any other level skips the collection.
			if (JoinRightState != QueryJoinRightLevel.EnabledForAdditionalColumns) {
				return;
			}
			foreach (EntitySchemaQueryExpression expression in GetUsingJoinedExpressions()) {
				if (expression.SchemaColumn == null) {
					continue;
				}
				var schema = expression.SchemaColumn.ParentMetaSchema as EntitySchema;
				if (schema == null) {
					continue;
				}
				// On a direct (single-step) join, the primary column and the primary display
				// column are skipped. Any deeper path, or any other column, records its join path
				// once.
				if (!expression.JoinPath.Contains(QueryColumnAliasDelimiter)) {
					string columnName = expression.SchemaColumn.Name;
					EntitySchemaColumn primary = schema.PrimaryColumn;
					if ((primary != null && primary.Name == columnName)
							|| schema.FindPrimaryDisplayColumnName() == columnName) {
						continue;
					}
				}
				if (!JoinPathsAdministratedByRecords.Contains(expression.JoinPath)) {
					JoinPathsAdministratedByRecords.Add(expression.JoinPath);
				}
			}
		}

		private void InitializeColumns(EntitySchemaQueryExpressionCollection queryExpressions) {
			// An empty expression list is rejected, because the query needs at least one selected
			// column.
			if (queryExpressions == null || queryExpressions.Count == 0) {
				throw new ArgumentNullOrEmptyException("queryExpressions");
			}
			// Aliases from an earlier build are cleared first, so regenerated aliases do not clash
			// with stale ones.
			queryExpressions.ResetQueryColumnAliases();
			foreach (EntitySchemaQueryExpression queryExpression in queryExpressions) {
				if (!string.IsNullOrEmpty(queryExpression.ForcedQueryColumnAlias)) {
					queryExpression.QueryColumnAlias = queryExpression.ForcedQueryColumnAlias;
					continue;
				}
				switch (queryExpression.ExpressionType) {
					case EntitySchemaQueryExpressionType.SchemaColumn:
						// Root columns (empty JoinPath) are held to AliasMaxLength here. Joined
						// columns are held to the limit in the second pass, once their join prefix
						// is known.
						queryExpression.QueryColumnAlias = string.IsNullOrEmpty(queryExpression.JoinPath)
							? queryExpressions.GetUniqueQueryColumnAlias(queryExpression.JoinPath,
								queryExpression.SchemaColumnName, AliasMaxLength)
							: queryExpressions.GetUniqueQueryColumnAlias(queryExpression.JoinPath, queryExpression.SchemaColumnName);
						break;
					case EntitySchemaQueryExpressionType.Function:
						queryExpression.QueryColumnAlias = queryExpressions.GetUniqueQueryColumnAlias(queryExpression.JoinPath,
							queryExpression.Function.QueryAlias, AliasMaxLength);
						break;
					case EntitySchemaQueryExpressionType.Parameter:
						queryExpression.QueryColumnAlias = queryExpressions.GetUniqueQueryColumnAlias("P");
						break;
					case EntitySchemaQueryExpressionType.SubQuery:
						queryExpression.QueryColumnAlias = queryExpressions.GetUniqueQueryColumnAlias(GetSubQueryRootSchemaAlias(queryExpression.SubQuery.RootSchema.Name));
						break;
					case EntitySchemaQueryExpressionType.ArithmeticOperation:
						queryExpression.QueryColumnAlias = queryExpressions.GetUniqueQueryColumnAlias("CalcColumn");
						break;
					default:
						throw new UnsupportedTypeException(queryExpression.ExpressionType.ToString());
				}
			}
			// This second pass runs only after every expression has its base alias from the first
			// pass, so the collection can measure the longest alias per join path before the join
			// aliases are picked. Expressions with a forced alias keep it untouched.
			foreach (EntitySchemaQueryExpression queryExpression in queryExpressions) {
				if (queryExpression.ExpressionType != EntitySchemaQueryExpressionType.SchemaColumn
						|| string.IsNullOrEmpty(queryExpression.JoinPath) || !string.IsNullOrEmpty(queryExpression.ForcedQueryColumnAlias)) {
					continue;
				}
				int maxLength = queryExpressions.GetMaxQueryColumnAliasLength(queryExpression.JoinPath);
				string uniqueJoinAlias = GetUniqueJoinAlias(queryExpression.JoinPath, GetJoinAliasMaxLength(queryExpression.JoinPath, maxLength));
				queryExpression.SourceAlias = uniqueJoinAlias;
				string queryColumnAlias = queryExpression.QueryColumnAlias;
				// The join alias prefix is kept in full and the column alias is cut to fit.
				// Example: a 12-character join alias plus "." plus a 20-character column alias is
				// 33 characters, which exceeds AliasMaxLength (30). The column part is then made
				// unique within 30 - 1 - 12 = 17 characters. The length test uses the alias before
				// join symbols are stripped, so the result may be shorter than the limit.
				queryExpression.QueryColumnAlias = ((uniqueJoinAlias.Length + QueryColumnAliasDelimiter.Length +
					queryColumnAlias.Length <= AliasMaxLength)
						? RegexJoinSymbols.Replace(uniqueJoinAlias, string.Empty) + QueryColumnAliasDelimiter + queryColumnAlias
						: (RegexJoinSymbols.Replace(uniqueJoinAlias, string.Empty) + QueryColumnAliasDelimiter +
							queryExpressions.GetUniqueQueryColumnAlias(queryColumnAlias,
								AliasMaxLength - QueryColumnAliasDelimiter.Length - uniqueJoinAlias.Length)));
			}
		}

		/// <summary>
		/// The null-replacement flag is set on localizable columns, including those nested inside
		/// function arguments, found recursively.
		/// </summary>
		private void InitializeLocalizableColumns(EntitySchemaQueryExpressionCollection expressions) {
			foreach (EntitySchemaQueryExpression expression in expressions) {
				switch (expression.ExpressionType) {
					case EntitySchemaQueryExpressionType.SchemaColumn when expression.IsLocalizable:
						expression.UseIsNullFunction = CanUseLocalization && UseDefLocalizationOnNulls;
						break;
					case EntitySchemaQueryExpressionType.Function: {
							EntitySchemaQueryExpressionCollection functionArguments = expression.Function.GetArguments();
							InitializeLocalizableColumns(functionArguments);
							break;
						}
					default: continue;
				}
			}
		}

		private EntitySchemaQueryExpression GetFunctionalQueryExpression(EntitySchemaQueryFunction function) {
			ValidateUtilities.CheckArgumentNull(function, "function");
			return new EntitySchemaQueryExpression {
				ExpressionType = EntitySchemaQueryExpressionType.Function,
				Function = function
			};
		}

		private void SetSourceToExpression(EntitySchemaQueryExpression expression) {
			expression.SourceName = _rootSchema.Name;
			// Expects the root alias under the empty-string key to be registered already.
			// Otherwise the indexer throws KeyNotFoundException.
			expression.SourceAlias = _sourceAliases[string.Empty];
		}

		/// <summary>
		/// Only the direct arguments of a function get the root source; nested functions inside
		/// those arguments are not walked.
		/// </summary>
		private void SetSourceToFunctionExpressions(EntitySchemaQueryExpression expression) {
			if (expression.ExpressionType != EntitySchemaQueryExpressionType.Function || expression.Function == null) {
				return;
			}
			EntitySchemaQueryExpressionCollection arguments = expression.Function.GetArguments();
			foreach (EntitySchemaQueryExpression arg in arguments) {
				SetSourceToExpression(arg);
			}
		}
		#endregion
	}

	#endregion
}
