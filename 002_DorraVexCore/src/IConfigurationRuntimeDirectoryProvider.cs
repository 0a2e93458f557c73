namespace DorraVex.Core
{
	/// <summary>
	/// Предоставляет путь к каталогу выполнения конфигурации.
	/// </summary>
	internal interface IConfigurationRuntimeDirectoryProvider
	{
		/// <summary>
		/// Возвращает путь к каталогу выполнения конфигурации.
		/// </summary>
		/// <returns>Путь к каталогу выполнения конфигурации.</returns>
		string GetConfigurationRuntimeDirectory();
	}
}
