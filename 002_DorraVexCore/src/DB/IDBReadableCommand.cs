namespace DorraVex.Core.DB
{
	using System.Data;

	#region Interface: IDBReadableCommand

	/// <summary>
	/// Команда, читающая данные БД.
	/// </summary>
	public interface IDBReadableCommand
	{

		/// <summary>
		/// Выполняет команду и возвращает объект чтения данных.
		/// </summary>
		/// <param name="dbExecutor">Исполнитель запросов.</param>
		/// <returns>Объект чтения данных.</returns>
		IDataReader ExecuteReader(DBExecutor dbExecutor);

		/// <summary>
		/// Выполняет скалярную команду.
		/// </summary>
		/// <typeparam name="TResult">Тип результата.</typeparam>
		/// <returns>Результат команды.</returns>
		TResult ExecuteScalar<TResult>();

		/// <summary>
		/// Выполняет скалярную команду.
		/// </summary>
		/// <typeparam name="TResult">Тип результата.</typeparam>
		/// <param name="dbExecutor">Исполнитель запросов.</param>
		/// <returns>Результат команды.</returns>
		TResult ExecuteScalar<TResult>(DBExecutor dbExecutor);

	}

	#endregion

}
