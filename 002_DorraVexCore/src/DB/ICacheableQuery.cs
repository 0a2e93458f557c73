namespace DorraVex.Core.DB
{

	#region Interface: ICacheableQuery

	/// <summary>
	/// Запрос, текст которого может кэшироваться.
	/// </summary>
	public interface ICacheableQuery
	{

		/// <summary>
		/// Признак кэширования текста запроса.
		/// </summary>
		bool IsCacheEnabled { get; set; }

		/// <summary>
		/// Скэшированный текст запроса.
		/// </summary>
		string CachedSqlText { get; set; }

		/// <summary>
		/// Сбрасывает скэшированный текст запроса.
		/// </summary>
		void ResetCachedSqlText();

	}

	#endregion

}
