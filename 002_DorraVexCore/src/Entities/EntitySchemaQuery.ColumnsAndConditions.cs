/*
 * Turns an entity schema query's filters, columns and date macros into query-building objects, and
 * resolves the join and source aliases those objects refer to. CreateQueryCondition walks a filter
 * tree. A condition on a path that is already joined is attached directly. A condition on a path
 * that is not yet joined goes into a sub-filter made by AddExistsFilter, and that sub-filter is
 * shared per path within one collection. Column creation resolves a path to a schema column,
 * builds value, display and image expressions, and stamps UIds; the column-map methods later map
 * those aliases back to entity column names when a data reader is loaded. Join helpers pick join
 * types, make unique length-limited aliases cached in _currentAliases and, under admin rights,
 * replace unreadable schemas or columns and add record-rights conditions.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using Localizable = DorraVex.Common.LocalizableString;
	using System.Linq;
	using System.Text.RegularExpressions;

	#endregion

	#region Class: EntitySchemaQuery

	/// <summary>
	/// Represents script entity schema query.
	/// </summary>
	public partial class EntitySchemaQuery : IManagerItemInstance, ICloneable
	{
		/// <summary>
		/// Builds one condition group from a filter collection, recursing into nested collections.
		/// Returns null when the collection is disabled or yields no conditions, so a caller can
		/// skip it.
		/// </summary>
		private QueryCondition CreateQueryCondition(EntitySchemaQueryFilterCollection filters) {
			if (!filters.IsEnabled || filters.Count < 1) {
				return null;
			}
			// The group is blank and copies IsNot, so negation applies to the whole group rather
			// than to each item.
			var queryConditionCollection = new QueryCondition(QueryConditionType.Blank) {
				IsNot = filters.IsNot
			};
			// Keyed by the first not-yet-joined path prefix. Several filters on the same unjoined
			// path share one sub-filter and its joins instead of each creating its own.
			var filtersByDotPathField = new Dictionary<string, FilterInfo>();
			var logicalOperation = filters.LogicalOperation.ToNormal();
			foreach (IEntitySchemaQueryFilterItem filterItem in filters) {
				if (!filterItem.IsEnabled) {
					continue;
				}
				var queryFilter = filterItem as EntitySchemaQueryFilter;
				if (queryFilter == null) {
					// Any enabled item that is not a plain filter is cast to a collection and
					// handled recursively; a null result is passed on to AddQueryCondition.
					var queryCondition = CreateQueryCondition((EntitySchemaQueryFilterCollection) filterItem);
					AddQueryCondition(queryConditionCollection, queryCondition, logicalOperation);
					continue;
				}
				var leftExpression = queryFilter.LeftExpression;
				// A function whose joined sources reduce to exactly one expression is treated as
				// that expression, so the path and alias handling below applies to it.
				if (leftExpression != null && (leftExpression.ExpressionType == EntitySchemaQueryExpressionType.Function)) {
					var expressions = new Collection<EntitySchemaQueryExpression>();
					leftExpression.AddUsingJoinedExpressions(expressions);
					if (expressions.Count == 1) {
						leftExpression = expressions[0];
					}
					SetSourceToFunctionExpressions(leftExpression);
				}
				// Without a schema-column left side there is no path to resolve, so the filter
				// builds its condition from its current sources.
				if ((leftExpression == null) || (leftExpression.ExpressionType != EntitySchemaQueryExpressionType.SchemaColumn)) {
					QueryCondition queryCondition = queryFilter.CreateQueryCondition(_dbSecurityEngine);
					AddQueryCondition(queryConditionCollection, queryCondition, logicalOperation);
					continue;
				}
				// Localized columns resolve through LocalizationJoinPath. With
				// UseDefLocalizationOnNulls the expression is flagged to fall back to a
				// replacement source alias when the localized value is null.
				bool useLocalization = CanUseLocalization && leftExpression.IsLocalizable;
				bool isNullFunctionApplied = useLocalization && UseDefLocalizationOnNulls;
				leftExpression.UseIsNullFunction = isNullFunctionApplied;
				String expressionPath = useLocalization ? leftExpression.LocalizationJoinPath : leftExpression.JoinPath;
				// An empty path means the column sits on the current source and needs no join. The
				// null fallback then points at the alias stored under the empty key.
				if (String.IsNullOrEmpty(expressionPath)) {
					SetSourceToExpression(leftExpression);
					if (isNullFunctionApplied) {
						leftExpression.ReplacementSourceAlias = _sourceAliases[string.Empty];
					}
					QueryCondition queryCondition = queryFilter.CreateQueryCondition(_dbSecurityEngine);
					AddQueryCondition(queryConditionCollection, queryCondition, logicalOperation);
					continue;
				}
				// Walks the path one segment at a time, extending currentPathHead while the prefix
				// already has a source alias and a tail remains. For example, if prefixes A and
				// A.B are already joined and the tail after A.B is C, the loop ends with
				// currentPathHead A.B.C, pathHead C, an empty tail, and lastMatchingExpressionPath
				// holding the alias of A.B.
				Match pathMatches = _regexPathHeadAndTail.Match(expressionPath);
				String currentExpressionPath;
				String pathHead = pathMatches.Groups["Head"].Value;
				String pathTail = pathMatches.Groups["Tail"].Value;
				String currentPathHead = pathHead;
				String lastMatchingExpressionPath = null;
				String AliasFromCaches;
				while (_sourceAliases.TryGetValue(currentPathHead, out AliasFromCaches)
				       && !String.IsNullOrEmpty(pathTail)) {
					Match pathMatches1 = _regexPathHeadAndTail.Match(pathTail);
					pathHead = pathMatches1.Groups["Head"].Value;
					pathTail = pathMatches1.Groups["Tail"].Value;
					currentPathHead = currentPathHead + "." + pathHead;
					lastMatchingExpressionPath = AliasFromCaches;
				}
				// A non-empty alias here means the whole path was found before the tail ran out,
				// so the column reads straight from that joined source. If the lookup failed, the
				// out parameter is null and this branch is skipped.
				if (AliasFromCaches.IsNotNullOrEmpty()) {
					leftExpression.SourceName = _aliasSources[AliasFromCaches];
					leftExpression.SourceAlias = AliasFromCaches;
					if (isNullFunctionApplied) {
						// The null fallback uses the deepest joined prefix seen before the last
						// one, or the empty-key alias when the loop never ran.
						leftExpression.ReplacementSourceAlias = lastMatchingExpressionPath ?? _sourceAliases[string.Empty];
					}
					var queryCondition1 = queryFilter.CreateQueryCondition(_dbSecurityEngine);
					AddQueryCondition(queryConditionCollection, queryCondition1, logicalOperation);
					continue;
				}
				// When the path is only partly joined, a sub-filter is created for
				// currentPathHead, or reused from an earlier filter in this collection.
				var joinInfo = filtersByDotPathField.TryGetValue(currentPathHead, out var _joinFilterTmp) ? _joinFilterTmp : null;
				if (joinInfo == null) {
					var replaceAlias = String.IsNullOrEmpty(lastMatchingExpressionPath) ? _sourceAliases[string.Empty] : lastMatchingExpressionPath;
					// A localized column whose last segment is the unjoined one gets the
					// localization variant. Any other case joins on pathHead, and the replacement
					// alias is the deepest already-joined prefix.
					joinInfo = (useLocalization && String.IsNullOrEmpty(pathTail)) ? AddExistsFilterForLocalization(currentPathHead, queryConditionCollection, replaceAlias, logicalOperation) :
						AddExistsFilter(currentPathHead, queryConditionCollection, pathHead, replaceAlias, logicalOperation);
					filtersByDotPathField.Add(currentPathHead, joinInfo);
				} else {
					// For a reused entry, InitializeCurrentVariables is called with it before the
					// remaining tail is joined.
					InitializeCurrentVariables(joinInfo);
				}
				// Joins the rest of the tail inside the sub-filter and sets the expression's
				// source. If no replacement alias came out of that, the empty-key alias is used.
				AddLinkedJoinsAndSpecifySource(leftExpression, pathTail);
				if (isNullFunctionApplied && leftExpression.ReplacementSourceAlias.IsNullOrEmpty()) {
					leftExpression.ReplacementSourceAlias = _sourceAliases[string.Empty];
				}
				var queryCondition2 = queryFilter.CreateQueryCondition(_dbSecurityEngine);
				// The condition goes into the sub-filter, not the outer group, so it is checked
				// against the sub-filter's joined rows.
				AddQueryCondition(joinInfo.SubFilters, queryCondition2, logicalOperation);
			}
			// Returns null rather than an empty group when every item was disabled or contributed
			// nothing.
			return queryConditionCollection.Count > 0 ? queryConditionCollection : null;
		}

		/// <summary>
		/// Builds the display expression of a lookup as the reference schema's primary display
		/// column, reached through columnPath. Returns null when the reference schema has no
		/// display column, and GetReferenceSchema throws for a non-lookup column.
		/// </summary>
		private EntitySchemaQueryExpression CreateDisplayExpression(EntitySchemaColumn schemaColumn,
			String columnPath) {
			EntitySchema referenceSchema = GetReferenceSchema(schemaColumn);
			if (referenceSchema.PrimaryDisplayColumn == null) {
				return null;
			}
			return new EntitySchemaQueryExpression(_rootSchema, referenceSchema.PrimaryDisplayColumn,
				columnPath + "." + referenceSchema.GetPrimaryDisplayColumnName());
		}

		/// <summary>
		/// The image expression is built only when the reference schema's primary image column
		/// exists and has an image-lookup type; otherwise null leaves the column without an image.
		/// </summary>
		private EntitySchemaQueryExpression CreatePrimaryImageExpression(EntitySchemaColumn schemaColumn,
			string columnPath) {
			EntitySchemaColumn primaryImageColumn = GetReferenceSchema(schemaColumn).PrimaryImageColumn;
			if ((primaryImageColumn == null) || !(primaryImageColumn.DataValueType is ImageLookupDataValueType)) {
				return null;
			}
			return new EntitySchemaQueryExpression(_rootSchema, primaryImageColumn,
				columnPath + "." + primaryImageColumn.ColumnValueName);
		}

		/// <summary>
		/// Maps a macro to a query function. Previous/Next variants shift the caller's offset by
		/// -1/+1 around the Current variant. For example, PreviousWeek with offset 0 passes -1, and
		/// NextMonth with offset 2 passes 3.
		/// </summary>
		private EntitySchemaQueryFunction CreateFunctionByMacros(EntitySchemaQueryMacrosType macrosType, int offset = 0, 
			EntitySchemaQueryExpression expression = null) {
			switch (macrosType) {
				case EntitySchemaQueryMacrosType.CurrentUser:
					return CreateCurrentUserFunction();
				case EntitySchemaQueryMacrosType.CurrentUserContact:
					return CreateCurrentUserContactFunction();
				case EntitySchemaQueryMacrosType.Yesterday:
					return new EntitySchemaCurrentDateQueryFunction(this, expression, offset - 1);
				case EntitySchemaQueryMacrosType.Today:
					return new EntitySchemaCurrentDateQueryFunction(this, expression, offset);
				case EntitySchemaQueryMacrosType.Tomorrow:
					return new EntitySchemaCurrentDateQueryFunction(this, expression, offset + 1);
				case EntitySchemaQueryMacrosType.PreviousWeek:
					return new EntitySchemaStartOfCurrentWeekQueryFunction(this, expression, offset - 1);
				case EntitySchemaQueryMacrosType.CurrentWeek:
					return new EntitySchemaStartOfCurrentWeekQueryFunction(this, expression, offset);
				case EntitySchemaQueryMacrosType.NextWeek:
					return new EntitySchemaStartOfCurrentWeekQueryFunction(this, expression, offset + 1);
				case EntitySchemaQueryMacrosType.PreviousMonth:
					return new EntitySchemaStartOfCurrentMonthQueryFunction(this, expression, offset - 1);
				case EntitySchemaQueryMacrosType.CurrentMonth:
					return new EntitySchemaStartOfCurrentMonthQueryFunction(this, expression, offset);
				case EntitySchemaQueryMacrosType.NextMonth:
					return new EntitySchemaStartOfCurrentMonthQueryFunction(this, expression, offset + 1);
				case EntitySchemaQueryMacrosType.PreviousQuarter:
					return new EntitySchemaStartOfCurrentQuarterQueryFunction(this, expression, offset - 1);
				case EntitySchemaQueryMacrosType.CurrentQuarter:
					return new EntitySchemaStartOfCurrentQuarterQueryFunction(this, expression, offset);
				case EntitySchemaQueryMacrosType.NextQuarter:
					return new EntitySchemaStartOfCurrentQuarterQueryFunction(this, expression, offset + 1);
				case EntitySchemaQueryMacrosType.PreviousHalfYear:
					return new EntitySchemaStartOfCurrentHalfYearQueryFunction(this, expression, offset - 1);
				case EntitySchemaQueryMacrosType.CurrentHalfYear:
					return new EntitySchemaStartOfCurrentHalfYearQueryFunction(this, expression, offset);
				case EntitySchemaQueryMacrosType.NextHalfYear:
					return new EntitySchemaStartOfCurrentHalfYearQueryFunction(this, expression, offset + 1);
				case EntitySchemaQueryMacrosType.PreviousYear:
					return new EntitySchemaStartOfCurrentYearQueryFunction(this, expression, offset - 1);
				case EntitySchemaQueryMacrosType.CurrentYear:
					return new EntitySchemaStartOfCurrentYearQueryFunction(this, expression, offset);
				case EntitySchemaQueryMacrosType.NextYear:
					return new EntitySchemaStartOfCurrentYearQueryFunction(this, expression, offset + 1);
				case EntitySchemaQueryMacrosType.PreviousHour:
					return new EntitySchemaStartOfCurrentHourQueryFunction(this, expression, offset - 1);
				case EntitySchemaQueryMacrosType.CurrentHour:
					return new EntitySchemaStartOfCurrentHourQueryFunction(this, expression, offset);
				case EntitySchemaQueryMacrosType.NextHour:
					return new EntitySchemaStartOfCurrentHourQueryFunction(this, expression, offset + 1);
				// Date-part macros ignore offset and extract a single component of the expression.
				case EntitySchemaQueryMacrosType.Hour:
					return new EntitySchemaDatePartQueryFunction(this, EntitySchemaDatePartQueryFunctionInterval.Hour, expression);
				case EntitySchemaQueryMacrosType.HourMinute:
					return new EntitySchemaDatePartQueryFunction(this, EntitySchemaDatePartQueryFunctionInterval.HourMinute, expression);
				case EntitySchemaQueryMacrosType.DayOfMonth:
					return new EntitySchemaDatePartQueryFunction(this, EntitySchemaDatePartQueryFunctionInterval.Day, expression);
				case EntitySchemaQueryMacrosType.DayOfWeek:
					return new EntitySchemaDatePartQueryFunction(this, EntitySchemaDatePartQueryFunctionInterval.Weekday, expression);
				case EntitySchemaQueryMacrosType.Month:
					return new EntitySchemaDatePartQueryFunction(this, EntitySchemaDatePartQueryFunctionInterval.Month, expression);
				case EntitySchemaQueryMacrosType.Year:
					return new EntitySchemaDatePartQueryFunction(this, EntitySchemaDatePartQueryFunctionInterval.Year, expression);
				// All four day-of-year macros build the same function and ignore offset.
				case EntitySchemaQueryMacrosType.DayOfYearToday:
				case EntitySchemaQueryMacrosType.DayOfYearTodayPlusDaysOffset:
				case EntitySchemaQueryMacrosType.NextNDaysOfYear:
				case EntitySchemaQueryMacrosType.PreviousNDaysOfYear:
					return new EntitySchemaDateToCurrentYearQueryFunction(this, expression);
				// An unlisted macro type throws instead of returning null.
				default:
					throw new UnsupportedTypeException(macrosType.ToString());
			}
		}

		/// <summary>
		/// Marks the column as a lookup. A dotted path places the value column under the path's
		/// join part, and a plain path uses the column's own value name. Display and image
		/// expressions are built the same way in both branches.
		/// </summary>
		private void SetExpressionsForLookup(string columnPath, EntitySchemaQueryColumn queryColumn,
			EntitySchemaColumn schemaColumn) {
			if (columnPath.Contains(".")) {
				queryColumn.ValueExpression = new EntitySchemaQueryExpression(_rootSchema,
					schemaColumn,
					EntitySchemaQueryExpression.GetJoinPath(columnPath) + "." + schemaColumn.ColumnValueName);
				queryColumn.DisplayExpression = CreateDisplayExpression(schemaColumn, columnPath);
				queryColumn.PrimaryImageExpression = CreatePrimaryImageExpression(schemaColumn, columnPath);
			} else {
				queryColumn.ValueExpression = new EntitySchemaQueryExpression(_rootSchema, schemaColumn,
					schemaColumn.ColumnValueName);
				queryColumn.DisplayExpression = CreateDisplayExpression(schemaColumn, columnPath);
				queryColumn.PrimaryImageExpression = CreatePrimaryImageExpression(schemaColumn, columnPath);
			}
			queryColumn.IsLookup = true;
		}

		/// <summary>
		/// Coalesces the same reference column across several lookup paths. For parts A and B with
		/// primary column Id, the value expression is the first non-null of A.Id and B.Id, aliased
		/// as the column name plus "_Id". The display expression follows the same pattern with the
		/// display column.
		/// </summary>
		private void SetMultiLookupExpressionsForLookup(string[] columnPathParts, EntitySchemaQueryColumn queryColumn,
			EntitySchemaColumn schemaColumn) {
			string[] valueExpressions = new string[columnPathParts.Length];
			for (int i = 0; i < columnPathParts.Length; i++) {
				valueExpressions[i] = columnPathParts[i] + "." + schemaColumn.ReferenceSchema.GetDBPrimaryColumnName();
			}
			var valueCoalesceFunction = CreateCoalesceFunction(valueExpressions);
			valueCoalesceFunction.SpecifyQueryAlias(queryColumn.Name + "_" + schemaColumn.ReferenceSchema.GetDBPrimaryColumnName());
			// A coalesce over one expression is unwrapped to that expression, keeping a single
			// path a plain column.
			if (valueCoalesceFunction.Expressions.Count == 1) {
				queryColumn.ValueExpression = valueCoalesceFunction.Expressions[0];
			} else {
				queryColumn.ValueExpression = new EntitySchemaQueryExpression(valueCoalesceFunction);
			}
			string[] displayExpressions = new string[columnPathParts.Length];
			for (int i = 0; i < columnPathParts.Length; i++) {
				// The += appends to a null array slot, which in C# yields just the appended
				// string.
				displayExpressions[i] += columnPathParts[i] + "." + schemaColumn.ReferenceSchema.GetPrimaryDisplayColumnName();
			}
			var displayCoalesceFunction = CreateCoalesceFunction(displayExpressions);
			displayCoalesceFunction.SpecifyQueryAlias(queryColumn.Name + "_" + schemaColumn.ReferenceSchema.GetPrimaryDisplayColumnName());
			if (displayCoalesceFunction.Expressions.Count == 1) {
				queryColumn.DisplayExpression = displayCoalesceFunction.Expressions[0];
			} else {
				queryColumn.DisplayExpression = new EntitySchemaQueryExpression(displayCoalesceFunction);
			}
			queryColumn.IsLookup = true;
		}

		/// <summary>
		/// A non-lookup column coalesces the raw path parts into one visible value column. A lookup
		/// column gets separate value and display coalesces.
		/// </summary>
		private void SetExpressionsForMultiLookup(string[] columnPathParts, EntitySchemaQueryColumn queryColumn,
			EntitySchemaColumn schemaColumn) {
			if (!schemaColumn.IsLookupType) {
				var valueCoalesceFunction = CreateCoalesceFunction(columnPathParts);
				valueCoalesceFunction.SpecifyQueryAlias(queryColumn.Name);
				queryColumn.ValueExpression = valueCoalesceFunction.Expressions.Count == 1 ? valueCoalesceFunction.Expressions[0] : new EntitySchemaQueryExpression(valueCoalesceFunction);
				queryColumn.IsLookup = false;
				queryColumn.IsVisible = true;
				return;
			}
			SetMultiLookupExpressionsForLookup(columnPathParts, queryColumn, schemaColumn);
		}

		/// <summary>
		/// Gives a fresh Guid only where the UId is empty. Existing UIds are kept, so calling this
		/// again changes nothing.
		/// </summary>
		private void SpecifyUIds(EntitySchemaQueryColumn queryColumn) {
			if (queryColumn.UId.IsEmpty()) {
				queryColumn.UId = Guid.NewGuid();
			}
			if ((queryColumn.ValueExpression != null) && queryColumn.ValueExpression.UId.IsEmpty()) {
				queryColumn.ValueExpression.UId = Guid.NewGuid();
			}
			if (queryColumn.DisplayExpression != null && queryColumn.DisplayExpression.UId.IsEmpty()) {
				queryColumn.DisplayExpression.UId = Guid.NewGuid();
			}
			if (queryColumn.PrimaryImageExpression != null && queryColumn.PrimaryImageExpression.UId.IsEmpty()) {
				queryColumn.PrimaryImageExpression.UId = Guid.NewGuid();
			}
			if (queryColumn.SourceSchemaUIdExpression != null && queryColumn.SourceSchemaUIdExpression.UId.IsEmpty()) {
				queryColumn.SourceSchemaUIdExpression.UId = Guid.NewGuid();
			}
		}

		/// <summary>
		/// The name comes from the cleaned path, made unique among existing columns. The schema
		/// column is resolved after join-type symbols are stripped, so a marker in the path does
		/// not affect which column is found.
		/// </summary>
		private EntitySchemaQueryColumn CreateColumn(string columnPath) {
			var queryColumn = new EntitySchemaQueryColumn(Columns.GetUniqueName(columnPath.CleanUpColumnName()))
				{ Path = columnPath };
			EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(RegexJoinSymbols.Replace(columnPath, string.Empty));
			string[] columnPathParts = _rootSchema.GetMultiLookupPathParts(columnPath);
			// A path that splits into several multi-lookup parts takes precedence over the
			// single-lookup and plain-column cases.
			if (columnPathParts.Length > 1) {
				SetExpressionsForMultiLookup(columnPathParts, queryColumn, schemaColumn);
			} else if (schemaColumn.IsLookupType) {
				SetExpressionsForLookup(columnPath, queryColumn, schemaColumn);
			} else {
				queryColumn.ValueExpression = new EntitySchemaQueryExpression(_rootSchema, schemaColumn, columnPath);
			}
			SpecifyUIds(queryColumn);
			return queryColumn;
		}

		/// <summary>
		/// Looks up the column's value by name; a missing entry gives a null parameter. Lookup
		/// columns use the display value's type. A non-null value is converted to that type's CLR
		/// type, and a null value or unknown type is passed through unconverted.
		/// </summary>
		private QueryParameter CreateQueryParameter(Dictionary<string, Object> conditionValues,
			EntitySchemaQueryColumn queryColumn) {
			object parameterValue = null;
			string queryColumnName = queryColumn.Name;
			conditionValues.TryGetValue(queryColumnName, out parameterValue);
			DataValueType valueDataType = queryColumn.IsLookup ? 
				queryColumn.GetResultDataDisplayValueType(_rootSchema.DataValueTypeManager) : 
				queryColumn.GetResultDataValueType(_rootSchema.DataValueTypeManager);
			if ((parameterValue != null) && (valueDataType != null)) {
				var parameterType = valueDataType.ValueType;
				parameterValue = DataTypeUtilities.ValueAsType(parameterValue, parameterType);
			}
			return new QueryParameter(parameterValue) {
				ValueType = valueDataType
			};
		}

		/// <summary>
		/// A column backed directly by a schema column copies it. The copy is DB read-only when
		/// reached through a join or when the query renamed it, because neither can be written back
		/// to the root table.
		/// </summary>
		private EntitySchemaColumn CreateSchemaColumn(EntitySchemaQueryColumn queryColumn) {
			EntitySchemaColumn schemaColumn = null;
			EntitySchemaQueryExpression queryExpression = queryColumn.ValueExpression;
			if (queryExpression.ExpressionType == EntitySchemaQueryExpressionType.SchemaColumn) {
				schemaColumn = new EntitySchemaColumn(queryExpression.SchemaColumn) {
					IsDBReadOnly = !String.IsNullOrEmpty(queryExpression.JoinPath) ||
					               (queryExpression.SchemaColumn.Name != queryColumn.Name)
				};
			} else {
				// Computed expressions become virtual columns typed by their result, with a new
				// UId.
				var valueType = queryColumn.GetResultDataValueType(_rootSchema.DataValueTypeManager);
				schemaColumn = new EntitySchemaColumn(_schema, valueType) {
					IsVirtual = true,
					UId = Guid.NewGuid()
				};
			}
			schemaColumn.SetName(queryColumn.Name);
			return schemaColumn;
		}

		/// <summary>
		/// Chooses the display alias when the column shows display values, so ordering follows what
		/// is shown.
		/// </summary>
		private string GetOrderByColumnAlias(EntitySchemaQueryColumn queryColumn) {
			if (!queryColumn.UseDisplayValue) {
				return queryColumn.ValueExpression.QueryColumnAlias;
			}
			return queryColumn.DisplayExpression.QueryColumnAlias;
		}

		/// <summary>
		/// Maps entity column value names to the aliases the select query produced, for shallow
		/// loading.
		/// </summary>
		private EntitySchemaColumnMap GetEntitySchemaColumnMap() {
			EntitySchema schema = GetSchema();
			var loadColumnMap = new EntitySchemaColumnMap();
			// The primary column is mapped even when it is not a selecting column, as long as it
			// was forcibly added to the select.
			if (!PrimaryQueryColumn.IsSelecting && _primaryQueryColumnIsForciblySelected) {
				loadColumnMap.Add(PrimaryQueryColumn.Name, PrimaryQueryColumn.ValueExpression.QueryColumnAlias);
			}
			foreach (EntitySchemaColumn schemaColumn in schema.Columns) {
				// Every column of the schema is expected to have a query column with the same
				// name.
				var queryColumn = Columns.GetByName(schemaColumn.Name);
				var valueQueryExpression = queryColumn.ValueExpression;
				var displayQueryExpression = queryColumn.DisplayExpression;
				String schemaColumnStringValue = schemaColumn.ColumnValueName;
				String displayColumnStringValue = schemaColumn.DisplayColumnValueName;
				// When a column's value and display names are the same, one key cannot hold both.
				// Each expression is then keyed by its own alias.
				if (schemaColumnStringValue.Equals(displayColumnStringValue) && queryColumn.UseDisplayValue) {
					loadColumnMap.Add(valueQueryExpression.QueryColumnAlias, valueQueryExpression.QueryColumnAlias);
					if (displayQueryExpression != null) {
						loadColumnMap.Add(displayQueryExpression.QueryColumnAlias, displayQueryExpression.QueryColumnAlias);
					}
					if (queryColumn.PrimaryImageExpression != null) {
						var primaryImageExpression = queryColumn.PrimaryImageExpression.QueryColumnAlias;
						loadColumnMap.Add(primaryImageExpression, primaryImageExpression);
					}
					if (queryColumn.SourceSchemaUIdExpression != null) {
						var sourceSchemaUIdExpression = queryColumn.SourceSchemaUIdExpression.QueryColumnAlias;
						loadColumnMap.Add(sourceSchemaUIdExpression, sourceSchemaUIdExpression);
					}
					continue;
				}
				// Display, image and source-schema entries are added only when the column uses
				// display values.
				loadColumnMap.Add(schemaColumnStringValue, valueQueryExpression.QueryColumnAlias);
				if (!queryColumn.UseDisplayValue) continue;
				if (displayQueryExpression != null) {
					loadColumnMap.Add(displayColumnStringValue, displayQueryExpression.QueryColumnAlias);
				}
				if (queryColumn.PrimaryImageExpression != null) {
					loadColumnMap.Add(schemaColumn.PrimaryImageColumnValueName, queryColumn.PrimaryImageExpression.QueryColumnAlias);
				}
				if (queryColumn.SourceSchemaUIdExpression != null) {
					loadColumnMap.Add(schemaColumn.SourceSchemaUIdColumnValueName, queryColumn.SourceSchemaUIdExpression.QueryColumnAlias);
				}
			}
			return loadColumnMap;
		}

		/// <summary>
		/// Deep loading reads into the root schema with GetDeepColumnMap and Load. Shallow loading
		/// below reads into the query's own schema with LoadShallow.
		/// </summary>
		private EntityCollection GetEntitySchemaDeepLoadEntityCollection(UserConnection userConnection,
			IDataReader dataReader) {
			var entityCollection = new EntityCollection(userConnection, RootSchema);
			EntitySchemaColumnMap columnMap = GetDeepColumnMap();
			entityCollection.Load(dataReader, columnMap);
			return entityCollection;
		}

		private EntityCollection GetEntitySchemaEntityCollection(UserConnection userConnection,
			IDataReader dataReader) {
			var entityCollection = new EntityCollection(userConnection, GetSchema());
			var loadColumnMap = GetEntitySchemaColumnMap();
			entityCollection.LoadShallow(dataReader, loadColumnMap);
			return entityCollection;
		}

		private string GetSourceName(String sourceAlias) {
			return _aliasSources[sourceAlias];
		}

		/// <summary>
		/// Reserves room for the column name plus one separator char in the alias limit. Zero means
		/// no column budget. For example, with a limit of 30 and a column length of 10 the result
		/// is 19. Any result below 1 is raised to 2.
		/// </summary>
		private int GetJoinAliasMaxLength(string joinPath, int columnNameMaxLength) {
			if (columnNameMaxLength == 0) {
				return AliasMaxLength;
			}
			int maxLength = AliasMaxLength - columnNameMaxLength - 1;
			if (maxLength < 1) {
				return 2;
			}
			return maxLength;
		}

		/// <summary>
		/// An explicit join symbol in the path wins. Otherwise the join is inner only when both
		/// columns are DB-required and the previous join was inner, so one left outer join keeps
		/// all later joins in the chain outer.
		/// </summary>
		private JoinType GetJoinType(string joinPath, EntitySchemaColumn leftJoinColumn,
			EntitySchemaColumn rightJoinColumn, JoinType lastJoinType) {
			Match match = RegexJoinSymbols.Match(joinPath);
			if (match.Success) {
				switch (match.Value) {
					case ">":
						return JoinType.LeftOuter;
					case "=":
						return JoinType.Inner;
					case "<":
						return JoinType.RightOuter;
					case FullJoinSpecSymbol:
						return JoinType.FullOuter;
					case "*":
						return JoinType.Cross;
					default:
						// A matched symbol with no case here throws a localized unsupported-type
						// error.
						throw new UnsupportedTypeException(new Localizable("DorraVex.Core", "DBEngine.Exception.InvalidJoinType"), match.Value);
				}
			}
			if ((leftJoinColumn.IsDBRequirement) && (lastJoinType == JoinType.Inner)
			    && (rightJoinColumn.IsDBRequirement)) {
				return JoinType.Inner;
			}
			return JoinType.LeftOuter;
		}

		/// <summary>
		/// Replaces each join-type symbol with a letter so the symbols never reach an alias. The
		/// full-join symbol is replaced first.
		/// </summary>
		private string ReplaceJoinTypeSpecSymbols(string joinPath) {
			return joinPath.Replace(FullJoinSpecSymbol, "F")
				.Replace("=", "I")
				.Replace(">", "L")
				.Replace("<", "R")
				.Replace("*", "C");
		}

		/// <summary>
		/// The result is cached under the empty key in _currentAliases, so every later call returns
		/// the first alias. New candidates are made while _currentIsUniqueAliasFunc returns true,
		/// such as Base1, Base2 and so on. Once a candidate exceeds AliasMaxLength, the base loses
		/// its last char and the counter restarts.
		/// </summary>
		private String GetUniqueSourceAlias(String baseAlias) {
			baseAlias = ReplaceJoinTypeSpecSymbols(baseAlias);
			var sourceAlias = string.Empty;
			if (_currentAliases.TryGetValue(string.Empty, out sourceAlias)) {
				return sourceAlias;
			}
			int counter = 0;
			sourceAlias = baseAlias;
			while (_currentIsUniqueAliasFunc(sourceAlias)) {
				if (sourceAlias.Length > AliasMaxLength) {
					counter = 0;
					baseAlias = baseAlias.Substring(0, baseAlias.Length - 1);
				}
				sourceAlias = (baseAlias + (++counter).ToString());
			}
			_currentAliases.Add(string.Empty, sourceAlias);
			return sourceAlias;
		}

		/// <summary>
		/// Results are cached per join path. The alias is SchemaAliasPrefix plus the matched
		/// suffix, or the whole path, with join symbols replaced by letters.
		/// </summary>
		private string GetUniqueJoinAlias(string joinPath, int joinAliasMaxLength) {
			if (string.IsNullOrEmpty(joinPath)) {
				throw new ArgumentNullOrEmptyException(nameof(joinPath));
			}
			var joinAlias = string.Empty;
			if (_currentAliases.TryGetValue(joinPath, out joinAlias)) {
				return joinAlias;
			}
			Match match = _regexPathSufix.Match(joinPath);
			joinAlias = match.Success ? match.Groups["Sufix"].Value : joinPath;
			joinAlias = ReplaceJoinTypeSpecSymbols(joinAlias);
			joinAlias = SchemaAliasPrefix + joinAlias;
			int counter = 0;
			string joinAliasTmp;
			// An alias that is too long is cut to one char under the limit, so that adding the
			// counter reaches the limit exactly. For example, with a limit of 5, ABCDEFG becomes
			// ABCD and the first candidate is ABCD1.
			if (joinAlias.Length > joinAliasMaxLength) {
				joinAlias = joinAlias.Substring(0, joinAliasMaxLength - 1);
				joinAliasTmp = (joinAlias + (++counter));
			} else {
				joinAliasTmp = joinAlias;
			}
			// While candidates are taken, a candidate at the limit trims the base and resets the
			// counter. Continuing the example, if ABCD1 is taken the next candidate is ABC1. With
			// a limit of 2 or less no trimming is done and the counter simply grows.
			var hasToCleanAliasEnd = joinAliasMaxLength > 2;
			while (_currentIsUniqueAliasFunc(joinAliasTmp)) {
				if (hasToCleanAliasEnd && joinAliasTmp.Length >= joinAliasMaxLength) {
					counter = 0;
					joinAlias = joinAlias.Substring(0, joinAlias.Length - 1);
				}
				joinAliasTmp = (joinAlias + (++counter).ToString());
			}
			_currentAliases.Add(joinPath, joinAliasTmp);
			return joinAliasTmp;
		}

		private String GetUniqueJoinAlias(String joinPath) {
			return GetUniqueJoinAlias(joinPath, AliasMaxLength);
		}

		/// <summary>
		/// Throws for a non-lookup column, so callers can rely on a reference schema existing.
		/// </summary>
		private EntitySchema GetReferenceSchema(EntitySchemaColumn lookupSchemaColumn) {
			if (!lookupSchemaColumn.IsLookupType) {
				throw new InvalidTypeCastException(new Localizable("DorraVex.Core", "Common.Exception.ColumnMustHaveLookupType"));
			}
			return lookupSchemaColumn.ReferenceSchema;
		}

		/// <summary>
		/// Sends the paths of all query columns, including columns that are not selected, with a
		/// read operation to the security engine, and returns its records-by-right condition.
		/// </summary>
		private QueryCondition GetRightCondition(string schemaName, string sourceAlias, string primaryColumnName,
			bool useDenyRecordRights, AdminUnitRoleSources roleSourceMask) {
			var queryColumnNames = new List<string>();
			foreach (EntitySchemaQueryColumn queryColumn in Columns) {
				queryColumnNames.Add(queryColumn.Path);
			}
			var recordsByRightOptions = new RecordsByRightOptions() {
				EntitySchemaName = schemaName,
				EntitySchemaSourceAlias = sourceAlias,
				PrimaryColumnName = primaryColumnName,
				Operation = EntitySchemaRecordRightOperation.Read,
				UseDenyRecordRights = useDenyRecordRights,
				QueryColumnNames = queryColumnNames,
				AdminUnitRoleSources = roleSourceMask,
			};
			return _dbSecurityEngine.GetRecordsByRightCondition(recordsByRightOptions);
		}

		private QueryCondition GetRightCondition(string schemaName, string sourceAlias, string primaryColumnName) {
			EntitySchema schema = EntitySchemaManager.GetInstanceByName(schemaName);
			return GetRightCondition(schema, sourceAlias, primaryColumnName);
		}

		/// <summary>
		/// Without an explicit mask this overload passes 0 as the role source mask.
		/// </summary>
		private QueryCondition GetRightCondition(EntitySchema schema, string sourceAlias, string primaryColumnName) {
			return GetRightCondition(schema.Name, sourceAlias, primaryColumnName, schema.UseDenyRecordRights, 0);
		}

		private QueryCondition GetRightCondition(EntitySchema schema, string sourceAlias, string primaryColumnName,
			AdminUnitRoleSources roleSourceMask) {
			return GetRightCondition(schema.Name, sourceAlias, primaryColumnName, schema.UseDenyRecordRights,
				roleSourceMask);
		}

		/// <summary>
		/// Reads the real column when admin rights are off or the column is readable. Otherwise
		/// _nullConstValue stands in, keeping the select shape while hiding the data.
		/// </summary>
		private QueryColumnExpression GetQueryColumnExpressionByRight(string sourceAlias, string schemaColumnName,
			string schemaName) {
			if (!UseAdminRights || _dbSecurityEngine.GetIsEntitySchemaColumnReadingAllowed(schemaName, schemaColumnName)) {
				return new QueryColumnExpression(sourceAlias, schemaColumnName);
			}
			return _nullConstValue;
		}

		/// <summary>
		/// When the right schema cannot be read, the join compares that side's primary column
		/// instead of the requested one.
		/// </summary>
		private QueryColumnExpression GetJoinQueryColumnExpressionByRight(string sourceAlias,
			string schemaColumnName, EntitySchema schema, bool isRightSchemaReadingAllowed) {
			if (isRightSchemaReadingAllowed) {
				return GetQueryColumnExpressionByRight(sourceAlias, schemaColumnName, schema.Name);

			}
			return new QueryColumnExpression(sourceAlias, schema.GetPrimaryColumnName());
		}

		/// <summary>
		/// Finds the selecting column that produced an alias. A column showing display values is
		/// matched only by its display alias and never by its value alias. Throws when no column
		/// matches.
		/// </summary>
		private EntitySchemaQueryColumn GetQueryColumn(EntitySchemaQueryColumnCollection columns,
			string queryColumnAlias) {
			foreach (EntitySchemaQueryColumn queryColumn in columns) {
				if (!queryColumn.IsSelecting) continue;
				if (queryColumn.UseDisplayValue && (queryColumn.DisplayExpression != null)) {
					if (!queryColumn.DisplayExpression.QueryColumnAlias.Equals(queryColumnAlias)) continue;
					return queryColumn;
				}
				if (queryColumn.ValueExpression.QueryColumnAlias.Equals(queryColumnAlias)) {
					return queryColumn;
				}
			}
			throw new ItemNotFoundException(queryColumnAlias);
		}
		
		private QueryColumnExpression GetQueryColumnExpressionByRight(string sourceAlias, string schemaColumnName) {
			return GetQueryColumnExpressionByRight(sourceAlias, schemaColumnName, _aliasSources[sourceAlias]);
		}

		/// <summary>
		/// Decides whether a join path gets rights checks in additional-columns mode. Under the
		/// feature flag, the master record schema's path is excluded. Otherwise the path must be
		/// administrated by records itself, or appear with a trailing dot inside any administrated
		/// key; for example, Owner matches Owner.Account.
		/// </summary>
		private bool GetIsUseJoinAdditionalColumns(string joinPath) {
			if (JoinRightState != QueryJoinRightLevel.EnabledForAdditionalColumns) return false;
			if (GlobalAppSettings.FeatureDisableJoinRightsWhenUsingMasterRecords && _currentRootSchema.UseMasterRecordRights &&
				_currentRootSchema.MasterRecordSchemaName == joinPath) return false;
			if (_joinPathsAdministratedByRecords == null) return false;
			if (_joinPathsAdministratedByRecords.Contains(joinPath)) return true;
			string parentJoinPath = joinPath + ".";
			foreach (var key in _joinPathsAdministratedByRecords) {
				if (key.Contains(parentJoinPath)) return true;
			}
			return false;
		}
		
		/// <summary>
		/// Both the schema and the column must be readable.
		/// </summary>
		private bool GetIsEntitySchemaColumnReadingAllowed(string schemaName, string columnName) {
			return _dbSecurityEngine.GetIsEntitySchemaReadingAllowed(schemaName) &&
			       _dbSecurityEngine.GetIsEntitySchemaColumnReadingAllowed(schemaName, columnName);
		}

		/// <summary>
		/// Adds one join to the current select query and registers its alias against the right
		/// schema's name.
		/// </summary>
		private void AddJoin(EntitySchema leftSchema, string leftSourceAlias,
			string leftSchemaColumnName, EntitySchema rightSchema, string rightSourceAlias,
			string rightSchemaColumnName, JoinType joinType = JoinType.LeftOuter, bool isUseJoinAdditionalColumns = true) {
			// Readability is checked only under admin rights; otherwise both sides count as
			// readable.
			bool isRightSchemaReadingAllowed = !UseAdminRights ||
			                                   GetIsEntitySchemaColumnReadingAllowed(rightSchema.Name, rightSchemaColumnName);
			bool isLeftSchemaReadingAllowed = !UseAdminRights ||
			                                  GetIsEntitySchemaColumnReadingAllowed(leftSchema.Name, leftSchemaColumnName);
			// An unreadable right schema is joined as SysEmpty under the same alias, so later
			// references to the alias still resolve.
			Join join = _currentSelectQuery.Join(joinType,
					isRightSchemaReadingAllowed ? rightSchema.Name : "SysEmpty")
				.As(rightSourceAlias);
			join.On(GetJoinQueryColumnExpressionByRight(
					rightSourceAlias, rightSchemaColumnName, rightSchema, isRightSchemaReadingAllowed))
				.IsEqual(GetJoinQueryColumnExpressionByRight(
					leftSourceAlias, leftSchemaColumnName, leftSchema, isLeftSchemaReadingAllowed));
			AddAliasSource(rightSourceAlias, rightSchema.Name);
			var schema = rightSchema;
			// Record-rights conditions apply when the right side is readable under admin rights
			// and join rights are either disabled or enabled for additional columns with this join
			// flagged, and the schema is administrated by records.
			if (isRightSchemaReadingAllowed && UseAdminRights) {
				if (JoinRightState == QueryJoinRightLevel.Disabled || 
					(JoinRightState == QueryJoinRightLevel.EnabledForAdditionalColumns && isUseJoinAdditionalColumns)) {
					if (_dbSecurityEngine.GetIsEntitySchemaAdministratedByRecords(schema.Name)) {
						QueryCondition rightCondition = GetRightCondition(schema,
							rightSourceAlias, rightSchema.GetDBPrimaryColumnName());
						if (rightCondition != null) {
							// The rights condition is attached with AND inside the join's ON
							// clause. Failing rows become null-joined rather than filtered from
							// the result.
							rightCondition.LogicalOperation = LogicalOperation.And;
							join.Condition.Add(rightCondition);
						}
					}
				}
			}
		}
	}

	#endregion
}
