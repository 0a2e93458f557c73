namespace DorraVex.Core
{

	/// <summary>
	/// Интерфейс для чекера, проверяющего необходимость игнорирования проверки лицензий.
	/// </summary>
	internal interface ILicenseIgnoreChecker
	{

		/// <summary>
		/// Признак необходимости игнорирования проверки лицензий.
		/// </summary>
		bool CheckAreLicensesIgnored();

	}


}
