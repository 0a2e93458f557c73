namespace DorraVex.Core.DB
{

	#region Interface: IParametrizedQuery

	/// <summary>
	/// Запрос с параметрами.
	/// </summary>
	public interface IParametrizedQuery : ISqlGenerating
	{

		/// <summary>
		/// Параметры запроса.
		/// </summary>
		QueryParameterCollection Parameters { get; }

		/// <summary>
		/// Признак наличия параметров.
		/// </summary>
		bool HasParameters { get; }

		/// <summary>
		/// Признак построения значений параметров в тексте запроса.
		/// </summary>
		bool BuildParametersAsValue { get; set; }

		/// <summary>
		/// Возвращает используемые в запросе параметры.
		/// </summary>
		/// <returns>Коллекция используемых параметров.</returns>
		QueryParameterCollection GetUsingParameters();

		/// <summary>
		/// Сбрасывает состояние параметров запроса.
		/// </summary>
		void ResetParameters();

		/// <summary>
		/// Инициализирует параметры запроса.
		/// </summary>
		void InitializeParameters();

	}

	#endregion

}
