namespace DorraVex.Core.Packages
{
    using System.IO;
    using DorraVex.Core;
    using DorraVex.Core.Factories;
    using DorraVex.Core.Packages;

    /// <summary>
    /// Предоставляет собой класс для работы с подсистемой надежного хранения исходников.
    /// </summary>
    public static partial class SourceControlUtilities
    {
        internal static ISourceControlAuthManager CreateSourceControlAuthManager(UserConnection userConnection)
        {
            return new SvnAuthManager(userConnection);
        }

        /// <summary>
        /// Возвращает тип файла.
        /// </summary>
        /// <param name="changedFilePath">Путь к файлу.</param>
        /// <returns>Тип файла.</returns>
        internal static string GetFileMimeType(string changedFilePath)
        {
            // The extension match is case-sensitive, so ".SQL" and ".Xml" fall back to the binary
            // type.
            var extension = (Path.GetExtension(changedFilePath));
            switch (extension)
            {
                case ".sql":
                case ".cs":
                case ".js":
                case ".less":
                case ".json":
                    return "text/plain";
                case ".xml":
                    return "text/xml";
                default:
                    // Unknown or missing extensions are treated as binary content.
                    return "application/octet-stream";
            }
        }

        /// <summary>
        /// Создает менеджер для работы с системой контроля версий.
        /// </summary>
        /// <param name="userConnection">Пользовательское соединение, для которого создается менеджер.</param>
        /// <returns>Менеджер для работы с системой контроля версий.</returns>
        internal static ISourceControlManager CreateSourceControlManager(UserConnection userConnection)
        {
            return CreateSourceControlManagerInternal(userConnection);
        }

        /// <summary>
        /// Возвращает или создает менеджер лок файлов.
        /// </summary>
        /// <param name="userConnection">Текущее пользовательское соединение.</param>
        /// <returns>Возвращает класс для работы с лок файлами для бд.</returns>
        public static ILockerManager CreateLockerManager(UserConnection userConnection)
        {
            // A new empty locker manager is returned on every call; the connection argument is not
            // used.
            return new EmptyLockerManager();
        }

        /// <summary>
        /// Возвращает или создает компановщик дескрипторов.
        /// </summary>
        /// <param name="appConnection">Соединение к приложению.</param>
        /// <returns>Возвращает класс для компановки дескрипторов схем, локализации и схем локализации.</returns>
        public static IDescriptorComparer CreateDescriptorComparer(AppConnection appConnection)
        {
            // Comparison is always checksum-based; the connection argument is not used.
            return new DescriptorChecksumComparer();
        }
    }
}
