namespace DorraVex.Core.DB
{
	using System;
	using System.Data;

	#region Interface: IQueryExecutor

	/// <summary>
	/// Исполнитель запросов в подключении пользователя.
	/// </summary>
	public interface IQueryExecutor
	{

		/// <summary>
		/// Выполняет запрос.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <returns>Количество обработанных записей.</returns>
		int Execute(Query query);

		/// <summary>
		/// Выполняет запрос вставки.
		/// </summary>
		/// <param name="insert">Запрос вставки.</param>
		/// <returns>Количество обработанных записей.</returns>
		int Execute(BaseInsert insert);

		/// <summary>
		/// Выполняет запрос-селект и передаёт объект чтения данных в метод чтения.
		/// </summary>
		/// <param name="select">Запрос-селект.</param>
		/// <param name="readAction">Метод чтения.</param>
		void ExecuteReader(Select select, Action<IDataReader> readAction);

		/// <summary>
		/// Выполняет текст SQL с параметрами и передаёт объект чтения данных в метод чтения.
		/// </summary>
		/// <param name="sqlText">Текст SQL.</param>
		/// <param name="parameters">Параметры запроса.</param>
		/// <param name="readAction">Метод чтения.</param>
		void ExecuteReader(string sqlText, QueryParameterCollection parameters, Action<IDataReader> readAction);

		/// <summary>
		/// Выполняет пользовательский запрос и передаёт объект чтения данных в метод чтения.
		/// Доступен только коду ядра: запрет DenyCustomQueryApiUsage на него не действует.
		/// </summary>
		/// <param name="query">Пользовательский запрос.</param>
		/// <param name="readAction">Метод чтения.</param>
		internal void ExecuteReaderForCustomQuery(CustomQuery query, Action<IDataReader> readAction);

		/// <summary>
		/// Выполняет скалярный запрос-селект.
		/// </summary>
		/// <typeparam name="TResult">Тип результата.</typeparam>
		/// <param name="select">Запрос-селект.</param>
		/// <returns>Результат запроса.</returns>
		TResult ExecuteScalar<TResult>(Select select);

	}

	#endregion

}
