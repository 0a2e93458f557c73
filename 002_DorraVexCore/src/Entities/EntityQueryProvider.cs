/*
 * Turns LINQ expression trees built over entity queries into one EntitySchemaQuery and runs it.
 * VisitMethodCall hands each supported query operator to a block builder created for that call.
 * VisitConstant creates the empty query when the walk reaches the IEntityQuery at the root of the
 * chain, and the Where builder visits its source argument before adding its own filters. Build
 * resets the shared EntitySchemaQuery, ColumnProjections and Projector, walks the tree, adds
 * projected columns, applies paging, sets the uncommitted-read flag and checks access rights, in
 * that order. Enumerations load an entity collection and wrap it with Projector, each load records
 * the last row's key as the next skip token, and scalar execution supports LongCount only.
 */
namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Security;

	using DorraVex.Common;
	using DorraVex.Core.DB;

	public class EntityQueryProvider : ExpressionVisitor, IQueryProvider
	{
		#region Fields: Private

		/// <summary>
		/// Keyed by the LINQ method name; VisitMethodCall creates the listed builder through
		/// Activator with this provider as the sole constructor argument. The four ordering
		/// operators share one builder type, and any name not listed here makes the visit throw
		/// NotSupportedException.
		/// </summary>
		private static readonly Dictionary<string, Type> _blockVisitors = new Dictionary<string, Type> {
			{
				"Where", typeof (EntityQueryWhereBlockBuilder)
			},
			{
				"Select", typeof (EntityQuerySelectBlockBuilder)
			},
			{
				"OrderBy", typeof (EntityQueryBuilderOrderByBlock)
			},
			{
				"OrderByDescending", typeof (EntityQueryBuilderOrderByBlock)
			},
			{
				"ThenBy", typeof (EntityQueryBuilderOrderByBlock)
			},
			{
				"ThenByDescending", typeof (EntityQueryBuilderOrderByBlock)
			},
			{
				"LongCount", typeof(EntityQueryBuilderLongCountBlock)
			},
			{
				"Take", typeof(EntityQueryBuilderTopBlock)
			},
			{
				"Skip", typeof(EntityQueryBuilderSkipBlock)
			}
		};

		private const string CanReadUncommitedDataProperty = "EntityQueryProviderCanReadUncommitedDataDefaultValue";

		private const string CanManageSolutionOperationName = "CanManageSolution";

		/// <summary>
		/// Set only by ApplyNextPagePagingOptions and not cleared by ResetProvider, so once
		/// assigned it keeps applying to later loads through this provider.
		/// </summary>
		private EntitySchemaQueryOptions _entitySchemaQueryOptions;

		private readonly UserConnection _userConnection;

		#endregion

		#region Properties: Private

		/// <summary>
		/// True when neither a keyset token nor a numeric offset was supplied.
		/// </summary>
		private bool IsFirstPage {
			get {
				return !SkipTokenValue.HasValue && !SkipCount.HasValue;
			}
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Cleared on every reset; ExecuteEnumerable&lt;TResult&gt; casts it to Func&lt;Entity,
		/// TResult&gt;, so it must match the requested element type.
		/// </summary>
		internal Delegate Projector { get; set; }

		internal EntitySchemaQuery EntitySchemaQuery { get; set; }

		internal ColumnProjection ColumnProjections { get; set; }

		internal UserConnection UserConnection {
			get {
				return _userConnection;
			}
		}

		#endregion

		#region Properties: Public

		public int? TopCount { get; set; }

		public int? SkipCount { get; set; }

		public bool ReturnDefValuesOnly { get; set; }

		/// <summary>
		/// Primary key of the last row of the previous page; when present, paging continues after
		/// that row through condition values instead of a row offset.
		/// </summary>
		public Guid? SkipTokenValue { get; set; }

		/// <summary>
		/// Filled after each collection load with the last loaded entity's primary key, or null
		/// when the page is empty, so a caller can pass it back as SkipTokenValue.
		/// </summary>
		public Guid? NextSkipTokenValue { get; set; }

		/// <summary>
		/// Used as the skip count on the first-page path when UseTopSkipBasedPaging is set,
		/// replacing any SkipCount.
		/// </summary>
		public int ContinuationToken { get; set; }

		public bool UseTopSkipBasedPaging { get; set; }

		public bool CanReadUncommitedData { get; set; }

		#endregion

		#region Constructors: Public

		public EntityQueryProvider(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
			// A missing setting converts to false; a value that is not a Boolean string makes
			// Convert.ToBoolean throw FormatException.
			CanReadUncommitedData = Convert.ToBoolean(ConfigurationManager.AppSettings[CanReadUncommitedDataProperty]);
		}

		#endregion

		#region Methods: Private

		private void ResetProvider() {
			EntitySchemaQuery = null;
			ColumnProjections = null;
			Projector = null;
		}

		/// <summary>
		/// Builds the query, then either returns a single unsaved entity filled with defaults when
		/// ReturnDefValuesOnly is set, or loads rows from the database.
		/// </summary>
		private EntityCollection LoadEntityCollection(Expression expression) {
			EntitySchemaQuery = Build(expression);
			EntityCollection entityCollection;
			if (ReturnDefValuesOnly) {
				var entitySchema = EntitySchemaQuery.RootSchema;
				var defValsEntity = entitySchema.CreateEntity(_userConnection);
				defValsEntity.SetDefColumnValues();
				defValsEntity.LoadLookupDisplayValues();
				// Deep columns with dotted keys take the value stored under the same key with the
				// dots removed, for example "Owner.Name" reads "OwnerName"; a missing value
				// becomes DBNull.
				foreach (var kvp in EntitySchemaQuery.GetDeepColumnMap()) {
					if (kvp.Key.Contains(".")) {
						var key = kvp.Key.Replace(".", string.Empty);
						var val = defValsEntity.GetColumnValue(key) ?? DBNull.Value;
						defValsEntity.LoadColumnValue(kvp.Key, val);
					}
				}
				return new EntityCollection(_userConnection, entitySchema) {
					defValsEntity
				};
			}
			// The primary column must be loaded so that NextSkipTokenValue can be read from the
			// last entity below.
			EntitySchemaQuery.PrimaryQueryColumn.IsVisible = true;
			entityCollection = _entitySchemaQueryOptions != null ?
				EntitySchemaQuery.GetDeepLoadEntityCollection(_userConnection, _entitySchemaQueryOptions):
				EntitySchemaQuery.GetDeepLoadEntityCollection(_userConnection);
			NextSkipTokenValue = entityCollection.Count > 0 ? entityCollection.Last().PrimaryColumnValue : (Guid?)null;
			return entityCollection;
		}

		/// <summary>
		/// Only a LongCount call runs as a scalar; other method calls throw NotSupportedException
		/// and non-call nodes throw InvalidOperationException.
		/// </summary>
		private object ExecuteScalar(Expression expression) {
			if (expression.NodeType == ExpressionType.Call) {
				var methodCallExpression = (MethodCallExpression)expression;
				if (methodCallExpression.Method.Name == "LongCount") {
					return GetRecordsCount(expression);
				}
				throw new NotSupportedException(methodCallExpression.Method.Name);
			}
			throw new InvalidOperationException(expression.NodeType.ToString());
		}

		/// <summary>
		/// Walks the tree directly rather than through Build, so no projected columns, paging or
		/// access check are applied; the count is a Count summary over the primary column, read
		/// back as long.
		/// </summary>
		private long GetRecordsCount(Expression expression) {
			ResetProvider();
			Visit(expression);
			var primaryColumnName = EntitySchemaQuery.PrimaryQueryColumn.Name;
			var column = EntitySchemaQuery.AddColumn(primaryColumnName);
			column.SummaryType = AggregationType.Count;
			var countEntity = EntitySchemaQuery.GetSummaryEntity(_userConnection);
			return countEntity.GetTypedColumnValue<long>(column.Name);
		}

		/// <summary>
		/// Chooses between offset paging set on the query and options passed to the load. With a
		/// skip token and the offset feature off, next-page options are used. With a token, the
		/// feature on and TopCount 0 or absent, the first-page path runs. With no token, both
		/// settings on and TopCount 10, next-page options carry a RowsOffset.
		/// </summary>
		private void ApplyPagingOptions() {
			if ((GlobalAppSettings.UseOffsetFetchPaging 
						&& GlobalAppSettings.FeatureUseEsqOffsetPagingInEntityQueryProvider) || SkipTokenValue.HasValue) {
				if (!GlobalAppSettings.FeatureUseEsqOffsetPagingInEntityQueryProvider 
							|| (TopCount.HasValue && TopCount.HasValue && TopCount.Value > 0)) {
					ApplyNextPagePagingOptions();
				} else {
					ApplyFirstPagePagingOptions();
				}
			} else {
				ApplyFirstPagePagingOptions();
			}

			// Applied after either branch, so top/skip paging always adds ascending order on the
			// primary column.
			if (UseTopSkipBasedPaging) {
				EntitySchemaQuery.PrimaryQueryColumn.OrderByAsc();
			}
		}

		private void ApplyFirstPagePagingOptions() {
			if (UseTopSkipBasedPaging) {
				SkipCount = ContinuationToken;
			}
			if (TopCount.HasValue) {
				EntitySchemaQuery.RowCount = TopCount.Value;
			}
			// Example: TopCount 10 and SkipCount 20 give SkipRowCount 20 and RowCount 30; a
			// RowCount that is not positive is left unchanged.
			if (SkipCount.HasValue) {
				EntitySchemaQuery.SkipRowCount = SkipCount.Value;
				//Фильтр выполняется в том числе и на клиентской стороне, поэтому нужно выполнить вычитание
				//на SqlStatementBuilder
				if (EntitySchemaQuery.RowCount > 0) {
					EntitySchemaQuery.RowCount += SkipCount.Value;
				}
			}
		}

		private void ApplyNextPagePagingOptions() {
			var entitySchemaQueryOptions = GetEntitySchemaQueryOptions();
			_entitySchemaQueryOptions = entitySchemaQueryOptions;
		}

		/// <summary>
		/// Example: TopCount 25 with a skip token gives PageableRowCount 25 and keyset condition
		/// values. With the offset feature on, no token and SkipCount 50, it gives RowsOffset 50
		/// and an empty condition map. The direction is always Next.
		/// </summary>
		private EntitySchemaQueryOptions GetEntitySchemaQueryOptions() {
			var entitySchemaQueryOptions = new EntitySchemaQueryOptions();
			if (TopCount.HasValue) {
				entitySchemaQueryOptions.PageableRowCount = TopCount.Value;
			}
			if (!GlobalAppSettings.FeatureUseEsqOffsetPagingInEntityQueryProvider || SkipTokenValue.HasValue) {
				entitySchemaQueryOptions.PageableConditionValues = GetConditionValues();
			} else {
				if (SkipCount.HasValue) {
					entitySchemaQueryOptions.RowsOffset = SkipCount.Value;
				}
				entitySchemaQueryOptions.PageableConditionValues = new Dictionary<string, object>();
			}
			entitySchemaQueryOptions.PageableDirection = PageableSelectDirection.Next;
			return entitySchemaQueryOptions;
		}

		/// <summary>
		/// Reads, from the row whose key is SkipTokenValue, each column the query orders by, so the
		/// next page can start after that row's sort values. With no ordering other than the
		/// primary column, the map holds only the primary column mapped to the token.
		/// </summary>
		private Dictionary<string, object> GetConditionValues() {
			Dictionary<string, object> conditionValues = null;
			if (!HasOrdering()) {
				conditionValues = new Dictionary<string, object>();
			} else {
				var rootSchemaName = EntitySchemaQuery.RootSchema.Name;
				var conditionQuery = new EntitySchemaQuery(UserConnection.EntitySchemaManager, rootSchemaName);
				AddConditionColumns(conditionQuery);
				var conditionSchema = conditionQuery.GetSchema();
				// Loads the token row with only the ordering columns. Values are read by each
				// schema column's DisplayColumnValueName and keyed by its name, and query columns
				// with no schema counterpart are dropped.
				var conditionEntity = conditionQuery.GetEntity(UserConnection, SkipTokenValue);
				conditionValues = conditionQuery.Columns
					.Select(x => conditionSchema.Columns.FindByName(x.Name))
					.Where(x => x != null)
					.ToList()
					.Select(x => {
						var key = x.Name;
						var value = conditionEntity.GetColumnValue(x.DisplayColumnValueName);
						return new {
							key,
							value
						};
					})
					.ToDictionary(x => x.key, x => x.value);
			}
			// The primary key is added last in both branches.
			conditionValues.Add(EntitySchemaQuery.PrimaryQueryColumn.Name, SkipTokenValue);
			return conditionValues;
		}

		/// <summary>
		/// Excludes the root primary column because GetConditionValues adds it separately.
		/// </summary>
		private bool IsOrderByColumn(EntitySchemaQueryColumn column) {
			return column.OrderDirection != OrderDirection.None &&
				column.Name != EntitySchemaQuery.RootSchema.PrimaryColumn.Name;
		}

		private bool HasOrdering() {
			return EntitySchemaQuery.Columns.Any(IsOrderByColumn);
		}

		private void AddConditionColumns(EntitySchemaQuery entitySchemaQuery) {
			foreach (var column in EntitySchemaQuery.Columns) {
				if (!IsOrderByColumn(column)) {
					continue;
				}
				entitySchemaQuery.AddColumn(column);
			}
		}

		/// <summary>
		/// Проверяет, есть ли у текущего пользователя доступ к выполнению операций на схемах,
		/// к которым сделан запрос из OData сервиса
		/// </summary>
		private void CheckDataServiceAccessRights() {
			// Users granted the CanManageSolution operation skip the check; for others, a query
			// touching any schema listed in RestrictedSelectSchemaAccessNames throws
			// SecurityException.
			var canManageSolution = UserConnection.DBSecurityEngine
				.GetCanExecuteOperation(CanManageSolutionOperationName);
			if (canManageSolution) {
				return;
			}
			string restrictedSchemaName;
			var restrictedSchemaAccessed = EntitySchemaQuery.HasRestrictedSchemaName(UserConnection,
				GlobalAppSettings.RestrictedSelectSchemaAccessNames, out restrictedSchemaName);
			if (restrictedSchemaAccessed) {
				throw new SecurityException(new LocalizableString("DorraVex.Core",
					"CannotUseODataService"));
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Each supported operator gets a fresh builder instance, and the builder's BuildBlock
		/// result replaces the node.
		/// </summary>
		protected override Expression VisitMethodCall(MethodCallExpression node) {
			Type blockVisitorType = null;
			if (_blockVisitors.TryGetValue(node.Method.Name, out blockVisitorType)) {
				var visitor = (EntityQueryBaseBlockBuilder)Activator.CreateInstance(blockVisitorType, this);
				return visitor.BuildBlock(node);
			}
			throw new NotSupportedException("Method '" + node.Method.Name + "' not supported");
		}

		/// <summary>
		/// The walk must end at exactly one IEntityQuery constant. A second one means a nested
		/// query and throws, as does any other constant reaching this visitor; the first creates
		/// the empty query and a root projection with an empty path.
		/// </summary>
		protected override Expression VisitConstant(ConstantExpression node) {
			if (!(node.Value is IEntityQuery)) {
				throw new NotSupportedException("Constant '" + node.Value + "' with type '" + node.Type + "' not supported");
			}
			if (EntitySchemaQuery != null) {
				throw new NotSupportedException("Embedded query not supported");
			}
			var query = node.Value as IEntityQuery;
			EntitySchemaQuery = query.CreateEmptyEntitySchemaQuery();
			ColumnProjections = new ColumnProjection(string.Empty, EntitySchemaQuery.RootSchema.Name);
			return node;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Paging runs after the walk because the keyset path reads the ordering columns the walk
		/// left on the query.
		/// </summary>
		internal EntitySchemaQuery Build(Expression expression) {
			ResetProvider();
			Visit(expression);
			var projections = ColumnProjections.GetColumns(UserConnection);
			foreach (var projection in projections) {
				//BP-74905
				var column = EntitySchemaQuery.Columns.FindByName(projection.Replace('.','_'));
				if (column != null) {
					column.IsVisible = true;
				} else {
					EntitySchemaQuery.AddColumn(projection);
				}
			}
			ApplyPagingOptions();
			EntitySchemaQuery.CanReadUncommitedData = CanReadUncommitedData;
			CheckDataServiceAccessRights();
			return EntitySchemaQuery;
		}

		internal IEnumerable<TResult> ExecuteEnumerable<TResult>(Expression expression) {
			var entityCollection = LoadEntityCollection(expression);
			var projector = (Func<Entity, TResult>)Projector;
			return new EntityEnumerable<TResult>(entityCollection, projector);
		}

		/// <summary>
		/// The non-generic path passes the untyped Projector to the factory for the given element
		/// type.
		/// </summary>
		internal IEnumerable ExecuteEnumerable(Type elementType, Expression expression) {
			var entityCollection = LoadEntityCollection(expression);
			return GenericFactory.CreateEntityEnumerable(elementType, entityCollection, Projector);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Each call wraps the expression in a new EntityQuery tied to this provider.
		/// </summary>
		public IQueryable<T> CreateQuery<T>(Expression expression) {
			ValidateUtilities.CheckArgumentNull(expression, "expression");
			return new EntityQuery<T>(_userConnection, this, expression);
		}

		public IQueryable CreateQuery(Expression expression) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// ExecuteScalar returns a boxed long for LongCount, so the unboxing cast succeeds only
		/// when TResult is long or object.
		/// </summary>
		public TResult Execute<TResult>(Expression expression) {
			return (TResult)ExecuteScalar(expression);
		}

		public object Execute(Expression expression) {
			throw new NotSupportedException();
		}

		#endregion
	}
}
