namespace DorraVex.Common.Json
{
	using Newtonsoft.Json;

	#region Class: DorraVexJsonConverter

	/// <summary>
	/// Базовый конвертер объектов приложения в JSON.
	/// </summary>
	public abstract class DorraVexJsonConverter : JsonConverter
	{
	}

	#endregion

}
