using System.Collections.ObjectModel;
using System.IO;

namespace DorraVex.Core.CodeGeneration
{

	/// <summary>
	/// Конфигурация настроек генерации исходников.
	/// </summary>
	/// <typeparam name="TSchema">Тип схемы, функции которой генерируются.</typeparam>
	public class SchemaCodeGeneratorSourceConfiguration<TSchema> where TSchema: Schema
	{

		#region Fields: Private

		/// <summary>
		/// Список пространств имен, добавляемых по умолчанию.
		/// </summary>
		private Collection<string> _commonUsingCollection;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Расширение в названии выходного файла исходного кода.
		/// </summary>
		public string OutputExtension {
			get;
			set;
		}

		/// <summary>
		/// Имя папки под которой необходимо размещать файл исходного кода.
		/// </summary>
		public string OutputFolderName {
			get;
			set;
		}

		/// <summary>
		/// Список пространств имен, добавляемых по умолчанию.
		/// </summary>
		public Collection<string> CommonUsingCollection {
			get {
				// The collection is created on first access, so callers can add to it without a
				// null check.
				return _commonUsingCollection ?? (_commonUsingCollection = new Collection<string>());
			}
		}

		#endregion


		/// <summary>
		/// Получение полного наименования файла для генерируемой схемы.
		/// </summary>
		/// <param name="resource">Ресурс схемы.</param>
		/// <param name="sourceDirectory">Корневая директория для генерируемых схем, прописанная в конфигурации.</param>
		/// <returns>Наименование файла без расширения с путем к корневой папке для генерации.</returns>
		public string GetSchemaGeneratorResourceFileName(SchemaCodeGeneratorResource<TSchema> resource,
			string sourceDirectory) {
			string schemaName = resource.Name;
			// The subfolder is used only when OutputFolderName is set, and it goes under a folder
			// named after the schema.
			string subDirectory = string.IsNullOrEmpty(OutputFolderName)
				? string.Empty
				: Path.Combine(schemaName, OutputFolderName);
			string outputDirectory = Path.Combine(sourceDirectory, subDirectory);
			// Example: resource "Account", source directory "C:\src", OutputFolderName "Generated"
			// and extension ".cs" give "C:\src\Account\Generated\Account.cs"; with no folder name
			// the result is "C:\src\Account.cs".
			return Path.Combine(outputDirectory, schemaName + OutputExtension);
		}
	}
}
