namespace DorraVex.Core.DB
{

	#region Delegate: DBExecutorFactory

	/// <summary>
	/// Создаёт исполнитель запросов БД; вызывающий освобождает его.
	/// </summary>
	/// <returns>Исполнитель запросов БД.</returns>
	public delegate DBExecutor DBExecutorFactory();

	#endregion

}
