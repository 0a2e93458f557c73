/*
 * Finds a process's running activities and completes or cancels a chosen set of them.
 * GetRunningElements flattens every flow element list of the process and keeps those in Running or
 * Error status. Both public actions go through ExecuteForRunningItems, which matches each
 * requested UId against one snapshot of those activities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;

namespace DorraVex.Core.Process
{

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;

	internal class ProcessFlowElementDispatcher : IProcessFlowElementDispatcher
	{

		#region Fields: Private

		private readonly Process _process;

		#endregion

		#region Constructors: Public

		public ProcessFlowElementDispatcher(Process process) {
			_process = process;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Items are handled in the given order, and the first UId with no running or erroring
		/// activity throws. Any items before it have already had the action applied.
		/// </summary>
		private void ExecuteForRunningItems(IEnumerable<Guid> itemUIds, Action<ProcessActivity> action) {
			// The snapshot is taken once, so an action that changes statuses does not change which
			// later UIds are found.
			var runningActivitiesNames = GetRunningElements<ProcessActivity>().ToList();
			foreach (var elementUId in itemUIds) {
				var element = runningActivitiesNames.FirstOrDefault(processElement => processElement.UId == elementUId);
				if (element == null) {
					throw new InvalidOperationException();
				}
				action(element);
			}
		}

		#endregion

		#region Methods: Public

		public void CompleteActivityExecution(IEnumerable<Guid> elementUIds, params object[] parameters) {
			ExecuteForRunningItems(elementUIds, item => item.Complete(parameters));
		}

		public void CancelActivityExecution(IEnumerable<Guid> elementUIds, params object[] parameters) {
			ExecuteForRunningItems(elementUIds, item => item.CancelExecuting(parameters));
		}

		/// <summary>
		/// Error-status elements count as running here, so they can still be completed or
		/// cancelled. The result is a read-only list built at call time, not a live view.
		/// </summary>
		public IEnumerable<TFlowElement> GetRunningElements<TFlowElement>() where TFlowElement : ProcessFlowElement {
			return _process.FlowElements.SelectMany(keyValuePair => keyValuePair.Value).Where(element =>
				element.Status == ProcessStatus.Running || element.Status == ProcessStatus.Error).OfType<TFlowElement>().ToList().AsReadOnly();
		}

		#endregion

	}

}
