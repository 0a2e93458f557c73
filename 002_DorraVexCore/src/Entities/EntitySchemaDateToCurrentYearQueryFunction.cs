/*
 * Moves a date expression into the year the current user is in now, keeping its month and day.
 * CreateQueryColumnExpression reads the user's current date and time and casts the argument to
 * DateTime. It then adds, in years, the user's year minus the value's own year. The year is fixed
 * into the SQL as a parameter at build time. The single argument expression also drives joins, the
 * argument list and cloning.
 */
namespace DorraVex.Core.Entities
{
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using System.Collections.ObjectModel;

	/// <summary>
	/// Represents query to EntitySchema function, which converts datetime to current year.
	/// </summary>
	[DCT]
	public class EntitySchemaDateToCurrentYearQueryFunction : EntitySchemaQueryFunction
	{

		#region Constructors: Public

		public EntitySchemaDateToCurrentYearQueryFunction(EntitySchemaQuery parentQuery) : base(parentQuery) {
		}

		public EntitySchemaDateToCurrentYearQueryFunction(EntitySchemaQuery parentQuery, EntitySchemaQueryExpression expression) : base(parentQuery) {
			Expression = expression;
		}

		/// <summary>
		/// Deep-copies the argument so the clone's expression can change independently of the
		/// source.
		/// </summary>
		public EntitySchemaDateToCurrentYearQueryFunction(EntitySchemaDateToCurrentYearQueryFunction source) : base(source) {
			if (source.Expression != null) {
				Expression = new EntitySchemaQueryExpression(source.Expression);
			}
		}

		#endregion

		#region Properties: Public

		public override string QueryAlias => "DateToCurrentYear";

		public EntitySchemaQueryExpression Expression {
			get;
			set;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// The difference is computed in SQL for each row. For a user year of 2030 and a stored
		/// value in 2027, the difference is 3, so three years are added and the row lands in 2030
		/// with its own month and day.
		/// </summary>
		private QueryColumnExpression GetDateInUserCurrentYearExpression(int userYear, QueryColumnExpression columnExpression) {
			var userYearExpr = Column.Parameter(userYear);
			var yearExpr = GetDatePartExpression(DatePartQueryFunctionInterval.Year, columnExpression);
			var valueExpr = new QueryColumnExpression(ArithmeticOperation.Subtraction, userYearExpr, yearExpr) {IsBlock = true};
			return new QueryColumnExpression(
				new DateAddQueryFunction(DatePartQueryFunctionInterval.Year, valueExpr, columnExpression)
			);
		}

		private QueryColumnExpression GetDatePartExpression(DatePartQueryFunctionInterval interval, QueryColumnExpression expression) {
			return new QueryColumnExpression(
				new DatePartQueryFunction(interval, expression)
			);
		}

		/// <summary>
		/// The cast makes the date-part and date-add functions receive a datetime whatever the
		/// argument's own type is.
		/// </summary>
		private QueryColumnExpression CastExpressionToDateTime(UserConnection userConnection, QueryColumnExpression expression) {
			var dateTimeDataType = new DateTimeDataValueType(userConnection.DataValueTypeManager);
			return new QueryColumnExpression(
				new CastQueryFunction(expression, dateTimeDataType)
			);
		}

		#endregion

		#region Methods: Internal

		internal override void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			if (Expression != null) {
				Expression.AddUsingJoinedExpressions(expressions);
			}
		}

		#endregion

		#region Methods: Public

		public override string GetCaption() {
			return new LocalizableString("DorraVex.Core", "EntitySchemaDateToCurrentYearQueryFunction.Caption");
		}

		public override QueryColumnExpression CreateQueryColumnExpression(DBSecurityEngine dbSecurityEngine) {
			// Without an argument there is nothing to move, so building fails with an
			// invalid-state exception naming CheckExpression.
			if (Expression == null) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "Common.Exception.FunctionArgumentIsUndefined"),
					"CheckExpression");
			}
			// Only the year of this value is used. It is read once per build, so a query built
			// again after the year changes gets a different parameter.
			var dateTime = dbSecurityEngine.UserConnection.CurrentUser.GetCurrentDateTime();

			var queryColumnExpression = CastExpressionToDateTime(dbSecurityEngine.UserConnection,
				Expression.CreateQueryColumnExpression(dbSecurityEngine));
			return GetDateInUserCurrentYearExpression(dateTime.Year, queryColumnExpression);
		}

		/// <summary>
		/// Defines the result data value type of the function.
		/// </summary>
		/// <param name="dataValueTypeManager">Data value types manager instance.</param>
		public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
			// Always DateTime, whatever the argument's type, which matches the cast applied when
			// SQL is built.
			return dataValueTypeManager.GetInstanceByName("DateTime");
		}

		public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
			// Accepts DateTimeDataValueType and any type derived from it.
			return dataValueType is DateTimeDataValueType;
		}

		/// <summary>
		/// Abstract method. Returns the arguments of function.
		/// </summary>
		/// <returns>Instance of <see cref="EntitySchemaQueryExpressionCollection"/> class or its inheritors.</returns>
		public override EntitySchemaQueryExpressionCollection GetArguments() {
			// Appends the single argument after whatever the base class returns.
			EntitySchemaQueryExpressionCollection arguments = base.GetArguments();
			arguments.Add(Expression);
			return arguments;
		}

		public override object Clone() {
			return new EntitySchemaDateToCurrentYearQueryFunction(this);
		}

		#endregion

	}
}
