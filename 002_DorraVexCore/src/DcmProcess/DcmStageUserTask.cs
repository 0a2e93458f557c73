#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.Process;
using DorraVex.Core.Process.Configuration;

#endregion

namespace DorraVex.Core.DcmProcess
{

	#region Class: DcmStageUserTask 

	/// <summary>
	/// Stage activity of a case process. Entering a stage completes every other running stage, and
	/// leaving it cancels the elements still running inside it.
	/// </summary>
	[Serializable]
	internal sealed class DcmStageUserTask : ProcessActivity
	{
		#region Fields: Private

		/// Value signalizes that value of IsFinalStage property is initialized.
		[NonSerialized]
		private bool _isFinalStageInitialized;

		/// Value signalizes that value of HasStageElements property is initialized.
		[NonSerialized]
		private bool _hasStageElementsInitialized;

		/// Schema of process.
		private DcmSchema _dcmSchema;

		/// True if stage is final.
		[NonSerialized]
		private bool _isFinalStage;

		/// True if stage has inner elements.
		[NonSerialized]
		private bool _hasStageElements;

		/// Dispatcher of process.
		[NonSerialized]
		private IProcessFlowElementDispatcher _elementDispatcher;

		#endregion

		#region Constructors: Public

		public DcmStageUserTask(UserConnection userConnection) :
			base(userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			IsLogging = true;
			// The completion condition is evaluated only when the activity is stored in the
			// database.
			SerializeToDB = true; // Enables executing of completion condition.
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Gets instance of schema of process.
		/// </summary>
		private DcmSchema DcmSchema =>_dcmSchema ?? (_dcmSchema = (DcmSchema)Owner.BaseProcessSchema);

		/// <summary>
		/// Gets value - true if stage is final.
		/// </summary>
		private bool IsFinalStage {
			// Computed once and then cached; the flag and the initialized marker are both
			// NonSerialized.
			get {
				if (_isFinalStageInitialized) {
					return _isFinalStage;
				}
				DcmSchema dcmSchema = DcmSchema;
				DcmSchemaStage stageSchema = dcmSchema.Stages.FindByUId(SchemaElementUId);
				_isFinalStage = dcmSchema.GetIsFinalStage(stageSchema);
				_isFinalStageInitialized = true;
				return _isFinalStage;
			}
		}

		/// <summary>
		/// Gets value - true if stage has inner elements.
		/// </summary>
		private bool HasStageElements {
			get {
				if (!_hasStageElementsInitialized) {
					DcmSchemaStage stageSchema = DcmSchema.Stages.FindByUId(SchemaElementUId);
					_hasStageElements = !stageSchema.Elements.IsNullOrEmpty();
					_hasStageElementsInitialized = true; 
				}
				return _hasStageElements;
			}
		}

		/// <summary>
		/// Dispatcher of process.
		/// </summary>
		private IProcessFlowElementDispatcher ElementDispatcher {
			get {
				if (_elementDispatcher == null) {
					// Initialize must be called with a dispatcher before any member that uses the
					// dispatcher.
					throw new InvalidObjectStateException();
				}
				return _elementDispatcher;
			}
		}

		/// <summary>
		/// Gets value - true if all stage elements are executed.
		/// </summary>
		private bool IsSatisfiedStageCompletionCondition => !GetRunningElements().Any();

		#endregion

		#region Methods: Private

		/// <summary>
		/// True only if the element's schema element exists in the process schema and also belongs
		/// to this stage.
		/// </summary>
		private bool GetIsProcessElementInStage(ProcessActivity element, DcmSchemaStage stage) {
			BaseProcessSchemaElement schemaElement = DcmSchema.BaseElements.FindByUId(element.SchemaElementUId);
			if (schemaElement != null) {
				schemaElement = stage.Elements.FindByUId(schemaElement.UId);
			}
			return schemaElement != null;
		}

		private IList<ProcessActivity> GetRunningElements() {
			IProcessFlowElementDispatcher dispatcher = ElementDispatcher;
			DcmSchemaStage stage = DcmSchema.Stages.FirstOrDefault(item => item.UId == SchemaElementUId);
			// A stage missing from the schema is logged and treated as having no running elements,
			// not as an error.
			if (stage == null) {
				string message = "Schema for stage {0} is not found. Process instance: {1}";
				Log.WarnFormat(message, SchemaElementUId, Owner.UId);
				return new List<ProcessActivity>();
			}
			List<ProcessActivity> result = dispatcher.GetRunningElements<ProcessActivity>()
				.Where(element => GetIsProcessElementInStage(element, stage)).ToList();
			return result;
		}

		private void CancelRunningActivities() {
			IList<ProcessActivity> runningElements = GetRunningElements();
			var elementsNames = new List<Guid>();
			var elementsUIds = new List<Guid>();
			foreach (ProcessActivity element in runningElements) {
				Guid elementUId = element.UId;
				// Component sets are cancelled separately, with MustKeepProcessData set so their
				// process data is kept; other activities are cancelled without arguments.
				if (element is ProcessComponentSet) {
					elementsNames.Add(elementUId);
				} else {
					elementsUIds.Add(elementUId);
				}
			}
			ElementDispatcher.CancelActivityExecution(elementsUIds);
			var args = new CancelProcessExecutingEventArgs {MustKeepProcessData = true};
			ElementDispatcher.CancelActivityExecution(elementsNames, args);
		}

		#endregion

		#region Methods: Protected

		protected override bool InternalExecute(ProcessExecutingContext context) {
			base.InternalExecute(context);
			// Only one stage stays active: every other running stage task is completed, and this
			// one is excluded by UId.
			IList<DcmStageUserTask> stages = ElementDispatcher.GetRunningElements<DcmStageUserTask>().ToList();
			IList<Guid> taskProcessUIds = stages.Select(userTask => userTask.UId)
				.Where(elementUId => elementUId != UId).ToList(); // Without self.
			string senderName = context.SenderName;
			ElementDispatcher.CompleteActivityExecution(taskProcessUIds);
			// The completed stages name themselves in the shared context; the flow goes on from this stage.
			context.SenderName = senderName;
			// A final stage with no inner elements finishes at once.
			return IsFinalStage && !HasStageElements;
		}

		protected override void WriteProcessParameters() {
		}

		protected override bool NeedBreakProcessExecuting(ProcessActivityAfterEventArgs e) {
			// Execution continues when the stage is final and empty, or when it is not Done yet;
			// otherwise it breaks.
			if ((IsFinalStage && !HasStageElements) ||(Status != ProcessStatus.Done)) {
				e.Result = true;
				return false;
			}
			return true;
		}

		#endregion

		#region Methods: Internal

		internal void Initialize(IProcessFlowElementDispatcher elementDispatcher) {
			ValidateUtilities.CheckArgumentNull(elementDispatcher, "elementDispatcher");
			_elementDispatcher = elementDispatcher;
		}

		#endregion

		#region Methods: Public

		public override bool CompleteExecuting(params object[] parameters) {
			// Running inner elements are cancelled before the base completion runs.
			CancelRunningActivities();
			return base.CompleteExecuting(parameters);
		}

		public override void CancelExecuting(params object[] parameters) {
			// A final stage whose elements have all finished is logged as Done instead of
			// Cancelled.
			if (IsFinalStage && IsSatisfiedStageCompletionCondition) {
				UpdateStatusInLog(UserConnection, ProcessStatus.Done);
				return;
			}
			base.CancelExecuting(parameters);
		}

		#endregion

	}

	#endregion

}
