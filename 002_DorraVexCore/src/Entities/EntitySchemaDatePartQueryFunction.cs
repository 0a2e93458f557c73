/*
 * Extracts one part of a date expression, chosen by an interval, inside an entity schema query.
 * The single argument is written to metadata as a nested object, copied into a new object on
 * clone, and must be set before CreateQueryColumnExpression. Building maps the interval to its
 * database counterpart and asks for a UTC offset only when the argument's result type is exactly
 * DateTimeDataValueType. The result type is an integer, except for the HourMinute interval. For
 * HourMinute it is taken from the underlying column, looking through nested DatePart functions,
 * with "Time" as the fallback. The query alias can be replaced per instance.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using DorraVex.Common;
	using DorraVex.Core.Entities.Extensions;

	#endregion

	#region Class: EntitySchemaDatePartQueryFunction

		public class EntitySchemaDatePartQueryFunction : EntitySchemaQueryFunction
		{
			/// <summary>
			/// Metadata key under which the argument expression is written as a nested object.
			/// </summary>
			private const string ExpressionPropertyName = "GR1";
			
			/// <summary>
			/// Defaults to "DatePart"; SpecifyQueryAlias can replace it per instance, and the copy
			/// constructor carries the replaced value over.
			/// </summary>
			private string _queryAlias = "DatePart";

			/// <summary>
			/// Leaves Interval at its enum default and Expression null; both are expected to be
			/// set, or read from metadata, before the function is built.
			/// </summary>
			public EntitySchemaDatePartQueryFunction(EntitySchemaQuery parentQuery)
					: base(parentQuery) { }

			public EntitySchemaDatePartQueryFunction(EntitySchemaQuery parentQuery,
					EntitySchemaDatePartQueryFunctionInterval interval, EntitySchemaQueryExpression expression)
					: base(parentQuery) {
				Interval = interval;
				Expression = expression;
			}

			public EntitySchemaDatePartQueryFunction(EntitySchemaDatePartQueryFunction source)
					: base(source) {
				Interval = source.Interval;
				_queryAlias = source._queryAlias;
				// The argument is copied into a new expression object, so the clone's argument can
				// change without affecting the source.
				if (source.Expression != null) {
					Expression = new EntitySchemaQueryExpression(source.Expression);
				}
			}

			public override string QueryAlias {
				get {
					return _queryAlias;
				}
			}

			public EntitySchemaDatePartQueryFunctionInterval Interval { get; set; }

			public EntitySchemaQueryExpression Expression { get; set; }

			/// <summary>
			/// Expects Expression to be non-null; the public CreateQueryColumnExpression checks
			/// this before calling here.
			/// </summary>
			private DB.QueryColumnExpression CreateDateQueryColumnExpression(DB.DatePartQueryFunctionInterval interval,
					DB.DBSecurityEngine dbSecurityEngine) {
				var datePartQueryFunction = new DB.DatePartQueryFunction(interval,
					Expression.CreateQueryColumnExpression(dbSecurityEngine)) {
					UseUtcOffset = GetIsUtcOffsetNeeded(dbSecurityEngine.UserConnection.DataValueTypeManager)
				};
				return new DB.QueryColumnExpression(datePartQueryFunction);
			}

			/// <summary>
			/// Walks down nested DatePart functions to the innermost column; for example, an
			/// HourMinute part of an inner DatePart over a column returns that column's type. A
			/// null expression, a column-typed expression without a schema column, a function of
			/// another class, or any other expression type yields "Time".
			/// </summary>
			private DataValueType GetHourMinuteColumnDataValueType(DataValueTypeManager dataValueTypeManager,
					EntitySchemaQueryExpression expression) {
				if (expression != null) {
					if (expression.ExpressionType == EntitySchemaQueryExpressionType.SchemaColumn) {
						EntitySchemaColumn column = expression.SchemaColumn;
						if (column != null) {
							return column.DataValueType;
						}
					} else if (expression.ExpressionType == EntitySchemaQueryExpressionType.Function) {
						var innerFunction = expression.Function as EntitySchemaDatePartQueryFunction;
						if (innerFunction != null) {
							return GetHourMinuteColumnDataValueType(dataValueTypeManager, innerFunction.Expression);
						}
					}
				}
				return dataValueTypeManager.GetInstanceByName("Time");
			}

			/// <summary>
			/// Exact type match, so a subclass of DateTimeDataValueType gets no UTC offset.
			/// </summary>
			private bool GetIsUtcOffsetNeeded(DataValueTypeManager dataValueTypeManager) {
				DataValueType dataValueType = Expression.GetResultDataValueType(dataValueTypeManager);
				return dataValueType.GetType() == typeof(DateTimeDataValueType);
			}

			#region Methods: Protected

			protected override void ApplyMetaDataValue(DataReader reader) {
				base.ApplyMetaDataValue(reader);
				// Steps into the nested object for the expression's own keys, and ReadOut returns
				// to the function's level.
				if(reader.CurrentName == ExpressionPropertyName) {
					Expression = new EntitySchemaQueryExpression();
					reader.ReadInto();
					Expression.ReadMetaData(reader);
					reader.ReadOut();
				}
			}

			#endregion

			#region Methods: Internal

			internal override void AddUsingJoinedExpressions(
					System.Collections.ObjectModel.Collection<EntitySchemaQueryExpression> expressions) {
				if (Expression != null) {
					Expression.AddUsingJoinedExpressions(expressions);
				}
			}

			#endregion

			#region Methods: Public

			public override void WriteMetaData(DataWriter writer) {
				base.WriteMetaData(writer);
				if (Expression != null) {
					writer.WriteStartObject(ExpressionPropertyName);
					Expression.WriteMetaData(writer);
					writer.WriteFinishObject();
				}
			}

			public override DB.QueryColumnExpression
						CreateQueryColumnExpression(DB.DBSecurityEngine dbSecurityEngine) {
				// The interval is not checked; only a missing argument stops the build.
				if (Expression == null) {
					throw new InvalidObjectStateException(
							new LocalizableString("DorraVex.Core",
							"Common.Exception.FunctionArgumentIsUndefined"), "CheckExpression");
				}
				return CreateDateQueryColumnExpression(Interval.ToDatePartQueryFunctionInterval(), dbSecurityEngine);
			}

			public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
				DataValueType result;
				// HourMinute follows the column type; every other interval yields an integer.
				if (Interval == EntitySchemaDatePartQueryFunctionInterval.HourMinute) {
					result = GetHourMinuteColumnDataValueType(dataValueTypeManager, Expression);
				} else {
					result = dataValueTypeManager.GetInstanceByName("Integer");
				}
				return result;
			}

			public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
				return (dataValueType is DateTimeDataValueType);
			}

			public override string GetCaption() {
				return new LocalizableString("DorraVex.Core",
						"EntitySchemaQueryDatePartFunction.Caption");
			}

			public override EntitySchemaQueryExpressionCollection GetArguments() {
				EntitySchemaQueryExpressionCollection result = base.GetArguments();
				result.Add(Expression);
				return result;
			}

			public override object Clone() {
				return new EntitySchemaDatePartQueryFunction(this);
			}

			public void SpecifyQueryAlias(string queryAlias) {
				// No check is made on the value, so QueryAlias returns exactly what is stored
				// here, including null.
				_queryAlias = queryAlias;
			}
			#endregion
		}

	#endregion

}
