namespace DorraVex.Core.DB.DBStructureCache
{
	/// <summary>
	/// Базовый класс кэша структуры таблиц БД.
	/// </summary>
	internal abstract class BaseDBStructureElementCache
	{
		#region Methods: Internal

		/// <summary>
		/// Возвращает объект кэша из структуры таблиц БД относящийся к колонкам таблиц.
		/// </summary>
		/// <param name="columnName"> Имя столбца. </param>
		/// <returns> Объект кэша с информацией о колонке таблицы. </returns>
		internal abstract BaseCacheItem GetTableColumn(string columnName);

		/// <summary>
		/// Возвращает объект кэша из структуры таблиц БД относящийся к значениям по умолчанию для столбцов. 
		/// </summary>
		/// <param name="columnName"> Имя столбца. </param>
		/// <returns> Объект кэша с информацией о значении по умолчанию для колонки таблицы. </returns>
		internal abstract BaseCacheItem GetColumnDefValue(string columnName);
		
		#endregion
	}
}
