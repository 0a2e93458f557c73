/*
 * Holds a tree of requested columns for one entity schema and its lookups, built while a Select
 * projection is parsed and flattened into column paths for a query. Each node keeps its own
 * columns, keyed by schema-qualified name, and one child node per lookup member. GetColumns walks
 * the tree and prefixes each child's columns with the child's lookup name. A node with no explicit
 * columns expands to every queryable column of its schema.
 */
namespace DorraVex.Core.Entities
{

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq.Expressions;

	#region Class: ColumnProjection

	internal class ColumnProjection
	{

		#region Constructors: Public

		public ColumnProjection(string lookupColumnName, string entityTypeName) {
			_lookupColumnName = lookupColumnName;
			_entityTypeName = entityTypeName;
		}

		#endregion

		#region Fields: Private

		private readonly string _entityTypeName;
		private readonly string _lookupColumnName;
		/// <summary>
		/// Keys look like "Contact.Name" and values are the bare column name, so the same column
		/// name under different schemas does not collide.
		/// </summary>
		private readonly Dictionary<string, string> _columns = new Dictionary<string, string>();
		private readonly List<ColumnProjection> _lookupColumns = new List<ColumnProjection>();
		private string _columnSeparator = ".";

		#endregion

		#region Methods: Public

		public void AddKeyColumn(string column) {
			// Uses overwrite instead of Add, so requesting the key column again does not throw the
			// way AddColumn does.
			_columns[_entityTypeName + "." + column] = column;
		}

		public void AddColumn(string column) {
			string fullColumnName = _entityTypeName + "." + column;
			string existedColumn;
			if (_columns.TryGetValue(fullColumnName, out existedColumn)) {
				throw new DorraVex.Common.DublicateDataException(column);
			}
			_columns.Add(fullColumnName, column);
		}

		public void AddLookupColumn(ColumnProjection lookupColumn) {
			// Lookups are unique by member name; a second lookup with the same name throws.
			bool exist = _lookupColumns.Exists(lc => lc._lookupColumnName == lookupColumn._lookupColumnName);
			if (exist) {
				throw new DorraVex.Common.DublicateDataException(lookupColumn._lookupColumnName);
			}
			_lookupColumns.Add(lookupColumn);
		}

		/// <summary>
		/// Reuses an existing child with the member's name, otherwise creates and registers one
		/// only when the member's type is an entity type. Returns null for plain value members.
		/// </summary>
		public ColumnProjection FindLookupColumn(MemberExpression columnExpression) {
			foreach (ColumnProjection lookupColumn in _lookupColumns) {
				if (lookupColumn._lookupColumnName == columnExpression.Member.Name) {
					return lookupColumn;
				}
			}
			if (columnExpression.Type.IsEntityType()) {
				var result = new ColumnProjection(columnExpression.Member.Name, columnExpression.Type.Name);
				AddLookupColumn(result);
				return result;
			}
			return null;
		}

		public IEnumerable<string> GetColumns(UserConnection userConnection) {
			// Lazily enumerated: the schema is read only when the caller iterates, not when this
			// method is called.
			if (_columns.Count == 0 && !string.IsNullOrEmpty(_entityTypeName)) {
				var schema = userConnection.EntitySchemaManager.GetInstanceByName(_entityTypeName);
				foreach (EntitySchemaColumn column in schema.Columns) {
					if (EntityQueryUtilities.CanUseColumnForQuery(column)) {
						yield return column.Name;
					}
				}
			} else {
				foreach (var pair in _columns) {
					yield return pair.Value;
				}
			}
			foreach (ColumnProjection lookupColumn in _lookupColumns) {
				foreach (string column in lookupColumn.GetColumns(userConnection)) {
					// Nested lookups compose: a child "Contact" whose own child "Account" yields
					// "Name" produces "Contact.Account.Name".
					yield return lookupColumn._lookupColumnName + _columnSeparator + column;
				}
			}
		}

		#endregion

	}

	#endregion

}
