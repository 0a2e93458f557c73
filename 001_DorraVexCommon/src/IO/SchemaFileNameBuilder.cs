/*
 * Builds a package-specific schema file name by inserting the package name between a file's base
 * name and its extension.
 */
namespace DorraVex.Common.IO
{
	using System.IO;

	internal static class SchemaFileNameBuilder
	{

		#region Methods: Public

		public static string GetSchemaFileName(string packageName, string fileName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(fileName, "fileName");
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
			string extension = Path.GetExtension(fileName);
			// For package "Base" and "Schema.xml" this yields "Schema.Base.xml"; any directory
			// part of fileName is dropped.
			return fileNameWithoutExtension + "." + packageName + extension;
		}

		public static string GetSchemaFileName(string packageName, string fileNameWithoutExtension, string extension) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(fileNameWithoutExtension, "fileNameWithoutExtension");
			ValidateUtilities.CheckArgumentNullOrEmpty(extension, "extension");
			// The extension needs its leading dot: "Schema" plus "xml" has no extension, giving
			// "Schemaxml.Base".
			string fileName = fileNameWithoutExtension + extension;
			return GetSchemaFileName(packageName, fileName);
		}
		#endregion
	}
}
