/*
 * Always returns a new PackageFlatUriGenerator as the base URI generator.
 */
namespace DorraVex.Core.Packages
{
	internal class PackageUriGeneratorFactory
	{
		#region Methods: Internal

		internal static BasePackageUriGenerator CreateInstance() {
			return new PackageFlatUriGenerator();
		}
		#endregion
	}
}
