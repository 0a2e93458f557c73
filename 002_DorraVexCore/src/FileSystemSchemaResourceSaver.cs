/*
 * Writes and deletes schema resource files through injected directory and file stream
 * abstractions. Each schema has a directory built from its package, schema and manager names, with
 * one XML file per culture.
 */
namespace DorraVex.Core
{
	using System;
	using System.IO;
	using DorraVex.Common;

	/// <summary>
	/// Schema resources saver for file system.
	/// </summary>
	internal class FileSystemSchemaResourceSaver : ISchemaResourceSaver
	{
		#region Constants: Internal

		/// <summary>
		/// The name of resource file.
		/// </summary>
		internal const string ResourceFileName = "resource";

		#endregion

		#region Fields : Private

		private readonly IO.IDirectory _directory;
		private readonly Common.IO.IFileStream _fileStream;

		#endregion

		#region Constructors : Public

		/// <summary>
		/// Initializes a new instance of the <see cref="FileSystemSchemaResourceSaver" /> class.
		/// </summary>
		public FileSystemSchemaResourceSaver(IO.IDirectory directory, Common.IO.IFileStream fileStream) {
			// Both dependencies are required, so a null one fails at construction rather than on
			// first save.
			ValidateUtilities.CheckArgumentNull(directory, nameof(directory));
			ValidateUtilities.CheckArgumentNull(fileStream, nameof(fileStream));
			_directory = directory;
			_fileStream = fileStream;
		}

		#endregion

		/// <summary>
		/// For example, culture "en-US" gives "resource.en-US.xml", and a null or empty culture
		/// gives "resource.xml".
		/// </summary>
		internal static string GetResourceFileName(string cultureName, string resourceName = ResourceFileName) {
			if (string.IsNullOrEmpty(cultureName)) {
				return $"{resourceName}.xml";
			}
			return $"{resourceName}.{cultureName}.xml";
		}

		#region Methods : Public

		public void SaveResource(string packageName, string schemaName, string cultureName, string managerName,
				byte[] resource) {
			if (resource == null) {
				throw new ArgumentNullException(ResourceFileName);
			}
			var resourcePath = DesignMode.FileDesignModePathBuilder.GetResourceDirectoryPath(
				packageName, schemaName, managerName);
			// The directory is created before the file is opened, and FileMode.Create overwrites
			// an existing file of the same name.
			_directory.CreateDirectory(resourcePath);
			var resourceFileName = GetResourceFileName(cultureName);
			var resourceFilePath = Path.Combine(resourcePath, resourceFileName);
			using (var memoryStream = new MemoryStream(resource)) {
				using (var stream = _fileStream.Open(resourceFilePath, FileMode.Create)) {
					StreamUtilities.Write(memoryStream, stream);
				}
			}
		}

		public void DeleteResources(string managerName, string schemaName, string packageName) {
			var resourcePath = DesignMode.FileDesignModePathBuilder.GetResourceDirectoryPath(
				packageName, schemaName, managerName);
			// A missing directory makes this a no-op; the recursive delete removes every culture
			// file at once.
			if (_directory.Exists(resourcePath)) {
				_directory.Delete(resourcePath, true);
			}
		}

		#endregion

	}

}
