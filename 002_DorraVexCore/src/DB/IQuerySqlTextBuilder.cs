namespace DorraVex.Core.DB
{

	#region Interface: IQuerySqlTextBuilder

	/// <summary>
	/// Построитель текста SQL запросов.
	/// </summary>
	internal interface IQuerySqlTextBuilder
	{

		/// <summary>
		/// Возвращает текст SQL иерархического запроса.
		/// </summary>
		/// <param name="select">Запрос-селект.</param>
		/// <param name="hierarchicalSelectOptions">Параметры иерархического запроса.</param>
		/// <returns>Текст SQL.</returns>
		string GetQuerySqlText(Select select, HierarchicalSelectOptions hierarchicalSelectOptions);

	}

	#endregion

}
