/*
 * Shares one logger named DbConnection for database connection diagnostics.
 */
using Common.Logging;

namespace DorraVex.Core.Diagnostics {

	internal static class DbConnectionLog {

		#region Properties: Internal

		public static ILog Logger { get; } = LogManager.GetLogger("DbConnection");
		#endregion
	}
}
