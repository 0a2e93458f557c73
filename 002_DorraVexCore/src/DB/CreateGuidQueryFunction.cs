/*
 * Represents an argument-less function node. It reports no column expressions, copies no state,
 * and leaves SQL generation to the engine overload for this type.
 */
using System.Text;

namespace DorraVex.Core.DB 
{
	#region Class: CreateGuidQueryFunction

	public class CreateGuidQueryFunction: QueryFunction {

		#region Constructors: Public

		public CreateGuidQueryFunction() {}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// The source is ignored because the type holds no state.
		/// </summary>
		public CreateGuidQueryFunction(CreateGuidQueryFunction source) {}

		#endregion

		#region Methods: Protected

		protected override void AddQueryColumnExpressions(QueryColumnExpressionCollection collection) {}

		#endregion
		
		#region Methods: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildQueryFunctionSqlText(sb, this);
		}

		public override object Clone() {
			return new CreateGuidQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
