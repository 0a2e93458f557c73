namespace DorraVex.Core.DB.DbStructureReader
{
	using System.Collections.Generic;

	#region Interface: IDbStructureReader

	/// <summary>
	/// Reader of the database structure.
	/// </summary>
	public interface IDbStructureReader
	{

		/// <summary>
		/// Shows whether the table exists.
		/// </summary>
		bool IsTableExist(string tableName);

		/// <summary>
		/// Shows whether the index of the table exists.
		/// </summary>
		bool IsIndexExist(string tableName, string indexName);

		/// <summary>
		/// Returns the indexes of the table.
		/// </summary>
		IList<DbIndexDto> GetTableIndexes(string tableName);

		/// <summary>
		/// Returns the primary key of the table.
		/// </summary>
		DbPrimaryKeyDto GetTablePrimaryKey(string tableName);

		/// <summary>
		/// Returns the foreign keys of the table.
		/// </summary>
		IList<DbForeignKeyDto> GetTableForeignKeys(string tableName);

		/// <summary>
		/// Returns the columns of the table.
		/// </summary>
		IList<DbColumnDto> GetTableColumns(string tableName);

		/// <summary>
		/// Returns the columns of the table, with their constraint types when asked.
		/// </summary>
		IList<DbColumnDto> GetTableColumns(string tableName, bool needGetConstraintType);

	}

	#endregion

}
