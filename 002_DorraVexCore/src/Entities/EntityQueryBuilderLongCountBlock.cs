/*
 * Handles LongCount by applying only its source argument to the root visitor and returning the
 * call node unchanged.
 */
namespace DorraVex.Core.Entities
{

	using System.Linq.Expressions;

	#region Class: EntityQueryBuilderLongCountBlock

	internal class EntityQueryBuilderLongCountBlock : EntityQueryBaseBlockBuilder
	{

		#region Constructors: Public

		public EntityQueryBuilderLongCountBlock(EntityQueryProvider rootVisitor) : base(rootVisitor) {
		}

		#endregion

		#region Methods: Public

		public override Expression BuildBlock(MethodCallExpression node) {
			RootVisitor.Visit(node.Arguments[0]);
			return node;
		}

		#endregion

	}

	#endregion

}
