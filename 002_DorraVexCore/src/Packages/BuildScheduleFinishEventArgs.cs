/*
 * Finish event data for a build schedule. The constructor always reports success and stores the
 * schedule it is given.
 */
namespace DorraVex.Core.Packages
{
	public class BuildScheduleFinishEventArgs : BaseFinishEventArgs
	{
		public BuildScheduleFinishEventArgs(BuildSchedule<ModuleDescriptor> buildSchedule)
			: base(true)
		{
			BuildSchedule = buildSchedule;
		}

		public BuildSchedule<ModuleDescriptor> BuildSchedule { get; private set; }
	}
}
