namespace DorraVex.Core.Process.Configuration
{
	/// <summary>
	/// Класс, обертка для автоматического создания объекта запроса удаленного сервиса.
	/// </summary>
	public class EmptyConfigurationElement
	{
	}
}
