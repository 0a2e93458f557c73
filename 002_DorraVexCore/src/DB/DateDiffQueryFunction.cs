/*
 * Represents the difference between a start date expression and an end date expression in a given
 * interval, with a separate UTC offset flag for each side whose use is left to the engine.
 * Generation goes to the engine overload for this type. Both expressions are reported, start
 * before end, as column expressions and as parameter sources, and copying keeps the interval and
 * both flags.
 */
using System.Text;
using DorraVex.Common;

namespace DorraVex.Core.DB 
{
	#region Class: DateDiffQueryFunction

	public class DateDiffQueryFunction : QueryFunction {

		#region Constructors: Public

		/// <summary>
		/// Accepts null expressions and leaves both UTC flags false.
		/// </summary>
		public DateDiffQueryFunction(DateDiffQueryFunctionInterval interval, QueryColumnExpression startDateExpression,
				QueryColumnExpression endDateExpression) {
			Interval = interval;
			StartDateExpression = startDateExpression;
			EndDateExpression = endDateExpression;
		}

		/// <summary>
		/// Rejects a null start or end before assigning anything, so the interval is set only after
		/// both checks pass.
		/// </summary>
		public DateDiffQueryFunction(DateDiffQueryFunctionInterval interval, IQueryColumnExpressionConvertible startDateExpression,
				IQueryColumnExpressionConvertible endDateExpression) {
			if (startDateExpression == null) {
				throw new ArgumentNullOrEmptyException("startExpression");
			}
			if (endDateExpression == null) {
				throw new ArgumentNullOrEmptyException("endExpression");
			}
			Interval = interval;
			StartDateExpression = startDateExpression.GetQueryColumnExpression();
			EndDateExpression = endDateExpression.GetQueryColumnExpression();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// The UTC offset flags are copied from the source.
		/// </summary>
		public DateDiffQueryFunction(DateDiffQueryFunction source) {
			Interval = source.Interval;
			UseStartExpressionUtcOffset = source.UseStartExpressionUtcOffset;
			UseEndExpressionUtcOffset = source.UseEndExpressionUtcOffset;
			// Each side is copied only if present, so a missing start or end stays null in the
			// copy.
			if (source.StartDateExpression != null) {
				StartDateExpression = new QueryColumnExpression(source.StartDateExpression);
			}
			if (source.EndDateExpression != null) {
				EndDateExpression = new QueryColumnExpression(source.EndDateExpression);
			}
		}

		#endregion

		#region Properties: Public

		public QueryColumnExpression StartDateExpression { get; set; }

		public QueryColumnExpression EndDateExpression { get; set; }

		public DateDiffQueryFunctionInterval Interval { get; set; }

		/// <summary>
		/// False unless a caller sets it or it is copied from a source, and the same holds for the
		/// end flag below.
		/// </summary>
		public bool UseStartExpressionUtcOffset { get; set; }

		public bool UseEndExpressionUtcOffset { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Start is added before end, which matches the order used in AddUsingParameters.
		/// </summary>
		protected override void AddQueryColumnExpressions(QueryColumnExpressionCollection collection) {
			collection.Add(StartDateExpression);
			collection.Add(EndDateExpression);
		}

		#endregion
		
		#region Methods: Public
	
		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildQueryFunctionSqlText(sb, this);
		}

		public override void AddUsingParameters(QueryParameterCollection resultParameters) {
			QueryParameterUtilities.AddUsingParameters(StartDateExpression, resultParameters);
			QueryParameterUtilities.AddUsingParameters(EndDateExpression, resultParameters);
		}

		public override object Clone() {
			return new DateDiffQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
