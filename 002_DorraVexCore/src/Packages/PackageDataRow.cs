namespace DorraVex.Core.Packages
{
	#region Using Directives

	using Newtonsoft.Json;

	#endregion

	/// <summary>
	/// Класс представляющий строку с данными пакета.
	/// </summary>
	internal class PackageDataRow
	{
		/// <summary>
		/// Значения колонок в строке пакета с данными.
		/// </summary>
		[JsonProperty("Row")]
		public PackageDataColumnValue[] Values { get; set; }
	}
}
