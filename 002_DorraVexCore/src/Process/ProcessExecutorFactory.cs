/*
 * Delegate that builds a process executor from a user connection and executor options.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Core;

	internal delegate IProcessExecutor ProcessExecutorFactory(UserConnection connection, ProcessExecutorOptions options);
}
