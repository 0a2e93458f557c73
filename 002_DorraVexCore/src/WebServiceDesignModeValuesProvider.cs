namespace DorraVex.Core
{

	#region Class: WebServiceDesignModeValuesProvider

	/// <summary>
	/// Поставщик значений, которые дизайнер получает методом веб-сервиса.
	/// </summary>
	public abstract class WebServiceDesignModeValuesProvider : DesignModeValuesProvider
	{

		#region Properties: Public

		/// <inheritdoc />
		public override string DataService => "Services/DataService";

		#endregion

	}

	#endregion

}
