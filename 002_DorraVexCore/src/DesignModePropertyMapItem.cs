namespace DorraVex.Core
{

	#region Class: DesignModePropertyMapItem

	/// <summary>
	/// Соответствие имени свойства в метаданных читаемому имени свойства.
	/// </summary>
	public class DesignModePropertyMapItem
	{

		#region Properties: Public

		/// <summary>
		/// Читаемое имя свойства.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Имя свойства в метаданных.
		/// </summary>
		public string MetaPropertyName { get; set; }

		#endregion

	}

	#endregion

}
