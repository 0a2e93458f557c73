/*
 * Converts the FlowSchema produced by the source's generator into a new ProcessSchema with the
 * source's uid, name, caption and package. Elements are created from their type codes, reusing
 * matching elements of the source schema for two codes, and positioned after all of them exist,
 * since positioning looks them up by uid. Sequence flows are added last with their uids copied, so
 * they refer to the elements created before them.
 */
namespace DorraVex.Core.Process
{
	using System.Drawing;
	using DorraVex.Common;
	using DorraVex.Core.DcmProcess;

	public static class FlowSchemaConverter
	{

		/// <summary>
		/// The element passed in is the source schema's element with the same uid; only "SP" and
		/// "UT" use it, other known codes get a fresh element, and unknown codes become script
		/// tasks. ':' and '-' in the name become '_', e.g. "From:A_To:B" becomes "From_A_To_B",
		/// while the caption keeps the original. It is added only if the uid is not already
		/// present.
		/// </summary>
		private static BaseProcessSchemaElement CreateProcessSchemaFlowElement(this ProcessSchema source,
			BaseProcessSchemaElement element, FlowElement flowElement) {
			switch (flowElement.BpmnElementName) {
				case "SP":
				case "UT":
					element = CreateDcmProcessSchemaFlowElement(element);
					break;
				case "TE":
					element = new ProcessSchemaTerminateEvent();
					break;
				case "SE":
					element = new ProcessSchemaStartEvent();
					break;
				case "ICS":
					element = new ProcessSchemaIntermediateCatchSignalEvent();
					break;
				case "ITS":
					element = new ProcessSchemaIntermediateThrowSignalEvent();
					break;
				case "SS":
					element = new ProcessSchemaStartSignalEvent();
					break;
				case "EG":
					element = new ProcessSchemaExclusiveGateway();
					break;
				case "IG":
					element = new ProcessSchemaInclusiveGateway();
					break;
				case "PG":
					element = new ProcessSchemaParallelGateway();
					break;
				default:
					element = new ProcessSchemaScriptTask();
					break;
			}
			element.UId = flowElement.UId;
			element.Name = flowElement.Name.Replace(":", "_").Replace("-", "_");
			element.Caption = flowElement.Name;
			if (source.FindBaseElementByUId(element.UId) == null) {
				source.FlowElements.Add((ProcessSchemaFlowElement)element);
			}
			return element;
		}

		/// <summary>
		/// Stages and change-stage user tasks become a new user task, another DcmSchemaElement
		/// yields its ProcessFlowElement, and anything else is returned unchanged.
		/// </summary>
		private static BaseProcessSchemaElement CreateDcmProcessSchemaFlowElement(BaseProcessSchemaElement element) {
			if (element is DcmSchemaStage || element is DcmSchemaChangeStageUserTask) {
				element = new ProcessSchemaUserTask();
			} else if (element is DcmSchemaElement dcmSchemaElement){
				element = dcmSchemaElement.ProcessFlowElement;
			}
			return element;
		}

		/// <summary>
		/// Only "CSF" becomes a conditional flow; every other code, "CF" included, becomes a plain
		/// sequence flow.
		/// </summary>
		private static void CreateProcessSchemaSequenceFlowElement(this ProcessSchema source, SequenceFlow flowElement) {
			ProcessSchemaSequenceFlow sequenceFlow;
			if (flowElement.BpmnElementName == "CSF") {
				sequenceFlow = new ProcessSchemaConditionalFlow(source) {
					ManagerItemUId = ProcessSchemaElementManager.ConditionalFlowUId
				};
			} else {
				sequenceFlow = new ProcessSchemaSequenceFlow(source, ProcessSchemaEditSequenceFlowType.Sequence) {
					ManagerItemUId = ProcessSchemaElementManager.SequenceFlowUId
				};
			}
			sequenceFlow.UId = flowElement.UId;
			sequenceFlow.Name = flowElement.Name.Replace(":", "_").Replace("-", "_");
			sequenceFlow.SourceRefUId = flowElement.SourceFlowElementUId;
			sequenceFlow.TargetRefUId = flowElement.TargetFlowElementUId;
			source.FlowElements.Add(sequenceFlow);
		}

		private static void LayoutFlowElements(this ProcessSchema source, System.Guid elementUId, Point position) {
			var element = source.FindBaseElementByUId(elementUId);
			element.Position = position;
		}

		internal static ProcessSchema ToProcessFlowSchema(this BaseProcessSchema source) {
			// Both coordinates are incremented before use, so the first element is placed at
			// (100,100), the second at (200,200), and so on diagonally.
			var x = 0;
			var y = 0;
			FlowSchema flowSchema = source.DependencyFactory.FlowSchemaGenerator.Generate();
			ProcessSchemaManager processSchemaManager = source.SystemUserConnection.ProcessSchemaManager;
			ProcessSchema processSchema = new ProcessSchema(processSchemaManager) {
				UId = source.UId,
				Name = source.Name,
				Caption = (LocalizableString)source.Caption.Clone(),
				PackageUId = source.PackageUId
			};
			flowSchema.FlowElements.ForEach(fe => {
				CreateProcessSchemaFlowElement(processSchema, source.BaseElements.FindByUId(fe.UId), fe);
			});
			flowSchema.FlowElements.ForEach(fe => {
				LayoutFlowElements(processSchema, fe.UId, new Point(x += 100, y += 100));
			});
			flowSchema.SequenceFlows.ForEach(sf => {
				CreateProcessSchemaSequenceFlowElement(processSchema, sf);
			});
			return processSchema;
		}
	}
}
