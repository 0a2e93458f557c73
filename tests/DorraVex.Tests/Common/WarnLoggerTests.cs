/*
 * Logs 1999 ms through a WarnLogger on a capturing adapter and checks for a warning that renders
 * it as 1 s and the remaining 999 ms.
 */
namespace DorraVex.Tests.Common
{
	using DorraVex.Common.PerformanceLogging;
	using global::Common.Logging;
	using global::Common.Logging.Simple;
	using Xunit;

	public class WarnLoggerTests
	{

		[Fact]
		public void LogTime_WritesWholeSecondsAndMillisecondRemainder() {
			var adapter = new CapturingLoggerFactoryAdapter();
			var logger = new WarnLogger(adapter.GetLogger("Performance"), "Build");
			logger.LogTime(1999);
			Assert.Equal(LogLevel.Warn, adapter.LastEvent.Level);
			Assert.Equal("Operation [Build] took 1 s 999 ms", adapter.LastEvent.RenderedMessage);
		}

	}
}
