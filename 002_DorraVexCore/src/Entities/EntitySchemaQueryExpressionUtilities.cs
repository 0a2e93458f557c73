namespace DorraVex.Core.Entities
{
	using System;

	#region Class: EntitySchemaQueryExpressionUtilities

	/// <summary>
	/// Provide methods to work with expressions of entity schema queries.
	/// </summary>
	public static class EntitySchemaQueryExpressionUtilities
	{

		#region Methods: Private

		/// <summary>
		/// Walks every argument of the function so columns nested inside function calls are
		/// collected too; a null function adds nothing.
		/// </summary>
		private static void AddUsingSchemaColumnExpressions(EntitySchemaQueryFunction queryFunction,
				EntitySchemaQueryExpressionCollection resultExpressions) {
			if (queryFunction is null) {
				return;
			}
			foreach (EntitySchemaQueryExpression expression in queryFunction.GetArguments()) {
				AddUsingSchemaColumnExpressions(expression, resultExpressions);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Fetches schema column expressions from <paramref name="queryExpression"/> to <paramref name="resultExpressions"/>.
		/// </summary>
		/// <param name="queryExpression">Query expression.</param>
		/// <param name="resultExpressions">Collection of expressions where result is placed.</param>
		public static void AddUsingSchemaColumnExpressions(EntitySchemaQueryExpression queryExpression,
				EntitySchemaQueryExpressionCollection resultExpressions) {
			if (queryExpression is null) {
				return;
			}
			// A schema column is a leaf: it is collected and not descended into. One without an
			// identifier gets a new one first, so every collected column carries a non-empty UId.
			if (queryExpression.ExpressionType == EntitySchemaQueryExpressionType.SchemaColumn) {
				if (DorraVex.Common.GuidUtilities.IsEmpty(queryExpression.UId)) {
					queryExpression.UId = Guid.NewGuid();
				}
				resultExpressions.Add(queryExpression);
				return;
			}
			// Function and arithmetic expressions are searched recursively; any other expression
			// type, such as a parameter, adds nothing.
			if (queryExpression.ExpressionType == EntitySchemaQueryExpressionType.Function) {
				AddUsingSchemaColumnExpressions(queryExpression.Function, resultExpressions);
			}
			if (queryExpression.ExpressionType == EntitySchemaQueryExpressionType.ArithmeticOperation) {
				AddUsingSchemaColumnExpressions(queryExpression.LeftArithmeticOperand, resultExpressions);
				AddUsingSchemaColumnExpressions(queryExpression.RightArithmeticOperand, resultExpressions);
			}
		}

		/// <summary>
		/// Fetches schema column expressions from <paramref name="queryExpressions"/> to <paramref name="resultExpressions"/>.
		/// </summary>
		/// <param name="queryExpressions">Query expressions.</param>
		/// <param name="resultExpressions">Collection of expressions where result is placed.</param>
		public static void AddUsingSchemaColumnExpressions(EntitySchemaQueryExpressionCollection queryExpressions,
				EntitySchemaQueryExpressionCollection resultExpressions) {
			// Duplicates are not filtered, so a column used twice is added twice.
			foreach (EntitySchemaQueryExpression expression in queryExpressions) {
				AddUsingSchemaColumnExpressions(expression, resultExpressions);
			}
		}

		#endregion

	}

	#endregion
}
