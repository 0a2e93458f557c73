namespace DorraVex.Core.Packages
{
	using global::Common.Logging;

	/// <summary>
	/// The auxiliary class of storing the loggers with categories
	/// </summary>
	internal static class PackagesLog
	{
		/// <summary>
		/// It is used to categorize the log records about packages
		/// </summary>
		public static ILog Logger { get; } = LogManager.GetLogger("Packages");
	}
}
