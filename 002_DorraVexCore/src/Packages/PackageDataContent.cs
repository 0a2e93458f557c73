/*
 * Wraps the array of package data rows in a single content object.
 */
namespace DorraVex.Core.Packages
{
	internal class PackageDataContent
	{
		#region Properties: Public

		public PackageDataRow[] PackageData { get; set; }

		#endregion
	}
}
