namespace DorraVex.Core.Tasks
{
	/// <summary>
	/// Интерфейс для фоновой задачи
	/// </summary>
	/// <typeparam name="TParameters">Параметры фоновой задачи</typeparam>
	public interface IBackgroundTask<in TParameters>
	{

		/// <summary>
		/// Выполняет подготовленное задание
		/// </summary>
		/// <param name="parameters">Параметры подготовленной задачи</param>
		void Run(TParameters parameters);
	}
}
