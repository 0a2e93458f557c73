namespace DorraVex.Core.DB
{

	#region Class: RetryDBOperationFactory

	/// <summary>
	/// Фабрика повтора операций БД на весь процесс. Пока повтор не включён и не задана внутренняя
	/// фабрика, операции выполняются один раз.
	/// </summary>
	internal class RetryDBOperationFactory : IRetryOperationFactory
	{

		#region Constructors: Private

		private RetryDBOperationFactory() {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Единственный экземпляр фабрики.
		/// </summary>
		public static RetryDBOperationFactory Instance { get; } = new RetryDBOperationFactory();

		/// <summary>
		/// Признак повтора операций БД.
		/// </summary>
		public bool UseRetryDBOperations { get; set; }

		/// <summary>
		/// Фабрика политик повтора из конфигурации.
		/// </summary>
		public IRetryDBOperationFactory InnerFactory { get; set; }

		#endregion

		#region Properties: Private

		private bool IsRetryEnabled {
			get { return UseRetryDBOperations && InnerFactory != null; }
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Создаёт операцию для синхронных вызовов.
		/// </summary>
		/// <returns>Операция с повтором или без него.</returns>
		public IRetryOperation Create() {
			return IsRetryEnabled
				? new RetryDBOperation(InnerFactory.CreatePolicy())
				: (IRetryOperation)new NoRetryOperation();
		}

		/// <summary>
		/// Создаёт операцию для асинхронных вызовов.
		/// </summary>
		/// <returns>Операция с повтором или без него.</returns>
		public IRetryOperation CreateAsync() {
			return IsRetryEnabled
				? new RetryDBOperation(InnerFactory.CreateAsyncPolicy())
				: (IRetryOperation)new NoRetryOperation();
		}

		#endregion

	}

	#endregion

}
