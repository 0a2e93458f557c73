/*
 * Holds one shared logger, created once, for the "InstallZipPackage" category.
 */
namespace DorraVex.Core.Packages
{
	using global::Common.Logging;
	
	internal static class InstallZipPackageLog
	{
		public static ILog Logger { get; } = LogManager.GetLogger("InstallZipPackage");
	}
}
