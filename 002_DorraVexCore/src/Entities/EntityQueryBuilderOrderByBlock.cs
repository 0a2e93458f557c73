/*
 * Translates OrderBy, ThenBy and their descending forms into sort settings on schema-query
 * columns. BuildBlock applies the source first, so sorts earlier in the chain take their positions
 * before this one. It then turns the key selector into a column path with ColumnPathBuilder. Each
 * sort gets the next order position after the current maximum.
 */
namespace DorraVex.Core.Entities
{

	using System;
	using System.Linq.Expressions;

	#region Class: EntityQueryBuilderOrderByBlock

	internal class EntityQueryBuilderOrderByBlock : EntityQueryBaseBlockBuilder
	{

		#region Constructors: Public

		public EntityQueryBuilderOrderByBlock(EntityQueryProvider rootVisitor)
				: base(rootVisitor) {
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Returns 0 when no column has a position yet, so the first sort gets position 1.
		/// </summary>
		private int GetMaxOrderPosition() {
			int result = 0;
			foreach (EntitySchemaQueryColumn column in RootVisitor.EntitySchemaQuery.Columns) {
				if (column.OrderPosition > result) {
					result = column.OrderPosition;
				}
			}
			return result;
		}

		private void CreateOrderOperation(string orderMethodName, string columnPath) {
			string columnName = columnPath;
			EntitySchemaQueryColumn entityQueryColumn = RootVisitor.EntitySchemaQuery.Columns.FindByName(
					columnName.Replace('.', '_'));
			if (entityQueryColumn == null) {
				entityQueryColumn = RootVisitor.EntitySchemaQuery.AddColumn(columnName);
				// A column added only for sorting is hidden but still always selected.
				entityQueryColumn.IsVisible = false;
				entityQueryColumn.IsAlwaysSelect = true;
			} else if (entityQueryColumn.OrderDirection != DorraVex.Common.OrderDirection.None) {
				throw new InvalidOperationException(
						string.Format("Column {0} already exist", columnName));
			}
			// With columns already at positions 1 and 2, this one gets 3.
			entityQueryColumn.OrderPosition = GetMaxOrderPosition() + 1;
			switch (orderMethodName) {
				case "OrderBy":
				case "ThenBy":
					entityQueryColumn.OrderByAsc();
					break;
				case "OrderByDescending":
				case "ThenByDescending":
					entityQueryColumn.OrderByDesc();
					break;
				default:
					throw new NotSupportedException(orderMethodName);
			}
		}

		#endregion

		#region Methods: Public

		public override Expression BuildBlock(MethodCallExpression node) {
			RootVisitor.Visit(node.Arguments[0]);
			CreateOrderOperation(node.Method.Name, new ColumnPathBuilder().Build(node.Arguments[1]));
			return node;
		}

		#endregion

	}

	#endregion

}
