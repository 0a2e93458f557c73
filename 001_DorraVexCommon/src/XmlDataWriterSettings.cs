namespace DorraVex.Common
{

	#region Class: XmlDataWriterSettings

	/// <summary>
	/// Настройки записи данных в формате XML.
	/// </summary>
	public class XmlDataWriterSettings : DataWriterSettings
	{

		#region Properties: Public

		/// <summary>
		/// Признак записи элементов с отступами.
		/// </summary>
		public bool Indent { get; set; }

		#endregion

	}

	#endregion

}
