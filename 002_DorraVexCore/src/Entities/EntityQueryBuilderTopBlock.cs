/*
 * Applies the source first, then stores the count from the second argument's constant into
 * RootVisitor.TopCount.
 */
namespace DorraVex.Core.Entities
{

	using System;
	using System.Linq.Expressions;
	using DorraVex.Common;

	#region Class: EntityQueryBuilderTopBlock

	internal class EntityQueryBuilderTopBlock : EntityQueryBaseBlockBuilder
	{

		#region Constructors: Public

		public EntityQueryBuilderTopBlock(EntityQueryProvider rootVisitor) : base(rootVisitor) {
		}

		#endregion

		#region Methods: Protected

		protected override Expression VisitConstant(ConstantExpression node) {
			// An int constant is used as is; any other constant is read through its TypedProperty
			// property and cast to int. Every constant met overwrites the count.
			if (node.Type == typeof(int)) {
				RootVisitor.TopCount = (int)node.Value;
			} else {
				object value = ReflectionUtilities.GetPropertyValue(node.Value, "TypedProperty");
				RootVisitor.TopCount = (int)value;
			}
			return node;
		}

		#endregion

		#region Methods: Public

		public override Expression BuildBlock(MethodCallExpression node) {
			RootVisitor.Visit(node.Arguments[0]);
			Visit(node.Arguments[1]);
			return node;
		}

		#endregion

	}

	#endregion

}
