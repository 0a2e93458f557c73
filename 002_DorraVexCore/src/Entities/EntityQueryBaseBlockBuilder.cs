/*
 * Serves as the common base for visitors that each translate one LINQ operator call into changes
 * on the shared EntityQueryProvider held as RootVisitor. Subclasses usually send the operator's
 * source argument back to RootVisitor first, so inner operators are applied before their own. The
 * static helpers strip quote wrappers and a lambda header to reach an operator's body.
 */
namespace DorraVex.Core.Entities
{

	using System.Linq.Expressions;

	#region Class: EntityQueryBaseBlockBuilder

	internal abstract class EntityQueryBaseBlockBuilder : ExpressionVisitor
	{

		#region Constructors: Public

		public EntityQueryBaseBlockBuilder(EntityQueryProvider rootVisitor) {
			RootVisitor = rootVisitor;
		}

		#endregion

		#region Properties: Protected

		protected readonly EntityQueryProvider RootVisitor;

		#endregion

		#region Methods: Public

		public abstract Expression BuildBlock(MethodCallExpression node);

		public static Expression SkipRudimentExpression(Expression expression) {
			// Quotes are removed before the lambda check, because operator arguments arrive as
			// quoted lambdas; a non-lambda expression is returned without its quotes.
			expression = SkipQuotes(expression);
			if (expression.NodeType == ExpressionType.Lambda) {
				expression = ((LambdaExpression)expression).Body;
			}
			return expression;
		}

		public static Expression SkipQuotes(Expression expression) {
			while (expression.NodeType == ExpressionType.Quote) {
				expression = ((UnaryExpression)expression).Operand;
			}
			return expression;
		}

		#endregion

	}

	#endregion

}
