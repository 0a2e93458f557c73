/*
 * An intermediate catch event activity that completes only while running, and otherwise logs a
 * warning and skips completion.
 */
namespace DorraVex.Core.Process {
	public class ProcessIntermediateCatchEvent : ProcessActivity {
		public ProcessIntermediateCatchEvent() { }
		public ProcessIntermediateCatchEvent(UserConnection userConnection) : base(userConnection) { }

		public override bool CompleteExecuting(params object[] parameters) {
            // Returns true without calling the base completion when the status is not Running.
            if (Status != ProcessStatus.Running) {
            	Log.WarnFormat("Element {0} not completed because it has status: {1}", UId, Status);
            	return true;
            }
            return base.CompleteExecuting(parameters);
        }
	}
}
