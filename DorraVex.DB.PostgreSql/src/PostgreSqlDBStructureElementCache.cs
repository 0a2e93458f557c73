namespace DorraVex.DB.PostgreSql
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using DorraVex.Core.DB.DBStructureCache;

	#region Class: PostgreSqlDBStructureElementCache

	/// <summary>
	/// Cache of the catalog rows of the columns of one table.
	/// </summary>
	internal class PostgreSqlDBStructureElementCache : BaseDBStructureElementCache
	{

		#region Constants: Private

		private const string ColumnNameColumnName = "COLUMN_NAME";

		#endregion

		#region Fields: Private

		private readonly Dictionary<string, BaseCacheItem> _columns =
			new Dictionary<string, BaseCacheItem>(StringComparer.Ordinal);

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the cache from the catalog rows of the table columns.
		/// </summary>
		/// <param name="columnsTable">Catalog rows of the columns, one a column.</param>
		public PostgreSqlDBStructureElementCache(DataTable columnsTable) {
			foreach (DataRow row in columnsTable.Rows) {
				DataTable columnTable = columnsTable.Clone();
				columnTable.ImportRow(row);
				_columns[row[ColumnNameColumnName].ToString()] = new PostgreSqlTableColumnCacheItem(columnTable);
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Gets the cached row of the column, or null.
		/// </summary>
		internal override BaseCacheItem GetTableColumn(string columnName) {
			return columnName != null && _columns.TryGetValue(columnName, out BaseCacheItem item) ? item : null;
		}

		/// <summary>
		/// Gets the cached row of the column, which holds its default value too, or null.
		/// </summary>
		internal override BaseCacheItem GetColumnDefValue(string columnName) {
			return GetTableColumn(columnName);
		}

		#endregion

	}

	#endregion

}
