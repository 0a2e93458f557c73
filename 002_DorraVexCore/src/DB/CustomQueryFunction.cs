/*
 * Represents a call to a function chosen by name, with an ordered list of column expressions as
 * arguments. Both are fixed after construction because their setters are private. The argument
 * constructors check that the name and the expressions are neither null nor empty. The engine
 * overload for this type renders the call, and all expressions are reported to the base class and
 * to parameter collection.
 */
using System.Collections.Generic;
using System.Text;
using DorraVex.Common;

namespace DorraVex.Core.DB 
{
	#region Class: CustomQueryFunction

	public class CustomQueryFunction: QueryFunction {

		#region Fields: Private

		private QueryColumnExpressionCollection _expressions;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Leaves FunctionName null and the argument list empty.
		/// </summary>
		public CustomQueryFunction() { }

		/// <summary>
		/// Stores the caller's collection itself, so items added to it later also appear in this
		/// function. The array overloads copy the items into a new collection instead.
		/// </summary>
		public CustomQueryFunction(string functionName, QueryColumnExpressionCollection expressions) {
			ValidateUtilities.CheckArgumentNullOrEmpty(functionName, "functionName");
			ValidateUtilities.CheckArgumentNullOrEmpty(expressions, "expressions");
			FunctionName = functionName;
			Expressions = expressions;
		}

		public CustomQueryFunction(string functionName, QueryColumnExpression[] expressions) {
			ValidateUtilities.CheckArgumentNullOrEmpty(functionName, "functionName");
			ValidateUtilities.CheckArgumentNullOrEmpty(expressions, "expressions");
			FunctionName = functionName;
			Expressions.AddExpressionsRange(expressions);
		}

		public CustomQueryFunction(string functionName, IQueryColumnExpressionConvertible[] expressions) {
			ValidateUtilities.CheckArgumentNullOrEmpty(functionName, "functionName");
			ValidateUtilities.CheckArgumentNullOrEmpty(expressions, "expressions");
			FunctionName = functionName;
			Expressions.AddExpressionsRange(expressions);
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// The expressions are copied into a new collection, so changing either one does not
		/// change the other.
		/// </summary>
		public CustomQueryFunction(CustomQueryFunction source) {
			FunctionName = source.FunctionName;
			Expressions = new QueryColumnExpressionCollection(source.Expressions);
		}

		#endregion

		#region Properties: Public

		public QueryColumnExpressionCollection Expressions {
			get { return _expressions ?? (_expressions = new QueryColumnExpressionCollection()); }
			private set { _expressions = value; }
		}

		/// <summary>
		/// Settable only in constructors.
		/// </summary>
		public string FunctionName { get; private set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Appends the whole list in one call and keeps the argument order.
		/// </summary>
		protected override void AddQueryColumnExpressions(QueryColumnExpressionCollection collection) {
			collection.AddRange(Expressions);
		}

		#endregion

		#region Methods: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildQueryFunctionSqlText(sb, this);
		}

		public override void AddUsingParameters(QueryParameterCollection resultParameters) {
			QueryParameterUtilities.AddUsingParameters(Expressions, resultParameters);
		}
		
		public override object Clone() {
			return new CustomQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
