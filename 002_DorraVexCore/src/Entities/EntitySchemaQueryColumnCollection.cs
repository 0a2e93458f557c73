namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.ObjectModel;

	#region Class: EntitySchemaQueryColumnCollection

	/// <summary>
	/// Collection of the columns of an entity schema query.
	/// </summary>
	public class EntitySchemaQueryColumnCollection : MetaItemCollection<EntitySchemaQueryColumn>, ICloneable
	{

		#region Constructors: Public

		public EntitySchemaQueryColumnCollection(EntitySchemaQuery parentQuery) {
			ParentQuery = parentQuery;
		}

		/// <summary>
		/// Copies the parent query and clones each column of <paramref name="source"/>.
		/// </summary>
		public EntitySchemaQueryColumnCollection(EntitySchemaQueryColumnCollection source)
				: this(source.ParentQuery) {
			foreach (EntitySchemaQueryColumn column in source) {
				Add((EntitySchemaQueryColumn)column.Clone());
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Entity schema query of the columns.
		/// </summary>
		public EntitySchemaQuery ParentQuery { get; private set; }

		#endregion

		#region Methods: Private

		private static void AddExpression(EntitySchemaQueryExpressionCollection expressions,
				EntitySchemaQueryExpression expression) {
			if (expression != null) {
				expressions.Add(expression);
			}
		}

		#endregion

		#region Methods: Protected

		protected override void InsertItem(int index, EntitySchemaQueryColumn item) {
			base.InsertItem(index, item);
			item.ParentQuery = ParentQuery;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns <paramref name="name"/> when no column has it, else the name followed by the first free number.
		/// </summary>
		public string GetUniqueName(string name) {
			if (FindByCaseInsensetiveName(name) == null) {
				return name;
			}
			return GenerateItemUniqueName(name);
		}

		/// <summary>
		/// Removes the column with the name.
		/// </summary>
		public void RemoveByName(string name) {
			Remove(GetByName(name));
		}

		/// <summary>
		/// Returns the expressions that the selected columns read: value, display value, primary image
		/// and source schema of each.
		/// </summary>
		public EntitySchemaQueryExpressionCollection GetSelectingExpressions() {
			var expressions = new EntitySchemaQueryExpressionCollection(ParentQuery);
			foreach (EntitySchemaQueryColumn column in this) {
				if (!column.IsSelecting) {
					continue;
				}
				AddExpression(expressions, column.ValueExpression);
				if (column.UseDisplayValue) {
					AddExpression(expressions, column.DisplayExpression);
					AddExpression(expressions, column.PrimaryImageExpression);
					AddExpression(expressions, column.SourceSchemaUIdExpression);
				}
			}
			return expressions;
		}

		/// <summary>
		/// Returns the value expressions of the selected columns.
		/// </summary>
		public EntitySchemaQueryExpressionCollection GetSelectingValueExpressions() {
			var expressions = new EntitySchemaQueryExpressionCollection(ParentQuery);
			foreach (EntitySchemaQueryColumn column in this) {
				if (column.IsSelecting) {
					AddExpression(expressions, column.ValueExpression);
				}
			}
			return expressions;
		}

		/// <summary>
		/// Whether a selected column has an aggregated value.
		/// </summary>
		public bool HasAggregationSelectingColumn() {
			foreach (EntitySchemaQueryColumn column in this) {
				if (column.IsSelecting && column.IsAggregated) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the root schema column with the name that a selected column reads; null when none does.
		/// </summary>
		public EntitySchemaColumn FindSchemaColumnByName(string name) {
			foreach (EntitySchemaQueryColumn column in this) {
				EntitySchemaQueryExpression expression = column.ValueExpression;
				if (column.IsSelecting && expression != null
						&& expression.ExpressionType == EntitySchemaQueryExpressionType.SchemaColumn
						&& string.IsNullOrEmpty(expression.JoinPath) && expression.SchemaColumn != null
						&& expression.SchemaColumn.Name == name) {
					return expression.SchemaColumn;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds the expressions of the selected columns that need joins.
		/// </summary>
		public void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			GetSelectingExpressions().AddUsingJoinedExpressions(expressions);
		}

		/// <summary>
		/// Creates a copy of the collection.
		/// </summary>
		public object Clone() {
			return new EntitySchemaQueryColumnCollection(this);
		}

		#endregion

	}

	#endregion

}
