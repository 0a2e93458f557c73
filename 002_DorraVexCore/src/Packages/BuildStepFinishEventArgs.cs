/*
 * Finish event data for one build step, holding the step's index and its success flag.
 */
namespace DorraVex.Core.Packages
{
	public class BuildStepFinishEventArgs : BaseFinishEventArgs
	{
		internal BuildStepFinishEventArgs(int stepIndex, bool success)
			: base(success)
		{
			StepIndex = stepIndex;
		}

		public int StepIndex { get; private set; }
	}
}
