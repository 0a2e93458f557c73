/*
 * Executes a web service user task within a process executing context and returns a boolean.
 */
namespace DorraVex.Core.Process
{
	public interface IWebServiceUserTask
	{
		bool Execute(ProcessWebService userTask, ProcessExecutingContext context);
	}
}
