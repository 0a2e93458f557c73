/*
 * Wraps another query function with optional partition and order expressions and an order
 * direction. SQL generation goes to the engine's window method instead of the per-type query
 * function overload. Only the partition and order expressions are reported as columns and as
 * parameter sources, and the inner function is not walked here.
 */
using System.Text;
using DorraVex.Common;

namespace DorraVex.Core.DB
{

	#region Class: WindowQueryFunction

	public class WindowQueryFunction : QueryFunction
	{

		#region Constructors: Public

		/// <summary>
		/// A call with only the inner function binds to this constructor, because C# prefers an
		/// overload that needs no omitted optional arguments. OrderDirection therefore keeps its
		/// enum default instead of being set to Ascending.
		/// </summary>
		public WindowQueryFunction(QueryFunction innerFunction) {
			InnerFunction = innerFunction;
		}

		public WindowQueryFunction(QueryFunction innerFunction, QueryColumnExpression partitionByExpression = null,
			QueryColumnExpression orderByExpression = null)
			: this(innerFunction, partitionByExpression, orderByExpression, OrderDirection.Ascending) {}

		public WindowQueryFunction(QueryFunction innerFunction, QueryColumnExpression partitionByExpression,
			QueryColumnExpression orderByExpression, OrderDirection orderDirection)
			: this(innerFunction) {
			PartitionByExpression = partitionByExpression;
			OrderByExpression = orderByExpression;
			OrderDirection = orderDirection;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Passes the source's references along, so the copy shares the inner function and both
		/// expressions with the source.
		/// </summary>
		public WindowQueryFunction(WindowQueryFunction source)
			: this(source.InnerFunction, source.PartitionByExpression, source.OrderByExpression, source.OrderDirection) {}

		#endregion

		#region Properties: Public: Columns & And Function

		public QueryFunction InnerFunction { get; set; }

		public QueryColumnExpression PartitionByExpression { get; set; }

		public QueryColumnExpression OrderByExpression { get; set; }

		public OrderDirection OrderDirection { get; set; }

		#endregion

		#region Methods: Protected

		protected override void AddQueryColumnExpressions(QueryColumnExpressionCollection collection) {
			collection.Add(PartitionByExpression);
			collection.Add(OrderByExpression);
		}

		#endregion


		#region Methods: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildWindowQueryFunctionSqlText(sb, this);
		}

		public override object Clone() {
			return new WindowQueryFunction(this);
		}

		public override void AddUsingParameters(QueryParameterCollection resultParameters) {
			QueryParameterUtilities.AddUsingParameters(PartitionByExpression, resultParameters);
			QueryParameterUtilities.AddUsingParameters(OrderByExpression, resultParameters);
		}
		#endregion
	}

	#endregion

}
