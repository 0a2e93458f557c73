/*
 * Finish event data for a workspace build, carrying only its success flag.
 */
namespace DorraVex.Core.Packages
{
	public class WorkspaceBuildFinishEventArgs : BaseFinishEventArgs
	{
		public WorkspaceBuildFinishEventArgs(bool success)
			: base(success)
		{
			
		}
	}
}
