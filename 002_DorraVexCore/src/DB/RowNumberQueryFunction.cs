/*
 * Represents an argument-less function node whose SQL comes from the engine overload for this
 * type. It reports no column expressions and has no copy constructor, so Clone builds a fresh
 * instance.
 */
using System.Text;

namespace DorraVex.Core.DB 
{
	#region Class: RowNumberQueryFunction

	public class RowNumberQueryFunction : QueryFunction {

		#region Constructors: Public

		public RowNumberQueryFunction() {}

		#endregion

		#region Methods: Protected

		protected override void AddQueryColumnExpressions(QueryColumnExpressionCollection collection) {}

		#endregion
		
		#region Methods: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildQueryFunctionSqlText(sb, this);
		}

		public override object Clone() {
			return new RowNumberQueryFunction();
		}

		#endregion

	}

	#endregion

}
