namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: EntitySchemaQueryExpressionCollection

	/// <summary>
	/// Collection of the expressions of an entity schema query.
	/// </summary>
	public class EntitySchemaQueryExpressionCollection : Collection<EntitySchemaQueryExpression>, ICloneable
	{

		#region Constants: Private

		private const string ExpressionItemName = "EntitySchemaQueryExpression";

		#endregion

		#region Constructors: Public

		public EntitySchemaQueryExpressionCollection(EntitySchemaQuery parentQuery) {
			ParentQuery = parentQuery;
		}

		/// <summary>
		/// Copies the parent query and clones each expression of <paramref name="source"/>.
		/// </summary>
		public EntitySchemaQueryExpressionCollection(EntitySchemaQueryExpressionCollection source)
				: this(source.ParentQuery) {
			foreach (EntitySchemaQueryExpression expression in source) {
				Add((EntitySchemaQueryExpression)expression.Clone());
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Entity schema query of the expressions.
		/// </summary>
		public EntitySchemaQuery ParentQuery { get; }

		#endregion

		#region Methods: Private

		private static bool IsSameJoinPath(string firstJoinPath, string secondJoinPath) {
			return string.Equals(firstJoinPath ?? string.Empty, secondJoinPath ?? string.Empty);
		}

		private bool GetIsQueryColumnAliasUsed(string alias) {
			foreach (EntitySchemaQueryExpression expression in this) {
				if (string.Equals(expression.QueryColumnAlias, alias, StringComparison.OrdinalIgnoreCase)) {
					return true;
				}
			}
			return false;
		}

		private bool GetIsQueryColumnAliasUsed(string joinPath, string alias) {
			foreach (EntitySchemaQueryExpression expression in this) {
				if (IsSameJoinPath(expression.JoinPath, joinPath)
						&& string.Equals(expression.QueryColumnAlias, alias, StringComparison.OrdinalIgnoreCase)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Appends a growing counter to <paramref name="alias"/> until <paramref name="isUsed"/> is false,
		/// shortening the base whenever the candidate reaches <paramref name="aliasMaxLength"/>.
		/// </summary>
		private static string GetUniqueAlias(string alias, int aliasMaxLength, Func<string, bool> isUsed) {
			string resultAlias;
			int counter = 0;
			if (alias.Length > aliasMaxLength) {
				alias = alias.Substring(0, aliasMaxLength - 1);
				resultAlias = alias + ++counter;
			} else {
				resultAlias = alias;
			}
			while (isUsed(resultAlias)) {
				if (resultAlias.Length >= aliasMaxLength && alias.Length > 1) {
					counter = 0;
					alias = alias.Substring(0, alias.Length - 1);
				}
				resultAlias = alias + ++counter;
			}
			return resultAlias;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns an alias, made from <paramref name="alias"/>, that no expression of the collection has.
		/// </summary>
		public string GetUniqueQueryColumnAlias(string alias) {
			return GetUniqueAlias(alias, int.MaxValue, GetIsQueryColumnAliasUsed);
		}

		/// <summary>
		/// Returns an alias, made from <paramref name="alias"/> and not longer than
		/// <paramref name="aliasMaxLength"/>, that no expression of the collection has.
		/// </summary>
		public string GetUniqueQueryColumnAlias(string alias, int aliasMaxLength) {
			return GetUniqueAlias(alias, aliasMaxLength, GetIsQueryColumnAliasUsed);
		}

		/// <summary>
		/// Returns an alias, made from <paramref name="alias"/>, that no expression of the join path
		/// <paramref name="joinPath"/> has.
		/// </summary>
		public string GetUniqueQueryColumnAlias(string joinPath, string alias) {
			return GetUniqueAlias(alias, int.MaxValue, candidate => GetIsQueryColumnAliasUsed(joinPath, candidate));
		}

		/// <summary>
		/// Returns an alias, made from <paramref name="alias"/> and not longer than
		/// <paramref name="aliasMaxLength"/>, that no expression of the join path <paramref name="joinPath"/> has.
		/// </summary>
		public string GetUniqueQueryColumnAlias(string joinPath, string alias, int aliasMaxLength) {
			return GetUniqueAlias(alias, aliasMaxLength, candidate => GetIsQueryColumnAliasUsed(joinPath, candidate));
		}

		/// <summary>
		/// Returns the length of the longest alias of the expressions of the join path; 0 when there is none.
		/// </summary>
		public int GetMaxQueryColumnAliasLength(string joinPath) {
			int maxLength = 0;
			foreach (EntitySchemaQueryExpression expression in this) {
				string alias = expression.QueryColumnAlias;
				if (IsSameJoinPath(expression.JoinPath, joinPath) && alias != null && alias.Length > maxLength) {
					maxLength = alias.Length;
				}
			}
			return maxLength;
		}

		/// <summary>
		/// Clears the aliases of the expressions.
		/// </summary>
		public void ResetQueryColumnAliases() {
			foreach (EntitySchemaQueryExpression expression in this) {
				expression.QueryColumnAlias = null;
			}
		}

		/// <summary>
		/// Returns the schema column expressions that the expressions use, function arguments included.
		/// </summary>
		public EntitySchemaQueryExpressionCollection GetUsingSchemaColumnExpressions() {
			var result = new EntitySchemaQueryExpressionCollection(ParentQuery);
			EntitySchemaQueryExpressionUtilities.AddUsingSchemaColumnExpressions(this, result);
			return result;
		}

		/// <summary>
		/// Adds the expressions that need joins.
		/// </summary>
		public void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			foreach (EntitySchemaQueryExpression expression in this) {
				expression.AddUsingJoinedExpressions(expressions);
			}
		}

		/// <summary>
		/// Creates the query column expressions of the expressions.
		/// </summary>
		public QueryColumnExpressionCollection CreateQueryColumnExpression(DBSecurityEngine dbSecurityEngine) {
			var result = new QueryColumnExpressionCollection();
			foreach (EntitySchemaQueryExpression expression in this) {
				result.Add(expression.CreateQueryColumnExpression(dbSecurityEngine));
			}
			return result;
		}

		/// <summary>
		/// Writes the expressions to metadata.
		/// </summary>
		public void WriteMetaData(DataWriter writer) {
			foreach (EntitySchemaQueryExpression expression in this) {
				writer.WriteStartObject(ExpressionItemName);
				expression.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Replaces the expressions with the ones read from metadata.
		/// </summary>
		public void ReadMetaData(DataReader reader) {
			Clear();
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				if (reader.CurrentName == ExpressionItemName) {
					var expression = new EntitySchemaQueryExpression {
						ParentQuery = ParentQuery
					};
					reader.ReadInto();
					expression.ReadMetaData(reader);
					reader.ReadOut();
					Add(expression);
				}
				reader.Read();
			}
		}

		/// <summary>
		/// Creates a copy of the collection.
		/// </summary>
		public object Clone() {
			return new EntitySchemaQueryExpressionCollection(this);
		}

		#endregion

	}

	#endregion

}
