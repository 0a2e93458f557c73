namespace DorraVex.Core.DB
{

	#region Interface: IDBCommand

	/// <summary>
	/// Команда, изменяющая данные БД.
	/// </summary>
	public interface IDBCommand
	{

		/// <summary>
		/// Выполняет команду.
		/// </summary>
		/// <returns>Количество обработанных записей.</returns>
		int Execute();

		/// <summary>
		/// Выполняет команду.
		/// </summary>
		/// <param name="dbExecutor">Исполнитель запросов.</param>
		/// <returns>Количество обработанных записей.</returns>
		int Execute(DBExecutor dbExecutor);

	}

	#endregion

}
