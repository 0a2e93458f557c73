namespace DorraVex.Core.Packages
{
	using System;
	using System.Linq;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Parses resources and culture names from file name and directory.
	/// </summary>
	internal class ResourceNameParser : IResourceNameParser
	{
		#region Fields: Private

		private const string ManagerNamePostfix = "SchemaManager";
		/// <summary>
		/// Name is greedy, so "Base.Entity.en-US.resx" gives Name "Base.Entity" and Culture
		/// "en-US"; the class allows letters, digits, '_', '+' and '.'.
		/// </summary>
		private static readonly Regex _cultureFromCoreRecourceFileName = new Regex(@"(?<Name>[\w+\.]+)\.(?<Culture>[^\.]+)\.\w+$");

		#endregion
		#region Methods: Public

		/// <summary>
		/// Find culture name by resource file name.
		/// </summary>
		/// <param name="fileName">File name contains culture name.</param>
		/// <returns>Returns culture name or <see cref="string.Empty"/>.</returns>
		public string FindCultureNameFromResourceFileName(string fileName) {
			// A name with fewer than two dots, such as "Base.resx", does not match and yields an
			// empty string.
			Match match = _cultureFromCoreRecourceFileName.Match(fileName);
			if (!match.Success) {
				return string.Empty;
			}
			return match.Groups["Culture"].Value;
		}

		/// <summary>
		/// Find manager name by resource file name.
		/// </summary>
		/// <param name="fileName">File name contains manager name.</param>
		/// <returns>Returns manager name or <see cref="string.Empty"/>.</returns>
		public string FindManagerNameFromCoreResourceFileName(string fileName) {
			Match match = _cultureFromCoreRecourceFileName.Match(fileName);
			if (!match.Success) {
				return string.Empty;
			}
			return match.Groups["Name"].Value;
		}

		/// <summary>
		/// Finds schema name by full schema.
		/// </summary>
		/// <param name="directoryName">Name of directory with schema and manager.</param>
		/// <returns>Returns schema name.</returns>
		public virtual string FindSchemaNameFromDirectoryName(string directoryName) {
			// Only the part before the first dot is kept: "Contact.Entity" gives "Contact" and
			// "A.B.C" gives "A".
			if (directoryName.Contains(".")) {
				return directoryName.Split('.')[0];
			}
			return directoryName;
		}

		/// <summary>
		/// Finds manager name by full schema.
		/// </summary>
		/// <param name="directoryName">Schema and manager directory name.</param>
		/// <returns>Returns schema name.</returns>
		public string FindManagerNameFromDirectoryName(string directoryName) {
			string managerName = string.Empty;
			if (directoryName.Contains(".")) {
				// Only the second segment is taken: "Contact.Entity" gives "Entity" and "A.B.C"
				// gives "B".
				managerName = directoryName.Split('.')[1];
			}
			return managerName;
		}

		/// <summary>
		/// Gets manager full name by short.
		/// </summary>
		/// <param name="shortManagerName">Short manager name.</param>
		/// <returns>Returns full manager name.</returns>
		public string GetFullManagerName(string shortManagerName) {
			return shortManagerName + ManagerNamePostfix;
		}

		/// <summary>
		/// Gets manager short name from full.
		/// </summary>
		/// <param name="fullManagerName">Full manager name.</param>
		/// <returns>Returns short manager name.</returns>
		public string GetShortManagerName(string fullManagerName) {
			// Every occurrence of the postfix is removed, not just a trailing one.
			return fullManagerName.Replace(ManagerNamePostfix, string.Empty);
		}

		#endregion
	}
} 
