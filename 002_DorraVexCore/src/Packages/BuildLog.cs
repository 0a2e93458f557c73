/*
 * Holds one shared logger, created once, for the "Build" category.
 */
namespace DorraVex.Core.Packages
{
	using global::Common.Logging;

	internal static class BuildLog
	{
		public static ILog Logger { get; } = LogManager.GetLogger("Build");
	}
}
