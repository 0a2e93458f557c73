/*
 * Turns one entity schema query filter, made of a left expression, a comparison type and zero or
 * more right expressions, into a database QueryCondition tree through CreateQueryCondition. The
 * shape of the condition depends on the left expression's result data type, the DB engine's rules
 * about empty strings, LIKE-only types and upper-casing, and whether date-time parameters must be
 * trimmed to dates. The LeftExpression and ParentQuery setters keep the left expression linked to
 * the same parent query. WriteMetaData and ApplyMetaDataValue save and restore the filter under
 * short property keys, and Clone goes through the copy constructor.
 */
namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;
	using Core.DB;
	using DorraVex.Core.Entities.Optimization.Enums;

	#region Class: EntitySchemaQueryFilter

	/// <summary>
	/// Represents represents query filter of <see cref="EntitySchemaQuery"/>.
	/// </summary>
	public class EntitySchemaQueryFilter : MetaItem, IEntitySchemaQueryFilterItem
	{

		#region Constants: Private

		/// <summary>
		/// These four constants are the keys under which WriteMetaData stores the left expression,
		/// right expressions, comparison type and enabled flag, and which ApplyMetaDataValue
		/// matches on read. Both methods must use the same key for a value to round-trip.
		/// </summary>
		private const string LeftExpressionPropertyName = "M1";

		private const string RightExpressionsPropertyName = "M2";

		private const string ComparisonTypePropertyName = "M3";

		private const string IsEnabledPropertyName = "M4";

		#endregion

		#region Fields: Private

		private EntitySchemaQueryExpression _leftExpression;

		/// <summary>
		/// Stays null until the RightExpressions getter first runs. The copy constructor and
		/// AddUsingJoinedExpressions read this field directly so that they don't create an empty
		/// collection as a side effect.
		/// </summary>
		private EntitySchemaQueryExpressionCollection _rightExpressions;

		/// <summary>
		/// A new filter starts enabled, and the setter is not involved, so setting this initial
		/// value never resets the parent query.
		/// </summary>
		private bool _isEnabled = true;

		private EntitySchemaQuery _parentQuery;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes new instance of <see cref="EntitySchemaQueryFilter"/>.
		/// </summary>
		public EntitySchemaQueryFilter() {
		}

		/// <summary>
		/// Initializes new instance of <see cref="EntitySchemaQueryFilter"/>.
		/// </summary>
		public EntitySchemaQueryFilter(FilterComparisonType comparisonType) {
			// Only sets the comparison type. The expressions stay empty, so CreateQueryCondition
			// will fail on any comparison that indexes RightExpressions[0] until they are filled.
			ComparisonType = comparisonType;
		}

		/// <summary>
		/// Initializes new instance of <see cref="EntitySchemaQueryFilter"/>.
		/// </summary>
		/// <param name="source">Source for copying and creating new instance.</param>
		public EntitySchemaQueryFilter(EntitySchemaQueryFilter source)
			: base(source) {
			// The left expression is cloned through its own copy constructor, so changing the
			// copy's expression leaves the source unchanged.
			if (source.LeftExpression != null) {
				LeftExpression = new EntitySchemaQueryExpression(source.LeftExpression);
			}
			// Reads the field rather than the property, so a source that never created right
			// expressions produces a copy that hasn't either.
			if (source._rightExpressions != null) {
				_rightExpressions = new EntitySchemaQueryExpressionCollection(source.RightExpressions);
			}
			ComparisonType = source.ComparisonType;
			TrimDateTimeParameterToDate = source.TrimDateTimeParameterToDate;
			IsEnabled = source.IsEnabled;
			// Assigned last on purpose: the ParentQuery setter pushes the parent onto the
			// LeftExpression assigned above, so the cloned expression ends up linked to the same
			// query as the source.
			ParentQuery = source.ParentQuery;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Left expression of condition.
		/// </summary>
		public EntitySchemaQueryExpression LeftExpression {
			get { return _leftExpression; }
			set {
				// Whenever a non-null expression is assigned, it inherits this filter's current
				// ParentQuery, so the left expression and the filter always point at the same
				// query.
				_leftExpression = value;
				if (_leftExpression != null) {
					_leftExpression.ParentQuery = ParentQuery;
				}
			}
		}

		/// <summary>
		/// Right expressions of condition.
		/// </summary>
		public EntitySchemaQueryExpressionCollection RightExpressions {
			// Created on first read and bound to the ParentQuery at that moment. The ParentQuery
			// setter updates only LeftExpression, so a collection created earlier keeps the parent
			// it was built with.
			get { return _rightExpressions ?? (_rightExpressions = new EntitySchemaQueryExpressionCollection(ParentQuery)); }
		}

		/// <summary>
		/// Type of comparison.
		/// </summary>
		public FilterComparisonType ComparisonType {
			get; set;
		}

		/// <summary>
		/// Type of group filter comparison.
		/// </summary>
		public FilterAggregationType AggregationType {
			get; set;
		}

		/// <summary>
		/// Filter activity value.
		/// </summary>
		public bool IsEnabled {
			get { return _isEnabled; }
			// Every assignment, including those from the copy constructor, ApplyMetaDataValue and
			// SetEnabled, goes through here and may reset the parent's select query.
			set {
				_isEnabled = value;
				// The parent's built select query is thrown away only when this global setting is
				// on and a parent exists.
				if (GlobalAppSettings.FeatureEsqResetSelectQueryWhenFilterStateChanged) {
					ParentQuery?.ResetSelectQuery();
				}
			}
		}

		/// <summary>
		/// Entity schema query instance for which filters are created.
		/// </summary>
		public EntitySchemaQuery ParentQuery {
			get { return _parentQuery; }
			set {
				// Setting the parent also moves the existing left expression to it. Right
				// expressions are not updated here.
				_parentQuery = value;
				if (LeftExpression != null) {
					LeftExpression.ParentQuery = _parentQuery;
				}
			}
		}

		/// <summary>
		/// Trim date time parameter to date in <see cref="CreateQueryCondition"/>.
		/// </summary>
		public bool TrimDateTimeParameterToDate { get; set; }

		/// <summary>
		/// Describes available optimizations with <see cref="DorraVex.Core.DB.QueryCondition"/> building for the query.
		/// </summary>
		public OptimizeFilterMode OptimizeFilterMode { get; internal set; }

		#endregion

		#region Methods: Private

		#region Query Condition Methods

		/// <summary>
		/// Builds the null test. The right-hand value is the left type's DefValue rather than a SQL
		/// null whenever the branch below chooses Equal.
		/// </summary>
		private QueryCondition CreateIsNullQueryCondition(DBSecurityEngine dbSecurityEngine) {
			var queryCondition = new QueryCondition {
				LeftExpression = LeftExpression.CreateQueryColumnExpression(dbSecurityEngine)
			};
			UserConnection userConnection = dbSecurityEngine.UserConnection;
			DataValueType leftExpressionType = LeftExpression.GetResultDataValueType(userConnection.DataValueTypeManager);
			// Text columns on engines that keep empty strings apart from NULL, and all numeric
			// types, compare with Equal against the type's DefValue. Any other type gets a plain
			// IS NULL. CreateQueryCondition negates this result for IsNotNull.
			if (IsNeedUseEqualForEmptyString(userConnection) || leftExpressionType is NumericDataValueType) {
				queryCondition.ConditionType = QueryConditionType.Equal;
				queryCondition.RightExpressions.Add(Column.Parameter(leftExpressionType.DefValue));
			} else {
				queryCondition.ConditionType = QueryConditionType.IsNull;
			}
			return queryCondition;
		}

		private QueryCondition CreateMaxSizeTextIsNullQueryCondition(DBSecurityEngine dbSecurityEngine) {
			// Max-size text is tested by its data length: the condition reads DataLength(column) =
			// 0. IsNotNull wraps it in Not.
			var dataLengthQueryFunction = new DataLengthQueryFunction(LeftExpression.CreateQueryColumnExpression(dbSecurityEngine));
			var queryCondition = new QueryCondition {
				LeftExpression = new QueryColumnExpression(dataLengthQueryFunction),
				ConditionType = QueryConditionType.Equal,
				RightExpressions = {
					Column.Parameter(0, "Integer")
				}
			};
			return queryCondition;
		}

		/// <summary>
		/// Used for Equal on types the engine can compare only with LIKE when there are several
		/// right expressions. Each value gets its own Like condition inside one Block.
		/// </summary>
		private QueryCondition CreateBlockLikeConditions(DBSecurityEngine dbSecurityEngine) {
			var resultCondition = new QueryCondition {
				ConditionType = QueryConditionType.Block
			};
			UserConnection userConnection = dbSecurityEngine.UserConnection;
			DataValueType leftExpressionType = LeftExpression.GetResultDataValueType(userConnection.DataValueTypeManager);
			foreach (EntitySchemaQueryExpression rightExpression in RightExpressions) {
				QueryCondition queryCondition = CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Like, rightExpression);
				// The first condition keeps its default logical operation and every later one is
				// joined with Or. Three values give Like a OR Like b OR Like c.
				if (resultCondition.Count > 0) {
					queryCondition.LogicalOperation = Common.LogicalOperation.Or;
				}
				resultCondition.Add(queryCondition);
			}
			return resultCondition;
		}

		private QueryCondition CreateEqualQueryCondition(DBSecurityEngine dbSecurityEngine, bool isNot = false) {
			// The checks run in a fixed order: trimming a date-time parameter to a date, then an
			// empty-string parameter on engines that treat empty strings as NULL (which becomes IS
			// NULL), then LIKE-only types, and only after these the plain Equal or In.
			if (IsNeededTrimDateTimeParameterCondition(dbSecurityEngine.UserConnection)) {
				return CreateEqualSchemaColumnDateQueryCondition(dbSecurityEngine);
			} if (IsNeededUseIsNullForEmptyString(dbSecurityEngine.UserConnection)) {
				return new QueryCondition {
					LeftExpression = LeftExpression.CreateQueryColumnExpression(dbSecurityEngine),
					ConditionType = QueryConditionType.IsNull
				};
			} if (IsNeededUseOnlyLikeComparison(dbSecurityEngine.UserConnection)) {
				// With one right expression the single Like comparison is used. With more, the
				// Or-joined block is used, because CreateComparisonQueryCondition throws when
				// given more than one.
				if (RightExpressions.Count > 1) {
					return CreateBlockLikeConditions(dbSecurityEngine);
				}
				return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Like);
			}
			// A single sub-query on the right can return many rows, so it is treated like a list.
			// Three parameters give In, one sub-query gives In, and one parameter gives Equal.
			bool hasRightExpressionSubQueries = RightExpressions.Count == 1 && RightExpressions[0].ExpressionType == EntitySchemaQueryExpressionType.SubQuery;
			var resultCondition = new QueryCondition {
				LeftExpression = LeftExpression.CreateQueryColumnExpression(dbSecurityEngine),
				ConditionType = RightExpressions.Count > 1 || hasRightExpressionSubQueries
					? QueryConditionType.In
					: QueryConditionType.Equal,
			};
			// All right expressions are converted and added in their order. Upper-case wrapping
			// happens last, after both sides of the condition exist.
			resultCondition.RightExpressions.AddRange(RightExpressions.CreateQueryColumnExpression(dbSecurityEngine));
			WrapInUpperFunctionIfNeed(dbSecurityEngine.UserConnection, resultCondition);
			return resultCondition;
		}

		private QueryColumnExpression WrapInUpperFunction(QueryColumnExpression expression) {
			// Wraps the given column expression in an UPPER function call and returns a new column
			// expression that holds it.
			UpperQueryFunction upperFunction = new UpperQueryFunction(expression);
			return new QueryColumnExpression(upperFunction);
		}

		private void WrapInUpperFunctionIfNeed(UserConnection userConnection, QueryCondition condition) {
			if (IsNeedWrapInUpperFunction(userConnection)) {
				// Both sides are replaced, not only the left one, so the comparison is made
				// between upper-cased values on each side.
				condition.LeftExpression = WrapInUpperFunction(condition.LeftExpression);
				if (condition.HasRightExpressions) {
					QueryColumnExpressionCollection rightExpressions = condition.RightExpressions;
					// The count is read once and each slot is overwritten in place, so the order
					// of the right expressions is kept.
					for (int i = 0, count = rightExpressions.Count; i < count; i++) {
						rightExpressions[i] = WrapInUpperFunction(rightExpressions[i]);
					}
				}
			}
		}

		private QueryCondition CreateNotEqualQueryCondition(DBSecurityEngine dbSecurityEngine) {
			UserConnection userConnection = dbSecurityEngine.UserConnection;
			// The left type is read before any branch runs, because the lookup check near the end
			// needs it. This line also requires a non-null LeftExpression.
			DataValueType leftExpressionType = LeftExpression.GetResultDataValueType(userConnection.DataValueTypeManager);
			if (IsNeededTrimDateTimeParameterCondition(dbSecurityEngine.UserConnection)) {
				return CreateNotEqualSchemaColumnDateQueryCondition(dbSecurityEngine);
			} if (IsNeededUseIsNullForEmptyString(dbSecurityEngine.UserConnection)) {
				return new QueryCondition {
					LeftExpression = LeftExpression.CreateQueryColumnExpression(dbSecurityEngine),
					ConditionType = QueryConditionType.IsNull,
					IsNot = true
				};
			} else if (IsNeededUseOnlyLikeComparison(dbSecurityEngine.UserConnection)) {
				// The LIKE-only path supports just one right expression here. With two or more,
				// CreateComparisonQueryCondition throws.
				return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Like).Not();
			}
			var resultCondition = new QueryCondition {
				LeftExpression = LeftExpression.CreateQueryColumnExpression(dbSecurityEngine)
			};
			// Several values become NOT IN. A single value becomes NotEqual.
			if (RightExpressions.Count > 1) {
				resultCondition.ConditionType = QueryConditionType.In;
				resultCondition.IsNot = true;
			} else {
				resultCondition.ConditionType = QueryConditionType.NotEqual;
			}
			resultCondition.RightExpressions.AddRange(RightExpressions.CreateQueryColumnExpression(dbSecurityEngine));
			WrapInUpperFunctionIfNeed(dbSecurityEngine.UserConnection, resultCondition);
			// True when any right expression has a null ParameterValue.
			bool hasParameterExpression = RightExpressions.Any(expression => expression.ParameterValue == null);
			// The NOT-EQUAL-or-NULL form is used only for lookup columns, only when every right
			// expression has a non-null ParameterValue, and only when the global setting is on.
			bool useIsNullOrNotEqualCondition = leftExpressionType.IsLookup && !hasParameterExpression && GlobalAppSettings.UseLookupNotEqualOrNullQueryCondition;
			if (useIsNullOrNotEqualCondition) {
				// Builds a Block of the form (column <> value OR <null test>). The null test comes
				// from CreateIsNullQueryCondition, so it follows the same Equal-to-DefValue or IS
				// NULL rule as IsNull filters.
				var queryCondition = new QueryCondition(QueryConditionType.Block);
				QueryCondition isNullQueryCondition = CreateIsNullQueryCondition(dbSecurityEngine);
				isNullQueryCondition.LogicalOperation = Common.LogicalOperation.Or;
				queryCondition.Add(resultCondition);
				queryCondition.Add(isNullQueryCondition);
				return queryCondition;
			}
			return resultCondition;
		}

		private QueryCondition CreateSchemaColumnDateComparisonQueryCondition(DBSecurityEngine dbSecurityEngine, QueryConditionType conditionType,
				DateTime parameterValue, DataValueType parameterType = null) {
			// Compares the left column with a single date-time parameter. When parameterType is
			// null, the parameter's type name falls back to "DateTime". Otherwise the given type's
			// Name is used.
			var resultCondition = new QueryCondition {
				LeftExpression = LeftExpression.CreateQueryColumnExpression(dbSecurityEngine),
				ConditionType = conditionType,
				RightExpressions = {
					new QueryParameter(parameterValue) {
						ValueTypeName = parameterType == null ? "DateTime" : parameterType.Name
					}
				}
			};
			return resultCondition;
		}

		private QueryCondition CreateComparisonQueryCondition(DBSecurityEngine dbSecurityEngine, QueryConditionType conditionType,
				EntitySchemaQueryExpression rightExpression) {
			var resultCondition = new QueryCondition {
				LeftExpression = LeftExpression.CreateQueryColumnExpression(dbSecurityEngine),
				ConditionType = conditionType
			};
			// Compares the left column with exactly the right expression it is given, which lets
			// CreateBlockLikeConditions call it once per value.
			resultCondition.RightExpressions.Add(rightExpression.CreateQueryColumnExpression(dbSecurityEngine));
			WrapInUpperFunctionIfNeed(dbSecurityEngine.UserConnection, resultCondition);
			return resultCondition;
		}

		private QueryCondition CreateComparisonQueryCondition(DBSecurityEngine dbSecurityEngine, QueryConditionType conditionType) {
			// Comparisons with one operand accept at most one right expression. The method then
			// reads RightExpressions[0], so at least one must exist as well.
			if (RightExpressions.Count > 1) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"EntitySchemaQueryFilter.Exception.MoreThanOneRightExpression"), conditionType.ToString());
			}
			return CreateComparisonQueryCondition(dbSecurityEngine, conditionType, RightExpressions[0]);
		}

		private QueryCondition CreateBetweenQueryCondition(DBSecurityEngine dbSecurityEngine) {
			// Between needs exactly two right expressions, taken in their order as the lower and
			// upper bound. Any other count throws before anything is built.
			if (RightExpressions.Count != 2) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"EntitySchemaQueryFilter.Exception.MustHaveTwoExpressions"), QueryConditionType.Between.ToString());
			}
			var resultCondition = new QueryCondition {
				LeftExpression = LeftExpression.CreateQueryColumnExpression(dbSecurityEngine),
				ConditionType = QueryConditionType.Between
			};
			resultCondition.RightExpressions.AddRange(RightExpressions.CreateQueryColumnExpression(dbSecurityEngine));
			WrapInUpperFunctionIfNeed(dbSecurityEngine.UserConnection, resultCondition);
			return resultCondition;
		}

		private QueryCondition CreateExistsQueryCondition(DBSecurityEngine dbSecurityEngine) {
			if (RightExpressions.Count > 1) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"EntitySchemaQueryFilter.Exception.MoreThanOneRightExpression"), QueryConditionType.Exist.ToString());
			}
			// Exists has no left expression. Its only operand, usually a sub-query, goes among the
			// right expressions.
			var resultCondition = new QueryCondition(QueryConditionType.Exist);
			resultCondition.RightExpressions.AddRange(RightExpressions.CreateQueryColumnExpression(dbSecurityEngine));
			WrapInUpperFunctionIfNeed(dbSecurityEngine.UserConnection, resultCondition);
			return resultCondition;
		}

		private QueryCondition CreateEqualSchemaColumnDateQueryCondition(DBSecurityEngine dbSecurityEngine) {
			AppConnection appConnection = dbSecurityEngine.UserConnection.AppConnection;
			EntitySchemaQueryExpression expression = RightExpressions[0];
			// The cast requires the single right parameter to hold a DateTime.
			// IsNeededTrimDateTimeParameterCondition has already ensured there is exactly one
			// right expression and that it is a parameter.
			var parameterValue = (DateTime)expression.ParameterValue;
			var resultCondition = new QueryCondition(QueryConditionType.Block);
			// When the parameter is forced to the Date type, one Equal comparison against the
			// trimmed value, typed as that forced type, is enough.
			if (expression.ParameterValueForcedType is DateDataValueType) {
				resultCondition.Add(CreateSchemaColumnDateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Equal,
					DorraVex.Common.DateTimeUtilities.DateTimeToDate(parameterValue, 0, appConnection.UseUtcForDate), expression.ParameterValueForcedType));
				return resultCondition;
			}
			DataValueType dateTimeDataValueType = GetDateTimeDataValueType(dbSecurityEngine);
			// For a date-time column the match becomes a half-open range: column >=
			// DateTimeToDate(p, 0) AND column < DateTimeToDate(p, 1). This catches every time
			// within the span the two values mark.
			resultCondition.Add(CreateSchemaColumnDateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.GreaterOrEqual,
				DorraVex.Common.DateTimeUtilities.DateTimeToDate(parameterValue, 0, appConnection.UseUtcForDate), dateTimeDataValueType));
			QueryCondition dateLessQueryCondition = CreateSchemaColumnDateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Less,
				DorraVex.Common.DateTimeUtilities.DateTimeToDate(parameterValue, 1, appConnection.UseUtcForDate), dateTimeDataValueType);
			dateLessQueryCondition.LogicalOperation = Common.LogicalOperation.And;
			resultCondition.Add(dateLessQueryCondition);
			return resultCondition;
		}

		private QueryCondition CreateNotEqualSchemaColumnDateQueryCondition(DBSecurityEngine dbSecurityEngine) {
			AppConnection appConnection = dbSecurityEngine.UserConnection.AppConnection;
			EntitySchemaQueryExpression expression = RightExpressions[0];
			var parameterValue = (DateTime)expression.ParameterValue;
			var resultCondition = new QueryCondition(QueryConditionType.Block);
			if (expression.ParameterValueForcedType is DateDataValueType) {
				resultCondition.Add(CreateSchemaColumnDateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.NotEqual,
					DorraVex.Common.DateTimeUtilities.DateTimeToDate(parameterValue, 0, appConnection.UseUtcForDate), expression.ParameterValueForcedType));
				return resultCondition;
			}
			DataValueType dateTimeDataValueType = GetDateTimeDataValueType(dbSecurityEngine);
			// The negation of the Equal range: column < DateTimeToDate(p, 0) OR column >=
			// DateTimeToDate(p, 1), joined with Or by the line below.
			resultCondition.Add(CreateSchemaColumnDateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Less,
				DorraVex.Common.DateTimeUtilities.DateTimeToDate(parameterValue, 0, appConnection.UseUtcForDate), dateTimeDataValueType));
			QueryCondition dateGreaterOrEqualCondition = CreateSchemaColumnDateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.GreaterOrEqual,
				DorraVex.Common.DateTimeUtilities.DateTimeToDate(parameterValue, 1, appConnection.UseUtcForDate), dateTimeDataValueType);
			dateGreaterOrEqualCondition.LogicalOperation = Common.LogicalOperation.Or;
			resultCondition.Add(dateGreaterOrEqualCondition);
			return resultCondition;
		}

		#endregion

		private bool IsNeededTrimDateTimeParameterCondition(UserConnection userConnection) {
			// Trimming applies only when the flag is set and there is exactly one right
			// expression. With zero or several, the normal comparison paths are used.
			if (!TrimDateTimeParameterToDate || RightExpressions.Count != 1) {
				return false;
			}
			EntitySchemaQueryExpression rightExpression = RightExpressions[0];
			// A TimeSpan parameter is never trimmed, because the date branches cast the value to
			// DateTime.
			if (rightExpression.ParameterValue is TimeSpan) {
				return false;
			}
			// Both conditions must hold: the left side must produce a DateTime type and the right
			// side must be a plain parameter. Trimming doesn't apply when comparing with a column
			// or a sub-query.
			bool requiresConvert = LeftExpression.GetResultDataValueType(userConnection.DataValueTypeManager) is DateTimeDataValueType &&
					rightExpression.ExpressionType == EntitySchemaQueryExpressionType.Parameter;
			return requiresConvert;
		}

		private bool IsNeededUseOnlyLikeComparison(UserConnection userConnection) {
			if (LeftExpression != null) {
				DataValueType leftType = LeftExpression.GetResultDataValueType(userConnection.DataValueTypeManager);
				// The DB engine decides, per left data type, whether this type can be compared
				// only with LIKE.
				bool onlyLike = userConnection.DBEngine.GetIsOnlyLikeComparison(leftType);
				return onlyLike;
			}
			return false;
		}

		/// <summary>
		/// Applies only on engines where an empty string equals NULL, to a text left side and a
		/// single parameter on the right.
		/// </summary>
		private bool IsNeededUseIsNullForEmptyString(UserConnection userConnection) {
			if (LeftExpression != null) {
				DBEngine dbEngine = userConnection.DBEngine;
				if (dbEngine.IsEmptyStringEqualNull) {
					DataValueType leftType = LeftExpression.GetResultDataValueType(userConnection.DataValueTypeManager);
					if (leftType is TextDataValueType && RightExpressions.Count == 1) {
						EntitySchemaQueryExpression rightExpression = RightExpressions[0];
						if (rightExpression.ExpressionType == EntitySchemaQueryExpressionType.Parameter) {
							// Compares by value, so this holds when the parameter equals the
							// default value or the empty string.
							return Equals(rightExpression.ParameterValue, leftType.DefValue ?? string.Empty);
						}
					}
				}
			}
			return false;
		}

		private bool IsNeedUseEqualForEmptyString(UserConnection userConnection) {
			// True for text columns on engines that keep empty strings and NULL apart.
			// CreateIsNullQueryCondition uses it to compare with DefValue instead of emitting IS
			// NULL.
			bool result = LeftExpression != null && !userConnection.DBEngine.IsEmptyStringEqualNull
					&& LeftExpression.GetResultDataValueType(userConnection.DataValueTypeManager) is TextDataValueType;
			return result;
		}

		private bool IsNeedWrapInUpperFunction(UserConnection userConnection) {
			// A null LeftExpression gives null here, which is not a TextDataValueType, so the
			// result is false without asking the engine. For text, the engine decides based on
			// this filter.
			bool result = LeftExpression?.GetResultDataValueType(userConnection.DataValueTypeManager) is TextDataValueType &&
					userConnection.DBEngine.NeedWrapFilterTextInUpperFunction(this);
			return result;
		}

		private bool IsMaxSizeTextDataValueType(DBSecurityEngine dbSecurityEngine) {
			// Only a text type with IsMaxSize set counts. Any other type, or a non-text type,
			// gives false.
			var leftDataValueType = LeftExpression.GetResultDataValueType(dbSecurityEngine.UserConnection.DataValueTypeManager) as TextDataValueType;
			return leftDataValueType != null && leftDataValueType.IsMaxSize;
		}

		private DataValueType GetDateTimeDataValueType(DBSecurityEngine dbSecurityEngine) {
			// Looks up the DateTime data value type by its UId, to type the parameters of the
			// trimmed date comparisons.
			return dbSecurityEngine.UserConnection.DataValueTypeManager.GetInstanceByUId(DataValueType.DateTimeDataValueTypeUId);
		}

		protected override void ApplyMetaDataValue(Common.DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// The base class reads its own values first. Here only the four known keys are handled
			// and any other name is ignored.
			switch (reader.CurrentName) {
				case ComparisonTypePropertyName:
					ComparisonType = reader.GetEnumValue<FilterComparisonType>();
					break;
				case IsEnabledPropertyName:
					IsEnabled = reader.GetBoolValue();
					break;
				case LeftExpressionPropertyName:
					// The expression is created before ReadInto so that its ParentQuery is set by
					// the setter. ReadInto and ReadOut enclose the nested object it reads from.
					LeftExpression = new EntitySchemaQueryExpression();
					reader.ReadInto();
					LeftExpression.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case RightExpressionsPropertyName:
					reader.ReadInto();
					// Reads into the lazily created collection. Values that are already there are
					// not cleared here.
					RightExpressions.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		public override void WriteMetaData(DorraVex.Common.DataWriter writer) {
			base.WriteMetaData(writer);
			// The third arguments pair ComparisonType with FilterComparisonType.IsNull and
			// IsEnabled with true.
			writer.WriteValue(ComparisonTypePropertyName, ComparisonType, FilterComparisonType.IsNull);
			writer.WriteValue(IsEnabledPropertyName, IsEnabled, true);
			// The left expression is written only when it is present, so ApplyMetaDataValue leaves
			// it null on read.
			if (LeftExpression != null) {
				writer.WriteStartObject(LeftExpressionPropertyName);
				LeftExpression.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
			// Right expressions are always written, even when empty, because reading the property
			// creates the collection.
			writer.WriteStartObject(RightExpressionsPropertyName);
			RightExpressions.WriteMetaData(writer);
			writer.WriteFinishObject();
		}

		#endregion

		#region Methods: Public

		/// <see cref="MetaItem.Clone()"/>
		public override object Clone() {
			// Cloning goes through the copy constructor, so the clone shares the source's
			// ParentQuery but has its own copies of the expressions.
			return new EntitySchemaQueryFilter(this);
		}

		/// <summary>
		/// Creates and returns query condition.
		/// </summary>
		/// <param name="dbSecurityEngine">Database engine for creating query condition.</param>
		/// <returns>Query condition.</returns>
		public QueryCondition CreateQueryCondition(DBSecurityEngine dbSecurityEngine) {
			UserConnection userConnection = dbSecurityEngine.UserConnection;
			AppConnection appConnection = userConnection.AppConnection;
			// Every comparison type is mapped to one condition builder. The Not* variants reuse
			// the positive builder and negate the result with Not().
			switch (ComparisonType) {
				case FilterComparisonType.IsNull:
					// Max-size text columns are checked by data length instead of IS NULL.
					if (IsMaxSizeTextDataValueType(dbSecurityEngine)) {
						return CreateMaxSizeTextIsNullQueryCondition(dbSecurityEngine);
					}
					return CreateIsNullQueryCondition(dbSecurityEngine);
				case FilterComparisonType.IsNotNull:
					if (IsMaxSizeTextDataValueType(dbSecurityEngine)) {
						return CreateMaxSizeTextIsNullQueryCondition(dbSecurityEngine).Not();
					}
					return CreateIsNullQueryCondition(dbSecurityEngine).Not();
				case FilterComparisonType.Equal:
					return CreateEqualQueryCondition(dbSecurityEngine);
				case FilterComparisonType.NotEqual:
					return CreateNotEqualQueryCondition(dbSecurityEngine);
				case FilterComparisonType.Less:
					// With trimming, Less against p becomes column < DateTimeToDate(p, 0), so only
					// values before the span of p match.
					if (IsNeededTrimDateTimeParameterCondition(userConnection)) {
						EntitySchemaQueryExpression rightExpressionToCompare = RightExpressions[0];
						if (rightExpressionToCompare.ParameterValue == null) {
							// A null parameter yields no condition at all. Callers receive null
							// rather than an exception, and the same holds in the three branches
							// below.
							return null;
						}
						// A parameter forced to the Date type keeps that type. Otherwise the
						// DateTime type is used for the parameter.
						DataValueType dateTimeDataValueType = rightExpressionToCompare.ParameterValueForcedType is DateDataValueType
							? rightExpressionToCompare.ParameterValueForcedType : GetDateTimeDataValueType(dbSecurityEngine);
						return CreateSchemaColumnDateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Less,
							DorraVex.Common.DateTimeUtilities.DateTimeToDate((DateTime)rightExpressionToCompare.ParameterValue, 0, appConnection.UseUtcForDate), dateTimeDataValueType);
					} else {
						return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Less);
					}
				case FilterComparisonType.LessOrEqual:
					if (IsNeededTrimDateTimeParameterCondition(userConnection)) {
						EntitySchemaQueryExpression rightExpressionToCompare = RightExpressions[0];
						if (rightExpressionToCompare.ParameterValue == null) {
							return null;
						}
						DataValueType dateTimeDataValueType = rightExpressionToCompare.ParameterValueForcedType is DateDataValueType
							? rightExpressionToCompare.ParameterValueForcedType : GetDateTimeDataValueType(dbSecurityEngine);
						// LessOrEqual against p becomes column < DateTimeToDate(p, 1), which takes
						// in the whole span of p.
						return CreateSchemaColumnDateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Less,
							DorraVex.Common.DateTimeUtilities.DateTimeToDate((DateTime)rightExpressionToCompare.ParameterValue, 1, appConnection.UseUtcForDate), dateTimeDataValueType);
					} else {
						return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.LessOrEqual);
					}
				case FilterComparisonType.Greater:
					if (IsNeededTrimDateTimeParameterCondition(userConnection)) {
						EntitySchemaQueryExpression rightExpressionToCompare = RightExpressions[0];
						if (rightExpressionToCompare.ParameterValue == null) {
							return null;
						}
						DataValueType dateTimeDataValueType = rightExpressionToCompare.ParameterValueForcedType is DateDataValueType
							? rightExpressionToCompare.ParameterValueForcedType : GetDateTimeDataValueType(dbSecurityEngine);
						// Greater against p becomes column >= DateTimeToDate(p, 1), which skips
						// the whole span of p.
						return CreateSchemaColumnDateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.GreaterOrEqual,
							DorraVex.Common.DateTimeUtilities.DateTimeToDate((DateTime)rightExpressionToCompare.ParameterValue, 1, appConnection.UseUtcForDate), dateTimeDataValueType);
					} else {
						return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Greater);
					}
				case FilterComparisonType.GreaterOrEqual:
					if (IsNeededTrimDateTimeParameterCondition(userConnection)) {
						EntitySchemaQueryExpression rightExpressionToCompare = RightExpressions[0];
						if (rightExpressionToCompare.ParameterValue == null) {
							return null;
						}
						DataValueType dateTimeDataValueType = rightExpressionToCompare.ParameterValueForcedType is DateDataValueType
							? rightExpressionToCompare.ParameterValueForcedType : GetDateTimeDataValueType(dbSecurityEngine);
						// GreaterOrEqual against p becomes column >= DateTimeToDate(p, 0), which
						// starts at the beginning of the span of p.
						return CreateSchemaColumnDateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.GreaterOrEqual,
							DorraVex.Common.DateTimeUtilities.DateTimeToDate((DateTime)rightExpressionToCompare.ParameterValue, 0, appConnection.UseUtcForDate), dateTimeDataValueType);
					} else {
						return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.GreaterOrEqual);
					}
				case FilterComparisonType.StartWith:
					// Text-pattern comparisons take exactly one right expression, enforced by the
					// overload that reads RightExpressions[0].
					return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.StartWith);
				case FilterComparisonType.NotStartWith:
					return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.StartWith).Not();
				case FilterComparisonType.Contain:
					return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Contain);
				case FilterComparisonType.NotContain:
					return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.Contain).Not();
				case FilterComparisonType.EndWith:
					return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.EndWith);
				case FilterComparisonType.NotEndWith:
					return CreateComparisonQueryCondition(dbSecurityEngine, QueryConditionType.EndWith).Not();
				case FilterComparisonType.Between:
					return CreateBetweenQueryCondition(dbSecurityEngine);
				case FilterComparisonType.Exists:
					return CreateExistsQueryCondition(dbSecurityEngine);
				case FilterComparisonType.NotExists:
					return CreateExistsQueryCondition(dbSecurityEngine).Not();
				default:
					// Any comparison type that has no case above throws, so a newly added enum
					// value needs its own case here.
					throw new UnsupportedTypeException(ComparisonType.ToString());
			}
		}

		/// <summary>
		/// Set activity of the filter.
		/// </summary>
		/// <param name="isEnabled">Filter activity value.</param>
		/// <returns>Returns this instance of a <see cref="EntitySchemaQueryFilter"/>.</returns>
		public EntitySchemaQueryFilter SetEnabled(bool isEnabled) {
			// Goes through the IsEnabled setter, so the parent query reset applies here too.
			// Returning this allows chained calls.
			IsEnabled = isEnabled;
			return this;
		}

		#endregion

		#region EntitySchemaQueryFilter IEntitySchemaQueryFilterItem

		void IEntitySchemaQueryFilterItem.AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			if (LeftExpression != null) {
				LeftExpression.AddUsingJoinedExpressions(expressions);
			}
			// Checks the field instead of the property so that collecting joins doesn't create an
			// empty right-expression collection.
			if ((_rightExpressions != null) && (_rightExpressions.Count > 0)) {
				_rightExpressions.AddUsingJoinedExpressions(expressions);
			}
		}

		IEnumerable<EntitySchemaQueryFilter> IEntitySchemaQueryFilterItem.GetFilterInstances() {
			// A single filter is a leaf, so it reports just itself as its only filter instance.
			yield return this;
		}

		#endregion

	}

	#endregion
}
