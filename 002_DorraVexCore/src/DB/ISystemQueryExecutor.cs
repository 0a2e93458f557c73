namespace DorraVex.Core.DB
{

	#region Interface: ISystemQueryExecutor

	/// <summary>
	/// Исполнитель запросов в системном подключении.
	/// </summary>
	public interface ISystemQueryExecutor : IQueryExecutor
	{
	}

	#endregion

}
