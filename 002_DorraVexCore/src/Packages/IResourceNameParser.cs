namespace DorraVex.Core.Packages
{
	/// <summary>
	/// It is a parser used to retrieve data from Resource names.
	/// </summary>
	public interface IResourceNameParser
	{
		#region Methods: Public

		/// <summary>
		/// Each Find method returns a part of a resource file or directory name, and may return
		/// null when the name does not match.
		/// </summary>
		string FindCultureNameFromResourceFileName(string fileName);

		string FindManagerNameFromCoreResourceFileName(string fileName);

		string FindSchemaNameFromDirectoryName(string directoryName);

		string FindManagerNameFromDirectoryName(string directoryName);

		/// <summary>
		/// Converts between the short and full forms of a manager name.
		/// </summary>
		string GetFullManagerName(string shortManagerName);

		string GetShortManagerName(string fullManagerName);

		#endregion
	}
}
