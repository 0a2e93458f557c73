namespace DorraVex.Core.Packages
{
    using System.IO;
    using DorraVex.Common;

    /// <summary>
    /// Предоставляет методы для получения путей к элементам контроля версий.
    /// Пути получаются в процесе формирования пакетов на основе типа заливаемого элемента и его необходимости несжато для контроля версий.
    /// </summary>
    internal static class SourceControlPathUtilities
    {
        #region Methods: Private

        /// <summary>
        /// Выдает виртуальный путь к директории пакета в репозитории.
        /// </summary>
        /// <param name="packageName"> Название пакета.</param>
        /// <returns> Виртуальный путь к директории пакета.</returns>
        private static string GetPackageDirectoryVirtualPath(string packageName)
        {
            return packageName;
        }

        /// <summary>
        /// Выдает виртуальный путь к директории Schemas пакета в репозитории.
        /// </summary>
        /// <param name="packageDirectoryPath"> Путь к директории пакета в рабочей копии.</param>
        /// <returns> Виртуальный путь к директории Schemas в рабочей копии.</returns>
        private static string GetSchemasDirectoryVirtualPath(string packageDirectoryPath)
        {
            return Path.Combine(packageDirectoryPath, "Schemas");
        }

        /// <summary>
        /// Выдает виртуальный путь к отдельной директории схемы контроля версий.
        /// </summary>
        /// <param name="packageDirectoryPath"> Путь к директории пакета в рабочей копии.</param>
        /// <param name="schemaName"> Название схемы.</param>
        /// <returns> Виртуальный путь к отдельной директории схемы контроля версий.</returns>
        private static string GetSchemaDirectoryVirtualPath(string packageDirectoryPath, string schemaName)
        {
            string schemasDirectoryPath = GetSchemasDirectoryVirtualPath(packageDirectoryPath);
            return Path.Combine(schemasDirectoryPath, schemaName);
        }

        /// <summary>
        /// Выдает виртуальный путь к директории SqlScripts пакета в рабочей копии.
        /// </summary>
        /// <param name="packageDirectoryPath"> Путь к директории пакета в рабочей копии.</param>
        /// <returns> Виртуальный путь к директории SqlScripts в рабочей копии.</returns>
        private static string GetSqlScriptsDirectoryVirtualPath(string packageDirectoryPath)
        {
            return Path.Combine(packageDirectoryPath, "SqlScripts");
        }

        /// <summary>
        /// Выдает виртуальный путь к отдельной директории sql скрипта в рабочей копии.
        /// </summary>
        /// <param name="packageDirectoryPath"> Путь к директории пакета в рабочей копии.</param>
        /// <param name="sqlScriptName"> Название sql скрипта.</param>
        /// <returns> Виртуальный путь к отдельной директории sql скрипта в рабочей копии.</returns>
        private static string GetSqlScriptDirectoryVirtualPath(string packageDirectoryPath, string sqlScriptName)
        {
            string sqlScriptsDirectoryPath = GetSqlScriptsDirectoryVirtualPath(packageDirectoryPath);
            return Path.Combine(sqlScriptsDirectoryPath, sqlScriptName);
        }

        /// <summary>
        /// Выдает виртуальный путь к директории Data пакета в рабочей копии.
        /// </summary>
        /// <param name="packageDirectoryPath"> Путь к директории пакета в рабочей копии.</param>
        /// <returns> Виртуальный путь к директории Data в рабочей копии.</returns>
        private static string GetSchemaDatasDirectoryVirtualPath(string packageDirectoryPath)
        {
            return Path.Combine(packageDirectoryPath, "Data");
        }

        /// <summary>
        /// Выдает виртуальный путь к отдельной директории данных схемы в рабочей копии.
        /// </summary>
        /// <param name="packageDirectoryPath"> Путь к директории пакета в рабочей копии.</param>
        /// <param name="schemaDataName"> Название схемы.</param>
        /// <returns> Виртуальный путь к отдельной директории данных схемы в рабочей копии.</returns>
        private static string GetSchemaDataDirectoryVirtualPath(string packageDirectoryPath, string schemaDataName)
        {
            string schemaDatasDirectoryPath = GetSchemaDatasDirectoryVirtualPath(packageDirectoryPath);
            return Path.Combine(schemaDatasDirectoryPath, schemaDataName);
        }

        /// <summary>
        /// Выдает виртуальный путь к директории Assemblies пакета в рабочей копии.
        /// </summary>
        /// <param name="packageDirectoryPath"> Путь к директории пакета в рабочей копии.</param>
        /// <returns> Виртуальный путь к директории Assemblies в рабочей копии.</returns>
        private static string GetAssembliesDirectoryVirtualPath(string packageDirectoryPath)
        {
            return Path.Combine(packageDirectoryPath, "Assemblies");
        }

        /// <summary>
        /// Выдает виртуальный путь к отдельной директории сборкеи  в рабочей копии.
        /// </summary>
        /// <param name="packageDirectoryPath"> Путь к директории пакета в рабочей копии.</param>
        /// <param name="assemblyName"> Название сборки.</param>
        /// <returns> Виртуальный путь к отдельной директории данных схемы в рабочей копии.</returns>
        private static string GetAssemblyDirectoryVirtualPath(string packageDirectoryPath, string assemblyName)
        {
            string assembliesDirectoryPath = GetAssembliesDirectoryVirtualPath(packageDirectoryPath);
            return Path.Combine(assembliesDirectoryPath, assemblyName);
        }

        /// <summary>
        /// Выдает виртуальный путь к директории ресурса пакета в рабочей копии.
        /// </summary>
        /// <param name="packageName"> Имя пакета.</param>
        /// <param name="resourceName"> Имя ресурса.</param>
        /// <returns> Виртуальный путь к директории ресурса в рабочей копии.</returns>
        private static string GetSchemaResourceVirtualPath(string packageName, string resourceName)
        {
            string resourcesDirectoryPath = Path.Combine(GetPackageDirectoryVirtualPath(packageName), "Resources");
            return Path.Combine(resourcesDirectoryPath, resourceName);
        }

        /// <summary>
        /// Выдает виртуальный путь к директории Resources корневой папки пакета.
        /// </summary>
        /// <param name="packageName"> Имя пакета.</param>
        /// <returns> Виртуальный путь к директории Resources корневой папки пакета.</returns>
        private static string GetCoreResourceVirtualPath(string packageName)
        {
            return Path.Combine(GetPackageDirectoryVirtualPath(packageName), "Resources");
        }
        #endregion

        #region Methods: Public

        /// <summary>
        /// Выдает виртуальный путь к отдельной директории схемы контроля версий.
        /// </summary>
        /// <param name="packageName"> Имя пакета.</param>
        /// <param name="schemaName"> Имя схемы.</param>
        /// <returns> Виртуальный путь к отдельной директории схемы контроля версий.</returns>
        public static string GetSchemaVirtualPath(string packageName, string schemaName)
        {
            string packageDirectoryVitualPath = GetPackageDirectoryVirtualPath(packageName);
            return GetSchemaDirectoryVirtualPath(packageDirectoryVitualPath, schemaName);
        }

        /// <summary>
        /// Выдает виртуальный путь к отдельной директории sql скрипта в рабочей копии.
        /// </summary>
        /// <param name="packageName"> Имя пакета.</param>
        /// <param name="sqlScriptName"> Имя sql скрипта.</param>
        /// <returns> Виртуальный путь к отдельной директории sql скрипта в рабочей копии.</returns>
        public static string GetSqlScriptVirtualPath(string packageName, string sqlScriptName)
        {
            string packageDirectoryVitualPath = GetPackageDirectoryVirtualPath(packageName);
            return GetSqlScriptDirectoryVirtualPath(packageDirectoryVitualPath, sqlScriptName);
        }

        /// <summary>
        ///  Выдает виртуальный путь к отдельной директории данных схемы в рабочей копии.
        /// </summary>
        /// <param name="packageName"> Имя пакета.</param>
        /// <param name="schemaDataName"> Название схемы.</param>
        /// <returns> Виртуальный путь к отдельной директории данных схемы в рабочей копии.</returns>
        public static string GetSchemaDataVirtualPath(string packageName, string schemaDataName)
        {
            string packageDirectoryVitualPath = GetPackageDirectoryVirtualPath(packageName);
            return GetSchemaDataDirectoryVirtualPath(packageDirectoryVitualPath, schemaDataName);
        }

        /// <summary>
        /// Выдает виртуальный путь к отдельной директории сборки в рабочей копии.
        /// </summary>
        /// <param name="packageName"> Имя пакета.</param>
        /// <param name="assemblyName"> Имя сборки.</param>
        /// <returns> Виртуальный путь к отдельной директории сборки в рабочей копии.</returns>
        public static string GetAssemblyVirtualPath(string packageName, string assemblyName)
        {
            // The extension is dropped, so "Foo.dll" and "Foo" map to the same Assemblies/Foo
            // folder.
            assemblyName = Path.GetFileNameWithoutExtension(assemblyName);
            string packageDirectoryVitualPath = GetPackageDirectoryVirtualPath(packageName);
            return GetAssemblyDirectoryVirtualPath(packageDirectoryVitualPath, assemblyName);
        }

        /// <summary>
        /// Получить путь к элементу пакета в рабочей копии.
        /// </summary>
        /// <param name="packageCopyPath">Путь к пакету в рабочей копии.</param>
        /// <param name="packageName">Имя пакета.</param>
        /// <param name="elementName">Имя элемента пакета.</param>
        /// <param name="elementType">Тип элемента пакета.</param>
        /// <returns>Путь к элементу пакета в рабочей копии.</returns>
        public static string GetPackageElementPath(string packageCopyPath, string packageName, string elementName,
                    PackageStorageObjectType elementType)
        {
            string pathVirtual;
            switch (elementType)
            {
                case PackageStorageObjectType.Schema:
                    pathVirtual = GetSchemaVirtualPath(packageName, elementName);
                    break;
                case PackageStorageObjectType.Assembly:
                    pathVirtual = GetAssemblyVirtualPath(packageName, elementName);
                    break;
                case PackageStorageObjectType.SqlScript:
                    pathVirtual = GetSqlScriptVirtualPath(packageName, elementName);
                    break;
                case PackageStorageObjectType.Data:
                    pathVirtual = GetSchemaDataVirtualPath(packageName, elementName);
                    break;
                case PackageStorageObjectType.ResourceSchema:
                    // Schema resources sit under Resources/<elementName>, not under Schemas.
                    pathVirtual = GetSchemaResourceVirtualPath(packageName, elementName);
                    break;
                case PackageStorageObjectType.ResourceCore:
                    // Core resources share one Resources folder per package, so the element name
                    // is ignored.
                    pathVirtual = GetCoreResourceVirtualPath(packageName);
                    break;
                default:
                    // Any element type not listed above is unsupported and raises an exception
                    // rather than producing a path.
                    throw new UnsupportedTypeException(elementType.ToString());
            }
            return Path.Combine(packageCopyPath, pathVirtual);
        }

        /// <summary>
        /// Получить путь к рабочей копии пакета.
        /// </summary>
        /// <param name="packageCopyPath">Путь к папке с рабочей копией.</param>
        /// <param name="packageName">Имя пакета.</param>
        /// <returns>Путь к рабочей копии пакета.</returns>
        public static string GetPackageWorkingCopyPath(string packageCopyPath, string packageName)
        {
            return Path.Combine(packageCopyPath, GetPackageDirectoryVirtualPath(packageName));
        }

        /// <summary>
        /// Получить путь к дескриптору пакета в репозитории.
        /// </summary>
        /// <param name="packageCopyPath">Путь к папке с рабочей копией.</param>
        /// <param name="packageName">Имя пакета.</param>
        /// <returns>Путь к дескриптору пакета в репозитории.</returns>
        public static string GetPackageDescriptorPath(string packageCopyPath, string packageName)
        {
            // Resolves to <packageCopyPath>/<packageName>/descriptor.json.
            return Path.Combine(packageCopyPath, packageName, "descriptor.json");
        }

        /// <summary>
        /// Выдает путь схемы в рабочей копии.
        /// </summary>
        /// <param name="rootPath">Путь к папке с рабочей копией.</param>
        /// <param name="packageName">Имя пакета.</param>
        /// <param name="schemaName">Имя схемы.</param>
        /// <returns>Путь схемы в рабочей копии.</returns>
        public static string GetSchemaPath(string rootPath, string packageName, string schemaName)
        {
            // Same result as GetPackageElementPath for a schema, e.g. root/Pkg/Schemas/Name.
            string packageDirectoryVitualPath = GetPackageDirectoryVirtualPath(packageName);
            string vitualPath = GetSchemaDirectoryVirtualPath(packageDirectoryVitualPath, schemaName);
            return Path.Combine(rootPath, vitualPath);
        }

        #endregion
    }
}
