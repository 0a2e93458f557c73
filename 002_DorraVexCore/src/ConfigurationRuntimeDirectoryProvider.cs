namespace DorraVex.Core
{
    internal class ConfigurationRuntimeDirectoryProvider : IConfigurationRuntimeDirectoryProvider
    {
        /// <summary>
        /// Reads the global setting on every call, so later changes to it are picked up.
        /// </summary>
        public string GetConfigurationRuntimeDirectory()
        {
            return GlobalAppSettings.ConfigurationRuntimeDirectory;
        }
    }
}
