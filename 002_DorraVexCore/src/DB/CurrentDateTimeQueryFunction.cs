/*
 * Represents a function node with no arguments or state. The DB engine's overload for this type
 * writes its SQL, and no column expressions are reported.
 */
using System.Text;

namespace DorraVex.Core.DB 
{
	#region Class: CurrentDateTimeQueryFunction

	public class CurrentDateTimeQueryFunction : QueryFunction {

		#region Constructors: Public
		public CurrentDateTimeQueryFunction() {}
		#endregion

		#region Constructors: Public

		/// <summary>
		/// There is nothing to copy, so the source argument is unused and Clone just yields a new
		/// instance.
		/// </summary>
		public CurrentDateTimeQueryFunction(CurrentDateTimeQueryFunction source) {}

		#endregion

		#region Methods: Protected

		protected override void AddQueryColumnExpressions(QueryColumnExpressionCollection collection) {}

		#endregion
		
		#region Methods: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildQueryFunctionSqlText(sb, this);
		}

		public override object Clone() {
			return new CurrentDateTimeQueryFunction(this);
		}
		#endregion
	}

	#endregion

}
