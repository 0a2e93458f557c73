/*
 * Turns process schema elements into runtime flow elements. CreateProcessElement casts its
 * argument to ProcessSchemaBaseElement and switches on its BPMN element name code. Each recognised
 * code casts the element to the matching schema type and calls its own creation routine, most of
 * which construct the element and then copy node settings with InitializeFlowNodeProperties. Any
 * other code falls back to the schema element's own CreateProcessFlowElement, and a null result
 * there throws NotSupportedException.
 */
using System;
using DorraVex.Common;
using DorraVex.Core.Factories;

namespace DorraVex.Core.Process
{
	using DorraVex.Core.DB;

	/// <summary>
	/// Represents the base class to create the workflow element.
	/// </summary>
	internal class ProcessElementFactory: BaseProcessElementFactory
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessElementFactory"/> class with the specified
		/// process owner.
		/// </summary>
		/// <param name="process">The owner of the process.</param>
		public ProcessElementFactory(ProcessComponentSet process) : base(process) {
		}
		#endregion

		#region Methods: Private

		private ProcessFlowElement CreateFlowElementInstance(ProcessSchemaBaseElement schemaElement) {
			ProcessFlowElement element;
			string elementTypeName = schemaElement.BpmnElementName;
			// Codes are compared exactly, so "ut" does not match "UT"; each cast below throws
			// InvalidCastException if the schema element is not of the type its code implies.
			switch (elementTypeName) {
				case "UT":
					var userTaskSchemaElement = (ProcessSchemaUserTask)schemaElement;
					element = CreateProcessUserTask(userTaskSchemaElement);
					break;
				case "FT":
					var formulaFlowNode = (ProcessSchemaFormulaTask)schemaElement;
					element = CreateProcessFormulaTask(formulaFlowNode);
					break;
				case "ST":
					element = CreateProcessScriptTask(schemaElement);
					break;
				case "TE":
					element = CreateTerminateEvent(schemaElement);
					break;
				case "STE":
					element = CreateStartTimerEvent(schemaElement);
					break;
				case "SE":
					element = CreateStartEvent(schemaElement);
					break;
				case "ICS":
					var intermediateCatchSignalEventSchema = (ProcessSchemaIntermediateCatchSignalEvent)schemaElement;
					element = CreateIntermediateCatchSignalInstance(intermediateCatchSignalEventSchema);
					break;
				case "ICM":
					element = CreateIntermediateCatchMessageInstance((ProcessSchemaIntermediateCatchMessageEvent)schemaElement);
					break;
				case "ITS":
					var schemaIntermediateThrowSignalEvent = (ProcessSchemaIntermediateThrowSignalEvent)schemaElement;
					element = CreateIntermediateThrowSignalInstance(schemaIntermediateThrowSignalEvent);
					break;
				case "SS":
					// No schema element is passed on this branch, so nothing from the schema is
					// copied here.
					element = CreateStartSignalInstance();
					break;
				case "SP":
					var schemaSubProcess = (ProcessSchemaSubProcess) schemaElement;
					element = CreateSubProcessInstance(schemaSubProcess);
					break;
				case "ICT":
					var intermediateCatchTimerSchema = (ProcessSchemaIntermediateCatchTimerEvent) schemaElement;
					element = CreateIntermediateCatchTimerInstance(intermediateCatchTimerSchema);
					break;
				default:
					// Fallback for any code not listed above: the schema element builds its own
					// flow element using the current user connection.
					element = schemaElement.CreateProcessFlowElement(UserConnection);
					if (element == null) {
						// The exception message is the unrecognised code itself, for example
						// "XYZ".
						throw new NotSupportedException(elementTypeName);
					}
					break;
			}
			return element;
		}

		private ProcessUserTask CreateProcessUserTask(ProcessSchemaUserTask schemaUserTask) {
			ProcessUserTask processElement = CreateUserTaskInstance(schemaUserTask);
			// Only user tasks are also passed to SubscribeAfterActivitySave, together with their
			// schema element, before being returned.
			SubscribeAfterActivitySave(processElement, schemaUserTask);
			return processElement;
		}

		private ProcessFlowElement CreateIntermediateCatchTimerInstance(
				ProcessSchemaIntermediateCatchTimerEvent intermediateCatchTimerSchema) {
			// The timer event is the only element here that receives the user connection through
			// its constructor.
			var processIntermediateCatchTimerEvent = new ProcessIntermediateCatchTimerEvent(this.UserConnection);
			InitializeFlowNodeProperties(processIntermediateCatchTimerEvent, intermediateCatchTimerSchema);
			return processIntermediateCatchTimerEvent;
		}

		private ProcessFlowElement CreateIntermediateThrowSignalInstance(
				ProcessSchemaIntermediateThrowSignalEvent schemaIntermediateThrowSignalEvent) {
			var element = ClassFactory.Get<ProcessThrowSignalEvent>();
			// The signal message comes from the schema element before the shared node properties
			// are copied.
			element.Message = schemaIntermediateThrowSignalEvent.Message;
			InitializeFlowNodeProperties(element, schemaIntermediateThrowSignalEvent);
			return element;
		}

		private ProcessFlowElement CreateProcessFormulaTask(ProcessSchemaFormulaTask schemaFormulaTask) {
			var element = new ProcessFormulaScriptTask(schemaFormulaTask);
			InitializeFlowNodeProperties(element, schemaFormulaTask);
			return element;
		}

		private ProcessFlowElement CreateProcessScriptTask(ProcessSchemaBaseElement schemaElement) {
			var element = new ProcessScriptTask();
			// The cast to ProcessSchemaFlowNode throws InvalidCastException if the schema element
			// is not a flow node.
			InitializeFlowNodeProperties(element, (ProcessSchemaFlowNode)schemaElement);
			return element;
		}

		private ProcessFlowElement CreateTerminateEvent(ProcessSchemaBaseElement schemaElement) {
			ProcessTerminateEvent element = CreateTerminateEventInstance();
			InitializeFlowNodeProperties(element, (ProcessSchemaFlowNode)schemaElement);
			return element;
		}

		private ProcessFlowElement CreateStartEvent(ProcessSchemaBaseElement schemaElement) {
			// A start event is a plain ProcessFlowElement whose behaviour comes only from its
			// copied node properties.
			var element = new ProcessFlowElement();
			InitializeFlowNodeProperties(element, (ProcessSchemaFlowNode)schemaElement);
			return element;
		}

		private ProcessFlowElement CreateStartTimerEvent(ProcessSchemaBaseElement schemaElement) {
			var element = new ProcessStartTimerEvent();
			InitializeFlowNodeProperties(element, (ProcessSchemaFlowNode)schemaElement);
			return element;
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Creates, initializes and returns a new workflow element based on the scheme element.
		/// </summary>
		/// <param name="schemaElement">Process schema element.</param>
		/// <returns>A new workflow element instance.</returns>
		public override ProcessFlowElement CreateProcessElement(BaseProcessSchemaElement schemaElement) {
			// Throws InvalidCastException if the argument is not a ProcessSchemaBaseElement.
			return CreateFlowElementInstance((ProcessSchemaBaseElement)schemaElement);
		}
		#endregion

	}
}
