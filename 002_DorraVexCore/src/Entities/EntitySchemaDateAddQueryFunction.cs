/*
 * Adds an offset, measured in a chosen date-part interval, to a date expression inside an entity
 * schema query. The interval and both argument expressions are fixed in a constructor and have no
 * setters. The copy constructor shares the same expression objects with its source. When building
 * the query, each present argument becomes a database expression and a null argument is passed on
 * as null. The interval is mapped to its database counterpart by an extension method, and the
 * result type follows the date argument.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.Entities.Extensions;

	#endregion

	#region Class: EntitySchemaDateAddQueryFunction

		public class EntitySchemaDateAddQueryFunction : EntitySchemaQueryFunction
		{
			public override string QueryAlias { get; } = "DateAdd";

			public EntitySchemaDateAddQueryFunction(EntitySchemaQuery parentQuery,
					EntitySchemaDatePartQueryFunctionInterval interval, EntitySchemaQueryExpression offsetExpression,
					EntitySchemaQueryExpression dateExpression) : base(parentQuery) {
				Interval = interval;
				OffsetExpression = offsetExpression;
				DateExpression = dateExpression;
			}
			
			/// <summary>
			/// Assigns the same expression instances as the source, so the clone and the source
			/// share their arguments.
			/// </summary>
			public EntitySchemaDateAddQueryFunction(EntitySchemaDateAddQueryFunction source)
					: base(source) {
				Interval = source.Interval;
				OffsetExpression = source.OffsetExpression;
				DateExpression = source.DateExpression;
			}

			#region Properties: Public

			public EntitySchemaQueryExpression DateExpression { get; }

			public EntitySchemaQueryExpression OffsetExpression { get; }

			public EntitySchemaDatePartQueryFunctionInterval Interval { get; }

			#endregion					

			#region Methods: Internal

			/// <summary>
			/// Collects joins from the date argument first, then the offset; a null argument is
			/// skipped.
			/// </summary>
			internal override void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
				DateExpression?.AddUsingJoinedExpressions(expressions);
				OffsetExpression?.AddUsingJoinedExpressions(expressions);
			}

			#endregion
			
			#region Methods: Public

			public override object Clone() {
				return new EntitySchemaDateAddQueryFunction(this);
			}

			public override DB.QueryColumnExpression CreateQueryColumnExpression(DB.DBSecurityEngine dbSecurityEngine)
			{
				// No argument is required here: a null argument reaches the database function as
				// null.
				DB.QueryColumnExpression offsetQueryColumnExpression = OffsetExpression
					?.CreateQueryColumnExpression(dbSecurityEngine);
				DB.QueryColumnExpression dateQueryColumnExpression = DateExpression
					?.CreateQueryColumnExpression(dbSecurityEngine);
				return new DB.QueryColumnExpression(new DB.DateAddQueryFunction(
					Interval.ToDatePartQueryFunctionInterval(), offsetQueryColumnExpression,
					dateQueryColumnExpression));
			}

			/// <summary>
			/// Returns the date argument's own type, or null when there is no date argument.
			/// </summary>
			public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
				return DateExpression?.GetResultDataValueType(dataValueTypeManager);
			}

			public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
				return (dataValueType is DateTimeDataValueType);
			}

			public override string GetCaption() {
				return new LocalizableString("DorraVex.Core",
						"EntitySchemaQueryDateAddFunction.Caption");
			}

			/// <summary>
			/// Adds the date argument before the offset, the reverse of the constructor's parameter
			/// order; null arguments are added as they are.
			/// </summary>
			public override EntitySchemaQueryExpressionCollection GetArguments() {
				EntitySchemaQueryExpressionCollection result = base.GetArguments();
				result.Add(DateExpression);
				result.Add(OffsetExpression);
				return result;
			}

			#endregion
		}

	#endregion

}
