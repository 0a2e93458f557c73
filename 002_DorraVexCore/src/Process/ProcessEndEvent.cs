namespace DorraVex.Core.Process
{
	/// <summary>
	/// Represents element that reports the end of the executed process.
	/// The process may end with the finalization of one of the executing branches, or with the completion of all branches.
	/// </summary>
	public class ProcessEndEvent : ProcessFlowElement
	{

		#region Methods: Protected

		protected override bool InternalExecute(ProcessExecutingContext context) {
			// Status is set to Done before the base execution runs.
			context.Process.Status = ProcessStatus.Done;
			return base.InternalExecute(context);
		}
		#endregion

	}
}
