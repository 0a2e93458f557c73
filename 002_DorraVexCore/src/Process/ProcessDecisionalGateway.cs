using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	using DorraVex.Core.DB;

	#region Class: ProcessDecisionalGateway

	/// <summary>
	/// Represents an activity of a gateway that sets a branching condition on an outgoing stream.
	/// </summary>
	public class ProcessDecisionalGateway : ProcessFlowElement, IDecisionProvider
	{

		#region Fields: Private

		private ICollection<BranchingDecision> _branchingDecisions;
		private ICollection<BranchingDecision> _resultDecisions;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the user decision question.
		/// </summary>
		public LocalizableString Question { get; set; }

		/// <summary>
		/// Gets or sets the value that forces a user to choose only one of the suggested answers.
		/// </summary>
		public bool IsDecisionRequired { get; set; }

		/// <summary>
		/// Gets or sets the branching type.
		/// </summary>
		public GatewayBranchingMode BranchingMode { get; set; }

		/// <summary>
		/// Gets or sets the value of user decision option type: decision or condition.
		/// </summary>
		public GetewayDecisionSelectionMode DecisionMode { get; set; }

		/// <summary>
		/// Gets or sets the array of possible user decision.
		/// </summary>
		public ICollection<BranchingDecision> BranchingDecisions {
			// The getter never returns null: after a null assignment, the next read creates a new
			// empty collection.
			get => _branchingDecisions ?? (_branchingDecisions = new Collection<BranchingDecision>());
			set => _branchingDecisions = value;
		}

		/// <summary>
		/// Gets or sets process element decisions.
		/// </summary>
		public ICollection<BranchingDecision> ResultDecisions {
			get => _resultDecisions ?? (_resultDecisions = new Collection<BranchingDecision>());
			set => _resultDecisions = value;
		}

		/// <summary>
		/// The delegate binds the execution logic of the process to displaying the dialog window for executing the gateway task.
		/// </summary>
		public Action<Guid, string> ShowUserDecisionDialog { get; set; }
		#endregion

		#region Methods: Protected

		/// <summary>
		/// Listens for the execution of a process and, if necessary, redirects the user to
		/// a window with user selections.
		/// </summary>
		/// <param name="context">Represents the context of process execution.</param>
		/// <returns>True - if success, else - false.</returns>
		protected override bool InternalExecute(ProcessExecutingContext context) {
			// In UserDecision mode with a dialog bound, execution pauses here and returns false.
			// ContinueExecution resumes the process later. Without a dialog delegate, execution
			// falls through to the base logic.
			if (BranchingMode == GatewayBranchingMode.UserDecision && ShowUserDecisionDialog != null) {
				// The Guid constructor throws FormatException if InstanceUId is not a valid GUID
				// string.
				ShowUserDecisionDialog(new Guid(Owner.InstanceUId), Name);
				return false;
			}
			return base.InternalExecute(context);
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Proceeds to execute the process from the node to which the user selected answer
		/// is mapped.
		/// </summary>
		public void ContinueExecution() {
			// A fresh context for the owner process, with this gateway recorded as the sender.
			var args = new ProcessActivityAfterEventArgs {
				Result = true,
				Context = new ProcessExecutingContext(Owner.UserConnection) {
					SenderName = Name,
					Process = Owner
				}
			};
			// Order matters: the gateway is marked executed and Executed is raised before the
			// owner's queue runs. Property data is written only after the queue has been
			// processed.
			IsExecuted = true;
			OnExecuted(args);
			Owner.ProcessQueue(args.Context);
			Owner.WritePropertiesData();
		}

		/// <summary>
		/// Adds the final gateway value based on all user input values.
		/// </summary>
		/// <param name="decisionName">The value of the user decision name.</param>
		public void AddResultDecision(string decisionName) {
			// Decisions are matched by name. Each call appends, so recording the same name twice
			// adds it twice.
			var resultDecision = BranchingDecisions
				.Find(d => d.Name == decisionName);
			ResultDecisions.Add(resultDecision);
		}

		/// <summary>
		/// Controls the ability to execute a process based on the answer selection of
		/// the user.
		/// </summary>
		/// <param name="searchDecisions">Array of user answers.</param>
		/// <returns>True if the gateway allows subsequent execution of the process, otherwise - false.</returns>
		public bool GetHasResultDecision(ICollection<BranchingDecision> searchDecisions) {
			// Uses the default equality of BranchingDecision. True when any of the given decisions
			// was recorded; an empty input always gives false.
			return ResultDecisions.Intersect(searchDecisions).Count() != 0;
		}
		#endregion

	}

	#endregion



}
