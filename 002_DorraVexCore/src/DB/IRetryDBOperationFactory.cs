namespace DorraVex.Core.DB
{
	using Polly;

	#region Interface: IRetryDBOperationFactory

	/// <summary>
	/// Фабрика политик повтора операций БД, задаваемая в конфигурации (retryDBOperationFactoryType).
	/// </summary>
	public interface IRetryDBOperationFactory
	{

		/// <summary>
		/// Создаёт политику повтора синхронных операций.
		/// </summary>
		/// <returns>Политика повтора.</returns>
		Policy CreatePolicy();

		/// <summary>
		/// Создаёт политику повтора асинхронных операций.
		/// </summary>
		/// <returns>Политика повтора.</returns>
		Policy CreateAsyncPolicy();

	}

	#endregion

}
