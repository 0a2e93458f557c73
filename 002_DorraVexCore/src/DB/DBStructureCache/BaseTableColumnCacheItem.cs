namespace DorraVex.Core.DB.DBStructureCache
{
	using System.Data;

	/// <summary>
	/// Базовый класс для объектов кэша структуры БД относящегося к колонкам таблиц.
	/// </summary>
	internal class BaseTableColumnCacheItem : BaseCacheItem
	{
		#region Fields: Private

		/// <summary>
		/// Column of the cached table that holds the column name.
		/// </summary>
		private const string NameColumnName = "COLUMN_NAME";

		private readonly DataTable _dataTable;

		private string _name;
		
		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Инициализирует новый экземпляр класса BaseTableColumnCacheItem.
		/// </summary>
		protected BaseTableColumnCacheItem(DataTable dataTable) {
			_dataTable = dataTable;
		}
		
		#endregion
		
		#region Properties: Internal

		/// <summary>
		/// Имя объекта кэша.
		/// </summary>
		/// <inheritdoc cref="BaseCacheItem.Name"/>
		internal override string Name {
			// Taken from the first row and cached; requires the table to hold at least one row.
			get => _name ?? (_name = _dataTable.Rows[0][NameColumnName].ToString());
		}
		
		#endregion
		
		#region Methods: Internal

		/// <summary>
		/// Возвращает dataReader для объекта кэша относящегося к колонкам таблиц.
		/// </summary>
		/// <inheritdoc cref="BaseCacheItem.GetDataReader"/>
		internal override IDataReader GetDataReader() {
			// Each call returns a new reader over the same table, so callers may read it
			// repeatedly.
			return _dataTable.CreateDataReader();
		}
		
		#endregion
	}
}
