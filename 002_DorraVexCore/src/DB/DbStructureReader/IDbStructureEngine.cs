namespace DorraVex.Core.DB.DbStructureReader
{
	#region Interface: IDbStructureEngine

	/// <summary>
	/// Database engine that gives the queries reading the database structure.
	/// </summary>
	public interface IDbStructureEngine
	{

		/// <summary>
		/// Alias of the "index name" column of the structure queries.
		/// </summary>
		string IndexNameAlias { get; }

		/// <summary>
		/// Alias of the "column name" column of the structure queries.
		/// </summary>
		string ColumnNameAlias { get; }

		/// <summary>
		/// Alias of the "is unique index" column of the structure queries.
		/// </summary>
		string IsUniqueIndexAlias { get; }

		/// <summary>
		/// Alias of the "is clustered index" column of the structure queries.
		/// </summary>
		string IsClusteredIndexAlias { get; }

		/// <summary>
		/// Alias of the "is descending index" column of the structure queries.
		/// </summary>
		string IsDescendingIndexAlias { get; }

		/// <summary>
		/// Alias of the "constraint name" column of the structure queries.
		/// </summary>
		string ConstraintNameAlias { get; }

		/// <summary>
		/// Alias of the "is constraint clustered" column of the structure queries.
		/// </summary>
		string IsConstraintClusteredAlias { get; }

		/// <summary>
		/// Alias of the "parent column name" column of the structure queries.
		/// </summary>
		string ParentColumnNameAlias { get; }

		/// <summary>
		/// Alias of the "referenced table name" column of the structure queries.
		/// </summary>
		string ReferencedTableNameAlias { get; }

		/// <summary>
		/// Alias of the "is cascade key" column of the structure queries.
		/// </summary>
		string IsCascadeKeyAlias { get; }

		/// <summary>
		/// Alias of the "data default value" column of the structure queries.
		/// </summary>
		string DataDefaultValueAlias { get; }

		/// <summary>
		/// Alias of the "is nullable column" column of the structure queries.
		/// </summary>
		string IsNullableColumnAlias { get; }

		/// <summary>
		/// Alias of the "data type" column of the structure queries.
		/// </summary>
		string DataTypeAlias { get; }

		/// <summary>
		/// Alias of the "characters maximum length" column of the structure queries.
		/// </summary>
		string CharactersMaximumLengthAlias { get; }

		/// <summary>
		/// Alias of the "is char length semantics" column of the structure queries.
		/// </summary>
		string IsCharLengthSemanticsAlias { get; }

		/// <summary>
		/// Alias of the "numeric precision" column of the structure queries.
		/// </summary>
		string NumericPrecisionAlias { get; }

		/// <summary>
		/// Alias of the "numeric scale" column of the structure queries.
		/// </summary>
		string NumericScaleAlias { get; }

		/// <summary>
		/// Alias of the "constraint type" column of the structure queries.
		/// </summary>
		string ConstraintTypeAlias { get; }

		/// <summary>
		/// Returns the SQL text that reads whether the table exists.
		/// </summary>
		string GetIsEntitySchemaExistSqlText();

		/// <summary>
		/// Returns the SQL text that reads the table columns.
		/// </summary>
		string GetColumnsQuerySqlText(bool needGetConstraintType);

		/// <summary>
		/// Returns the SQL text that reads the table indexes.
		/// </summary>
		string GetIndexesQuerySqlText();

		/// <summary>
		/// Returns the SQL text that reads an index.
		/// </summary>
		string GetIndexQuerySqlText();

		/// <summary>
		/// Returns the SQL text that reads the table primary key.
		/// </summary>
		string GetPrimaryKeyQuerySqlText();

		/// <summary>
		/// Returns the SQL text that reads the table foreign keys.
		/// </summary>
		string GetForeignKeysQuerySqlText();

	}

	#endregion

}
