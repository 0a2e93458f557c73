namespace DorraVex.Core.Packages
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Provides methods for getting binary content of specified package. 
    /// </summary>
    public interface IPackageContentProvider : IPackageDataProvider, IPackageResourceProvider, IFileContentProvider
    {
        #region Methods : Public

        /// <summary>
        /// Callers own the returned streams and must dispose of them.
        /// </summary>
        Stream GetSchemaMetaData(Package package, SchemaDescriptor schema);

        /// <summary>
        /// Keys are value names and each maps to its own stream.
        /// </summary>
        IDictionary<string, Stream> GetSchemaStreamValues(Package package, SchemaDescriptor schema);

		/// <summary>
		/// Pairs are schema name and source text.
		/// </summary>
		IEnumerable<KeyValuePair<string, string>> GetSchemasSources(Package package);

		/// <summary>
		/// Returns content of reference assembly file with file name <see cref="AssemblyDescriptor.ReferenceAssemblyFileName"/>
		/// in specified package descriptor.
		/// </summary>
		/// <param name="package">Package descriptor.</param>
		/// <param name="schema">Assembly descriptor.</param>
		/// <returns>Specified assembly stream.</returns>
		Stream GetReferenceAssembly(Package package, AssemblyDescriptor schema);

        /// <summary>
        /// Returns the schema's properties as name and value text.
        /// </summary>
        IDictionary<string, string> GetSchemaProperties(Package package, SchemaDescriptor schema);

        /// <summary>
        /// Возвращает файл sql скрипта с именем <see cref="SqlScriptDescriptor.SqlScriptFileName"/> из указанного
        /// <paramref name="package"/>.
        /// </summary>
        /// <param name="package">Дескриптор пакета.</param>
        /// <param name="sqlScript">Дескриптор sql скрипта.</param>
        /// <returns>Дескриптор файла sql скрипта.</returns>
        Stream GetSqlScript(Package package, SqlScriptDescriptor sqlScript);

        /// <summary>
        /// The next three return the C#, JavaScript and LESS body of a schema.
        /// </summary>
        Stream GetSchemaCs(Package package, SchemaDescriptor schema);

        Stream GetSchemaJs(Package package, SchemaDescriptor schema);

        Stream GetSchemaLess(Package package, SchemaDescriptor schema);

        #endregion Methods : Public
    }
}
