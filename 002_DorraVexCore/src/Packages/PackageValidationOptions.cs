/*
 * Flags choosing which package validation checks run: schemas, schema data and SQL scripts are on
 * by default, hierarchy validation is off, and the internal options can be set only inside the
 * assembly.
 */
namespace DorraVex.Core.Packages
{
	using System.Collections.Generic;

	public class PackageValidationOptions
	{
		#region Properties: Internal

		internal bool ValidateElementsHierarchy { get; set; }

		internal IEnumerable<string> PackagesToValidate { get; set; }

		internal bool ValidateHierarchyOnly { get; set; }

		#endregion

		#region Properties: Public

		public bool ValidateHierarchy { get; set; }

		public bool ValidateSchemas {  get; set; } = true;

		public bool ValidateSchemaData { get; set; } = true;

		public bool ValidateSqlScripts { get; set; } = true;

		#endregion
	}
}
