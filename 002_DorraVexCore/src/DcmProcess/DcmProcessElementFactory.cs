/*
 * Creates runtime process elements for the elements of a DCM case schema. CreateProcessElement
 * picks a builder from the schema element's runtime type. A DcmSchemaElement is resolved by
 * recursing on the process flow element it wraps, then takes the DCM element's name and UId. Any
 * result that is a DcmStageUserTask is then given a dispatcher over the owning Process.
 * CreateSubProcess applies the same unwrapping to sub-processes.
 */
namespace DorraVex.Core.DcmProcess {

	#region Using Directives

	using DorraVex.Core.Process;

	#endregion

	///<summary>
	/// Класс фабрики элементов процесса модели кейсового приложения.
	///</summary>
	internal class DcmProcessElementFactory : BaseProcessElementFactory
	{

		#region Constructors: Public

		public DcmProcessElementFactory(ProcessComponentSet process) : base(process) { }

		#endregion


		#region Methods: Private

		/// <summary>
		/// Shared path for the DCM user tasks: the schema element's own factory method builds the
		/// element, the element is owned by this Process, and the standard flow node properties are
		/// copied from the schema element.
		/// </summary>
		private ProcessFlowElement CreateProcessElement(
			ProcessSchemaFlowNode schemaElement,
			System.Func<UserConnection, ProcessFlowElement> createProcessElement) {
			var processElement = createProcessElement(UserConnection);
			processElement.Owner = Process;
			InitializeFlowNodeProperties(processElement, schemaElement);
			return processElement;
		}

		private ProcessFlowElement CreateChangeStageUserTask(DcmSchemaChangeStageUserTask userTaskSchema) {
			return CreateProcessElement(userTaskSchema, userTaskSchema.CreateProcessElement);
		}

		private ProcessFlowElement CreateStageTransitionUserTask(DcmSchemaStageTransitionUserTask userTaskSchema) {
			return CreateProcessElement(userTaskSchema, userTaskSchema.CreateProcessElement);
		}

		/// <summary>
		/// Overwrites the name and schema UId taken from the wrapped element, so the runtime
		/// element is identified by the DCM element rather than what it wraps.
		/// </summary>
		private void InitDcmSchemaElement(ProcessFlowElement processElement, DcmSchemaElement dcmSchemaElement) {
			processElement.Name = dcmSchemaElement.Name;
			processElement.SchemaElementUId = dcmSchemaElement.UId;
		}

		#endregion

		#region Methods: Public

		public override ProcessFlowElement CreateProcessElement(BaseProcessSchemaElement schemaElement) {
			ProcessFlowElement result;
			// Cases are tried top to bottom and the first match wins. Any element implementing
			// IProcessElementInstanceFactory builds itself before the type checks below, and the
			// DCM user task cases are checked before the general ProcessSchemaUserTask case.
			switch (schemaElement) {
				case IProcessElementInstanceFactory factory:
					result = factory.CreateProcessElement(UserConnection);
					break;
				case ProcessSchemaStartSignalEvent _:
					result = CreateStartSignalInstance();
					break;
				case ProcessSchemaIntermediateCatchSignalEvent catchSignalEvent:
					result = CreateIntermediateCatchSignalInstance(catchSignalEvent);
					break;
				case ProcessSchemaTerminateEvent _:
					result = CreateTerminateEventInstance();
					break;
				case DcmSchemaChangeStageUserTask userTaskSchema:
					result = CreateChangeStageUserTask(userTaskSchema);
					break;
				case DcmSchemaStageTransitionUserTask userTaskSchema:
					result = CreateStageTransitionUserTask(userTaskSchema);
					break;
				case ProcessSchemaUserTask processSchemaUserTask:
					result = CreateUserTaskInstance(processSchemaUserTask);
					break;
				case ProcessSchemaSubProcess subProcessSchema:
					result = CreateSubProcessInstance(subProcessSchema);
					break;
				case DcmSchemaElement processSchemaElement:
					// Recurses on the wrapped flow element; if that is itself unsupported,
					// NotSupportedException is thrown from the inner call.
					result = CreateProcessElement(processSchemaElement.ProcessFlowElement);
					InitDcmSchemaElement(result, processSchemaElement);
					break;
				default:
					throw new System.NotSupportedException();
			}
			// Runs after every case, so a DcmStageUserTask gets a dispatcher whichever branch
			// created it.
			if (result is DcmStageUserTask dcmUserTask) {
				var dispatcher = new ProcessFlowElementDispatcher(Process);
				dcmUserTask.Initialize(dispatcher);
			}
			return result;
		}

		public override DorraVex.Core.Process.Process CreateSubProcess(BaseProcessSchemaElement schemaElement,
			BaseProcessSchema baseProcessSchema) {
			// A DCM element is unwrapped to its process flow element before the base builds the
			// sub-process; other elements go to the base unchanged.
			if (schemaElement is DcmSchemaElement processSchemaElement) {
				var subProcess = base.CreateSubProcess(processSchemaElement.ProcessFlowElement, baseProcessSchema);
				InitDcmSchemaElement(subProcess, processSchemaElement);
				return subProcess;
			}
			return base.CreateSubProcess(schemaElement, baseProcessSchema);
		}

		#endregion

	}

}
