namespace DorraVex.Core
{
    internal class ConfigurationRuntimeDirectoryProvider : IConfigurationRuntimeDirectoryProvider
    {
        /// <summary>
        /// Reads the global setting on every call, so later changes to it are picked up; a relative
        /// directory is taken from the application's base directory.
        /// </summary>
        public string GetConfigurationRuntimeDirectory()
        {
            return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,
                GlobalAppSettings.ConfigurationRuntimeDirectory);
        }
    }
}
