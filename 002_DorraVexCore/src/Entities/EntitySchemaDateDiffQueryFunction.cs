/*
 * Computes the difference between two date expressions in a given database interval, giving an
 * integer. Both arguments and the interval are fixed in a constructor; the copy constructor shares
 * the same expression objects with its source. When the query is built, each argument present
 * becomes a database expression, and a missing one is passed on as null. For each argument
 * separately, a flag tells the database function whether to apply a UTC offset. The flag is set
 * only when that argument's result type is exactly DateTimeDataValueType.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using System;
	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#endregion

	#region Class: EntitySchemaDateDiffQueryFunction

		public class EntitySchemaDateDiffQueryFunction : EntitySchemaQueryFunction
		{
			public override string QueryAlias { get; } = "DateDiff";

			public EntitySchemaDateDiffQueryFunction(EntitySchemaQuery parentQuery, DB.DateDiffQueryFunctionInterval interval,
					EntitySchemaQueryExpression startDateExpression, EntitySchemaQueryExpression endDateExpression)
					: base(parentQuery) {
				Interval = interval;
				StartDateExpression = startDateExpression;
				EndDateExpression = endDateExpression;
			}

			public EntitySchemaDateDiffQueryFunction(EntitySchemaDateDiffQueryFunction source)
					: base(source) {
				Interval = source.Interval;
				StartDateExpression = source.StartDateExpression;
				EndDateExpression = source.EndDateExpression;
			}

			#region Properties: Public

			public EntitySchemaQueryExpression EndDateExpression { get; }

			public EntitySchemaQueryExpression StartDateExpression { get; }

			public DB.DateDiffQueryFunctionInterval Interval { get; }

			#endregion

			#region Methods: Private

			/// <summary>
			/// Compares the exact runtime type, so a subclass of DateTimeDataValueType gives false
			/// even though GetIsSupportedDataValueType accepts it; a null expression makes the
			/// whole chain null and gives false.
			/// </summary>
			private bool GetCanApplyUtcOffset(DataValueTypeManager dataValueTypeManager,
					EntitySchemaQueryExpression expression) {
				Type valueType = expression?.GetResultDataValueType(dataValueTypeManager).GetType();
				return valueType == typeof(DateTimeDataValueType) && valueType != typeof(DateDataValueType);
			}

			#endregion

			#region Methods: Internal

			/// <summary>
			/// Collects joins from the start argument first, then the end; a null argument is
			/// skipped.
			/// </summary>
			internal override void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
				StartDateExpression?.AddUsingJoinedExpressions(expressions);
				EndDateExpression?.AddUsingJoinedExpressions(expressions);
			}

			#endregion

			#region Methods: Public

			public override object Clone() {
				return new EntitySchemaDateDiffQueryFunction(this);
			}

			public override DB.QueryColumnExpression
					CreateQueryColumnExpression(DB.DBSecurityEngine dbSecurityEngine) {
				DB.QueryColumnExpression startDateQueryColumnExpression = StartDateExpression
					?.CreateQueryColumnExpression(dbSecurityEngine);
				DB.QueryColumnExpression endDateQueryColumnExpression = EndDateExpression
					?.CreateQueryColumnExpression(dbSecurityEngine);
				// Type lookups here go through the security engine's user connection, and each
				// argument's flag is decided independently, so a date-time start and a date-only
				// end can differ.
				var queryFunction = new DB.DateDiffQueryFunction(Interval, startDateQueryColumnExpression,
					endDateQueryColumnExpression) {
						UseStartExpressionUtcOffset = GetCanApplyUtcOffset(dbSecurityEngine.UserConnection
							.DataValueTypeManager, StartDateExpression),
						UseEndExpressionUtcOffset = GetCanApplyUtcOffset(dbSecurityEngine.UserConnection
							.DataValueTypeManager, EndDateExpression)
				};
				return new DB.QueryColumnExpression(queryFunction);
			}

			public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
				// The result is always an integer count of intervals, whatever the argument types.
				return dataValueTypeManager.GetInstanceByName("Integer");
			}

			public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
				// Only date-time arguments are supported, since the function compares dates.
				return (dataValueType is DateTimeDataValueType);
			}

			public override string GetCaption() {
				return new LocalizableString("DorraVex.Core",
						"EntitySchemaQueryDateDiffFunction.Caption");
			}

			/// <summary>
			/// Adds the start argument before the end, matching the constructor order; null
			/// arguments are added as they are.
			/// </summary>
			public override EntitySchemaQueryExpressionCollection GetArguments() {
				EntitySchemaQueryExpressionCollection result = base.GetArguments();
				result.Add(StartDateExpression);
				result.Add(EndDateExpression);
				return result;
			}

			#endregion
		}

	#endregion

}
