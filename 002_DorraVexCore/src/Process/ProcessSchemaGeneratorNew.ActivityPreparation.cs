/*
 * Turns a process schema's elements into lines of C# source text that callers collect into the
 * bodies of generated methods. Most Prepare methods take one flow node and append two lines to the
 * queue-processing body that name the sender and execute that node. By node type, they also add
 * lines to an executed-handler body that enqueue the next elements, case blocks to a throw-event
 * body keyed by message or signal text, and activation lines to a start body. The collections are
 * shared, so the text comes out in call order, and case labels need an enclosing switch that these
 * methods do not write. The first two methods emit statements that rebuild base elements and
 * element parameters when the generated code runs.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using DorraVex.Common;
using DorraVex.Core.CodeGeneration;
using static DorraVex.Core.CodeGeneration.CodeGenerator;
using CodeGenerator = DorraVex.Core.CodeGeneration.CodeGenerator;
using Newtonsoft.Json;

namespace DorraVex.Core.Process {
	public partial class ProcessSchemaGeneratorNew : SchemaCodeGenerator<ProcessSchema> {

		/// <summary>
		/// Emits two statements for one flow element: a local created by a Create method, then
		/// adding that local to a FlowElements collection. The type suffix is whatever follows
		/// prefix in the runtime type name. With type ProcessSchemaUserTask, prefix ProcessSchema
		/// and name Task1, this gives "ProcessSchemaUserTask task1 = CreateTask1UserTask();". If
		/// prefix is absent, IndexOf returns -1 and the substring starts at prefix.Length - 1.
		/// </summary>
		private void WriteInitializeBaseElementsMethodBody(ProcessSchema processSchema,
				ProcessSchemaFlowElement flowNodeRef, string prefix, Collection<string> initializeBaseElementsBody) {
			var flowNodeRefClassName = flowNodeRef.GetType().Name;
			flowNodeRefClassName = flowNodeRefClassName.Substring(
				flowNodeRefClassName.IndexOf(prefix, StringComparison.Ordinal) + prefix.Length);
			// With no container, or when the container is the schema itself, this stays empty, so
			// the line reads "FlowElements.Add(task1);". Otherwise it becomes the container's
			// lower-cased local name plus a dot, as in "lane1.".
			var containerElementName = string.Empty;
			if ((flowNodeRef.Container != null) && !(flowNodeRef.Container is ProcessSchema)) {
				var containerFlowNode = processSchema.GetBaseElementByUId(flowNodeRef.Container.UId);
				containerElementName = flowNodeRef.Container.Name.ToLower() + ".";
				// An inherited container has no local created here, so it is reached by a cast
				// around GetBaseElementByUId with its UId literal instead of by a local name.
				if (containerFlowNode.IsInherited) {
					containerElementName = string.Format("(({0})GetBaseElementByUId({1})).", containerFlowNode.GetType().Name,
						GeneratorUtilities.GenerateValue(containerFlowNode.UId));
				}
			}
			initializeBaseElementsBody.Add(string.Format("{0} {1} = Create{2}{3}();", flowNodeRef.GetType().Name,
				flowNodeRef.Name.ToLower(), flowNodeRef.Name, flowNodeRefClassName));
			initializeBaseElementsBody.Add(string.Format(containerElementName + "FlowElements.Add({0});",
				flowNodeRef.Name.ToLower()));
		}

		/// <summary>
		/// Builds a protected method named Initialize{element name}Parameters that takes
		/// IParametrizedProcessSchemaElement parametrizedElement and rebuilds the saved parameters
		/// on it. Elements that do not implement that interface, or that have no parameters, get no
		/// method.
		/// </summary>
		private void WrtiteInitializeFlowElementParametersMethodsBody(
				Collection<MethodCollectionItem> protectedMethods, ProcessSchemaFlowElement flowNodeRef) {
			var parametrizedFlowElement = (flowNodeRef as IParametrizedProcessSchemaElement);
			if (parametrizedFlowElement == null) {
				return;
			}
			var parameters = parametrizedFlowElement.Parameters;
			if (parameters.Count == 0) {
				return;
			}
			// The saved parameters replace those that the element adds itself (an event's RecordId), as reading the
			// metadata does.
			var initializeFlowElementParametersMethodsBody = new Collection<string> { "parametrizedElement.Parameters.Clear();" };
			foreach (var parameter in parameters) {
				var parameterValue = parameter.SourceValue;
				// The local for each parameter is the lower camel case form of its name with the
				// suffix Parameter. All parameters are written into the same method body.
				var parameterName = StringUtilities.ToLowerCamelCase(parameter.Name) + "Parameter";
				initializeFlowElementParametersMethodsBody.Add(string.Format("var {0} = new ProcessSchemaParameter(this) {{",
						parameterName));
				// ReferenceSchemaUId is written only when it is not empty, so the emitted
				// initializer has no line for an empty reference.
				if (GuidUtilities.IsNotEmpty(parameter.ReferenceSchemaUId)) {
					initializeFlowElementParametersMethodsBody.Add(string.Format("\tReferenceSchemaUId = {0},",
						GeneratorUtilities.GenerateValue(parameter.ReferenceSchemaUId)));
				}
				// Writes the remaining properties generically. The names listed are skipped here
				// because they are written by hand below, as DataValueType and SourceValue are, or
				// are not written at all.
				initializeFlowElementParametersMethodsBody.Add("\t" + GeneratorUtilities.GenerateProperties(parameter, 4,
					GenerateExtendedTypeValue, "DataValueType", "Manager", "Caption", "Position", "ContainerItemIndex",
					"ManagerItemUId", "SourceValue", "ItemProperties"));
				// Adds a comma to the last generated property line so the DataValueType assignment
				// can follow it inside the same object initializer.
				initializeFlowElementParametersMethodsBody[initializeFlowElementParametersMethodsBody.Count - 1] += ",";
				// At run time the data value type is looked up by its name string rather than
				// written as an object.
				initializeFlowElementParametersMethodsBody.Add(string.Format("\tDataValueType = DataValueTypeManager.GetInstanceByName(\"{0}\")",
					parameter.DataValueType.Name));
				initializeFlowElementParametersMethodsBody.Add("};");
				initializeFlowElementParametersMethodsBody.Add(string.Format("{0}.SourceValue = new ProcessSchemaParameterValue({0}) {{",
						parameterName));
				initializeFlowElementParametersMethodsBody.Add(string.Format("\tSource = ProcessSchemaParameterValueSource.{0},",
					parameterValue.Source));
				var dataValueTypeUId = parameter.DataValueTypeUId;
				string value = parameterValue.Value;
				// For these three data value types, the value is written as a byte array
				// expression. The generated code passes it through Compressor.UnZip and decodes
				// the result as UTF-8. Every other type is written as a plain literal by
				// GenerateValue.
				if (dataValueTypeUId == DataValueType.MetaDataTextDataValueTypeUId
					|| dataValueTypeUId == DataValueType.LocalizableParameterValuesListDataValueTypeUId
					|| dataValueTypeUId == DataValueType.EntityColumnMappingCollectionDataValueTypeUId) {
					string byteArrayForCode = GeneratorUtilities.GetByteArrayStringForCodeGeneration(value);
					initializeFlowElementParametersMethodsBody.Add(string.Format("\tValue = Encoding.UTF8.GetString(Compressor.UnZip({0})),",
						byteArrayForCode));
				}
				else {
					initializeFlowElementParametersMethodsBody.Add(string.Format("\tValue = {0},",
						GeneratorUtilities.GenerateValue(value)));
				}
				initializeFlowElementParametersMethodsBody.Add(string.Format("\tMetaPath = {0},",
					GeneratorUtilities.GenerateValue(parameterValue.MetaPath)));
				// This is the last member of the SourceValue initializer, so it has no trailing
				// comma, unlike the lines above it.
				initializeFlowElementParametersMethodsBody.Add(string.Format("\tModifiedInSchemaUId = {0}",
					GeneratorUtilities.GenerateValue(parameterValue.ModifiedInSchemaUId)));
				initializeFlowElementParametersMethodsBody.Add("};");
				initializeFlowElementParametersMethodsBody.Add(string.Format("parametrizedElement.Parameters.Add({0});",
					parameterName));
			}
			// The method is registered only after all parameters are written. For an element named
			// ReadData, the name is InitializeReadDataParameters.
			MethodCollectionItem methodItem = new MethodCollectionItem(
				string.Format("Initialize{0}Parameters", flowNodeRef.Name), false, "IParametrizedProcessSchemaElement parametrizedElement", false,
				string.Empty, initializeFlowElementParametersMethodsBody);
			protectedMethods.Add(methodItem);
		}

		/// <summary>
		/// A plain start event only sets the sender name and runs the element. It adds nothing to
		/// the executed-handler or throw-event bodies.
		/// </summary>
		private void PrepareStartEventActivity(ProcessSchemaFlowNode flowNode, Collection<string> processQueueMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
		}

		/// <summary>
		/// This overload emits the same two lines as a plain start event. The five-argument
		/// overload below also writes throw-event and start-method lines.
		/// </summary>
		private void PrepareStartMessageEventActivity(ProcessSchemaFlowNode flowNode, Collection<string> processQueueMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
		}

		/// <summary>
		/// Maps button ids to labels in one of two ways. A localizable values list takes each
		/// entry's Id and Tag. Any other type is read as a JSON array of objects, taking each
		/// object's Id and name. A repeated Id makes Dictionary.Add throw, and a missing key throws
		/// KeyNotFoundException.
		/// </summary>
		private Dictionary<string, string> GetButtonsCode(ProcessSchemaParameter parameter) {
			Dictionary<string, string> result = new Dictionary<string, string>();
			var sourceValue = parameter.SourceValue;
			if (parameter.DataValueTypeUId == DataValueType.LocalizableParameterValuesListDataValueTypeUId) {
				sourceValue.LocalizableCollectionValue.ForEach(values => {
					result.Add(values["Id"].Value, values["Tag"].Value);
				});
			} else {
				var rawButtons = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(sourceValue.Value);
				rawButtons.ForEach(values => {
					result.Add(values["Id"].ToString(), values["name"].ToString());
				});
			}
			return result;
		}

		/// <summary>
		/// A flow that is not a ProcessSchemaConditionalFlow gives back its raw
		/// ConditionExpression, which may be null or empty; callers test for that. A conditional
		/// flow becomes a call with no arguments to the method named by
		/// GetConditionalFlowExpressionExecuteMethodName.
		/// </summary>
		private string GenerateConditionalFlowExpression(ProcessSchemaSequenceFlow flow) {
			var conditionalFlow = flow as ProcessSchemaConditionalFlow ;
			if (conditionalFlow == null) {
				return flow.ConditionExpression;
			} else {
				return GetConditionalFlowExpressionExecuteMethodName(conditionalFlow) + "()";
			}
		}

		/// <summary>
		/// Builds a boolean expression that is true when the activity's ResultDecisions JSON, read
		/// as Guids, shares at least one value with the flow's selected results for that activity's
		/// UId. For activity Task1 and flow Flow1, the text ends with
		/// "Flow1.ProcessActivitiesSelectedResults[&lt;uid literal&gt;])) != 0".
		/// </summary>
		private string GenerateConditionalFlowIntersectExpression(ProcessSchemaActivity processActivity,
				ProcessSchemaConditionalFlow conditionalFlow) {
			var ifExpression = new StringBuilder(
				"System.Linq.Enumerable.Count(System.Linq.Enumerable.Intersect(");
			ifExpression.Append("JsonConvert.DeserializeObject<Collection<Guid>>(");
			ifExpression.AppendFormat("{0}.ResultDecisions", processActivity.Name);
			ifExpression.AppendFormat("), {0}.ProcessActivitiesSelectedResults", conditionalFlow.Name);
			ifExpression.AppendFormat("[{0}]", GeneratorUtilities.GenerateValue(processActivity.UId));
			ifExpression.Append(")) != 0");
			return ifExpression.ToString();
		}

		/// <summary>
		/// Writes the executed-handler lines that pass control from flowNode to each of its target
		/// nodes. flowNodeIsConditional tracks whether an if block is open for the current target.
		/// isExistsConditionalFlow remembers whether any conditional branch was written at all.
		/// </summary>
		private void PrepareNextFlowNodeActivity(ProcessSchema schema, ProcessSchemaFlowNode flowNode,
				Collection<string> executedMethodBody) {
			bool flowNodeIsConditional = false;
			bool isExistsConditionalFlow = false;
			var targetFlowNodeCollection = schema.GetTargetFlowNodes(flowNode.UId);
			foreach (var targetFlowNode in targetFlowNodeCollection) {
				// Despite its name, this holds the target node's exact type. The checks below
				// compare exact types, except ScriptTask, which uses is and so also matches
				// derived types.
				var sourceFlowNodeType = targetFlowNode.GetType();
				// Only activities open a conditional block. A conditional outgoing flow that
				// points at this target wraps the target's enqueue line in an if on the flow's
				// condition.
				if (flowNode is ProcessSchemaActivity) {
					foreach (var outgoingSequenceFlow in flowNode.Outgoings) {
						if (outgoingSequenceFlow.FlowType == ProcessSchemaEditSequenceFlowType.Conditional) {
							if (outgoingSequenceFlow.TargetRefUId.Equals(targetFlowNode.UId)) {
								flowNodeIsConditional = true;
								isExistsConditionalFlow = true;
								executedMethodBody.Add("\t\t\tif (" + GenerateConditionalFlowExpression(outgoingSequenceFlow) + ") {");
							}
						}
					}
				}
				// When a timer or signal catch event runs, any event-based gateway feeding it is
				// told to cancel its other pending events by name.
				if ((flowNode is ProcessSchemaIntermediateCatchSignalEvent)
					|| (flowNode is ProcessSchemaIntermediateCatchTimerEvent)) {
					var sourceFlowNodeCollection = schema.GetSourceFlowNodes(flowNode.UId);
					foreach (var sourceFlowNode in sourceFlowNodeCollection) {
						if (sourceFlowNode is ProcessSchemaEventBasedGateway) {
							executedMethodBody.Add("\t\t\t" + sourceFlowNode.Name + ".CancelNonexecutedEvents(\"" + flowNode.Name + "\");");
						}
					}
				}
				Type parallelGatewayType = typeof(ProcessSchemaParallelGateway);
				Type flowNodeType = flowNode.GetType();
				if (sourceFlowNodeType == typeof(ProcessSchemaUserTask) || sourceFlowNodeType == typeof(ProcessSchemaToken)
					|| sourceFlowNodeType == typeof(ProcessSchemaSubProcess)
					|| sourceFlowNodeType == typeof(ProcessSchemaEventSubProcess)
					|| targetFlowNode is ProcessSchemaScriptTask
					|| sourceFlowNodeType == typeof(ProcessSchemaEndEvent)
					|| sourceFlowNodeType == typeof(ProcessSchemaTerminateEvent)
					|| sourceFlowNodeType == typeof(ProcessSchemaWebService)
					|| sourceFlowNodeType == typeof(ProcessSchemaExclusiveGateway)
					|| sourceFlowNodeType == typeof(ProcessSchemaInclusiveGateway)
					|| sourceFlowNodeType == typeof(ProcessSchemaIntermediateThrowSignalEvent)
					|| sourceFlowNodeType == typeof(ProcessSchemaIntermediateThrowMessageEvent)
					|| sourceFlowNodeType == typeof(ProcessSchemaEventBasedGateway)) {
					// Gateways are excluded here because their own Prepare methods write routing
					// for every outgoing flow. Writing it here too would enqueue targets twice.
					if ((flowNodeType != parallelGatewayType)
						&& (flowNodeType != typeof(ProcessSchemaExclusiveGateway))
						&& (flowNodeType != typeof(ProcessSchemaInclusiveGateway))) {
						executedMethodBody.Add("\t\t\te.Context.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\"" + targetFlowNode
							.Name + "\", e.Context.SenderName));");
						// Closes the open conditional block with break, so only the first matching
						// condition routes, and clears the flag so the next target starts
						// unconditional.
						if (flowNodeIsConditional) {
							executedMethodBody.Add("\t\t\t\tbreak;");
							executedMethodBody.Add("\t\t\t}");
							flowNodeIsConditional = false;
						}
					}
				}
				else if (sourceFlowNodeType == parallelGatewayType) {
					// A parallel gateway that follows another parallel gateway is skipped here.
					// The source gateway's own preparation already enqueues it and removes itself
					// from that target's incoming branch names.
					if (flowNodeType != parallelGatewayType) {
						executedMethodBody.Add("\t\t\te.Context.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\"" + targetFlowNode
							.Name + "\", e.Context.SenderName));");
						if (flowNodeIsConditional) {
							executedMethodBody.Add("\t\t\t\tbreak;");
							executedMethodBody.Add("\t\t\t}");
							flowNodeIsConditional = false;
						}
					}
				}
				else if (sourceFlowNodeType == typeof(ProcessSchemaEventBasedGateway)) {
					executedMethodBody.Add("\t\t\te.Context.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\"" + targetFlowNode
						.Name + "\", e.Context.SenderName));");
					if (flowNodeIsConditional) {
						executedMethodBody.Add("\t\t\t\tbreak;");
						executedMethodBody.Add("\t\t\t}");
						flowNodeIsConditional = false;
					}
				}
				else if (sourceFlowNodeType == typeof(ProcessSchemaEndEvent)) {
					executedMethodBody.Add("\t\t\te.Context.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\"" + targetFlowNode
						.Name + "\", e.Context.SenderName));");
					if (flowNodeIsConditional) {
						executedMethodBody.Add("\t\t\t\tbreak;");
						executedMethodBody.Add("\t\t\t}");
						flowNodeIsConditional = false;
					}
				}
				else if (sourceFlowNodeType == typeof(ProcessSchemaTerminateEvent)) {
					executedMethodBody.Add("\t\t\te.Context.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\"" + targetFlowNode
						.Name + "\", e.Context.SenderName));");
					if (flowNodeIsConditional) {
						executedMethodBody.Add("\t\t\t\tbreak;");
						executedMethodBody.Add("\t\t\t}");
						flowNodeIsConditional = false;
					}
				}
				else {
					// Catch-event targets are handed to helpers that also close any open if block.
					// continue then skips the rest of the loop for this target.
					var intermediateCatchSignalEvent = targetFlowNode as ProcessSchemaIntermediateCatchSignalEvent;
					if (intermediateCatchSignalEvent != null) {
						PrepareNextIntermediateCatchSignalEvent(flowNode, intermediateCatchSignalEvent, executedMethodBody,
							flowNodeIsConditional);
						flowNodeIsConditional = false;
						continue;
					}
					var intermediateCatchTimerEvent = targetFlowNode as ProcessSchemaIntermediateCatchTimerEvent;
					if (intermediateCatchTimerEvent != null) {
						PrepareNextIntermediateCatchTimerEvent(flowNode, intermediateCatchTimerEvent, executedMethodBody,
							flowNodeIsConditional);
						flowNodeIsConditional = false;
						continue;
					}
					var intermediateCatchMessageEvent = targetFlowNode as ProcessSchemaIntermediateCatchMessageEvent;
					if (intermediateCatchMessageEvent != null) {
						PrepareNextIntermediateCatchMessageEvent(flowNode, intermediateCatchMessageEvent, executedMethodBody,
							flowNodeIsConditional);
						flowNodeIsConditional = false;
						continue;
					}
				}
			}
			// This line is placed after all the conditional branches, each of which ends in break.
			// It is therefore reached only when no condition held, and logs the node as a dead
			// end.
			if (isExistsConditionalFlow) {
				executedMethodBody.Add("\t\t\tLog.ErrorFormat(DeadEndGatewayLogMessage, \"" + flowNode.Name + "\");");
			}
		}

		/// <summary>
		/// Activates a message catch event that follows flowNode instead of enqueuing it, so the
		/// event waits for its message. Gateways return at once because their own preparation
		/// handles message targets. The Contains check keeps the name from being added twice.
		/// </summary>
		private void PrepareNextIntermediateCatchMessageEvent(ProcessSchemaFlowNode flowNode,
				ProcessSchemaIntermediateCatchMessageEvent nextFlowNode, Collection<string> executedMethodBody,
				bool isActivityConditionalFlow) {
			if ((flowNode.GetType() == typeof(ProcessSchemaParallelGateway))
				|| (flowNode.GetType() == typeof(ProcessSchemaExclusiveGateway))
				|| (flowNode.GetType() == typeof(ProcessSchemaInclusiveGateway))
				|| (flowNode.GetType() == typeof(ProcessSchemaEventBasedGateway))) {
				return;
			}
			executedMethodBody.Add("\t\t\tif (!ActivatedEventElements.Contains(\"" + nextFlowNode.Name + "\")) {");
			executedMethodBody.Add("\t\t\t\tActivatedEventElements.Add(\"" + nextFlowNode.Name + "\");");
			executedMethodBody.Add("\t\t\t}");
			// Closes the if block opened for a conditional flow. No break is written on this path.
			if (isActivityConditionalFlow) {
				executedMethodBody.Add("\t\t\t}");
			}
		}

		/// <summary>
		/// Before executing, sets the service schema UId, parsed at run time from its string form,
		/// and the method name on the generated element. The cast throws InvalidCastException if
		/// the node is not a ProcessSchemaWebService.
		/// </summary>
		private void PrepareWebServiceActivity(ProcessSchemaFlowNode flowNode, Collection<string> processQueueMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			ProcessSchemaWebService webServiceFlowNode = (ProcessSchemaWebService)flowNode;
			processQueueMethodBody.Add(string.Format("\t\t{0}.ServiceSchemaUId = new Guid(\"{1}\");", flowNode.Name,
				webServiceFlowNode.ServiceSchemaUId));
			processQueueMethodBody.Add(string.Format("\t\t{0}.MethodName = \"{1}\";", flowNode.Name,
				webServiceFlowNode.MethodName));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
		}

		private void PrepareSubProcessActivity(ProcessSchemaFlowNode flowNode, Collection<string> processQueueMethodBody,
				Collection<string> executedMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
			// A subprocess routes its outgoing flows with the same first-match logic as an
			// exclusive gateway.
			PrepareExclusiveGatewayMergingBehaviour(flowNode, executedMethodBody);
		}

		/// <summary>
		/// Besides running the event, adds a throw-event case keyed by the event's Message text.
		/// That case enqueues the event, with the event itself as sender.
		/// </summary>
		private void PrepareIntermediateCatchMessageEventActivity(ProcessSchemaFlowNode flowNode,
			Collection<string> processQueueMethodBody, Collection<string> throwEventMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
			ProcessSchemaIntermediateCatchMessageEvent intermediateCatchMessageEvent
				= (ProcessSchemaIntermediateCatchMessageEvent)flowNode;
			throwEventMethodBody.Add("\t\tcase \"" + intermediateCatchMessageEvent.Message + "\":");
			ProcessSchemaFlowNode sourceProcessSchemaEventBasedGateway = null;
			// True only when the event has incoming flows. Then the enqueue is guarded by removing
			// the event from ActivatedEventElements, so it proceeds only if the event was armed
			// and consumes that arming. An event with no incomings is enqueued on every matching
			// message.
			bool isNameOfRemovalMessageStart = intermediateCatchMessageEvent.Incomings.Count > 0;
			// Only the first event-based gateway among the incoming sources is kept. That
			// gateway's other events are cancelled when this message arrives.
			foreach (var incomingSequenceFlow in intermediateCatchMessageEvent.Incomings) {
				if (incomingSequenceFlow.SourceRef is ProcessSchemaEventBasedGateway) {
					sourceProcessSchemaEventBasedGateway = incomingSequenceFlow.SourceRef;
					break;
				}
			}
			if (isNameOfRemovalMessageStart) {
				throwEventMethodBody.Add("\t\tif (ActivatedEventElements.Remove(\"" + intermediateCatchMessageEvent.Name
					+ "\")) {");
			}
			if (sourceProcessSchemaEventBasedGateway != null) {
				throwEventMethodBody.Add("\t\t\t" + sourceProcessSchemaEventBasedGateway.Name + ".CancelNonexecutedEvents(\""
					+ intermediateCatchMessageEvent.Name + "\");");
			}
			throwEventMethodBody.Add("\t\t\tcontext.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\""
				+ intermediateCatchMessageEvent.Name + "\", \"" + flowNode.Name + "\"));");
			if (isNameOfRemovalMessageStart) {
				throwEventMethodBody.Add("\t\t}");
			}
			throwEventMethodBody.Add("\t\tbreak;");
		}

		/// <summary>
		/// Writes the throw-event block for a start message event. It is acted on only while the
		/// event's name is in ActivatedEventElements, which the start-method line at the end adds.
		/// An interrupting event first clears context.QueueTasks.
		/// </summary>
		private void PrepareStartMessageEventActivity(ProcessSchema schema, ProcessSchemaFlowNode flowNode,
			Collection<string> processQueueMethodBody, Collection<string> throwEventMethodBody,
			Collection<string> prepareStartMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
			ProcessSchemaStartMessageEvent startMessageEvent = (ProcessSchemaStartMessageEvent)flowNode;
			GenerateThrowEventMethodBody(startMessageEvent, throwEventMethodBody);
			throwEventMethodBody.Add("\t\t\t\tif (ActivatedEventElements.Contains(\"" + startMessageEvent.Name + "\")) {");
			if (startMessageEvent.IsInterrupting) {
				throwEventMethodBody.Add("\t\t\t\tcontext.QueueTasks.Clear();");
			}
			throwEventMethodBody.Add("\t\t\t\tcontext.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\"" + startMessageEvent.Name
				+ "\", \"" + flowNode.Name + "\"));");
			// When the message contains the parent-schema macro, the generated code processes the
			// queue and returns at once. Otherwise it does so only if an inherited start event
			// with the same message exists. Without a return, the case ends at the break below.
			if (startMessageEvent.Message.Contains(CodeGenerator.ParentSchemaNameMacros)) {
				throwEventMethodBody.Add("\t\t\t\tProcessQueue(context);");
				throwEventMethodBody.Add("\t\t\t\treturn;");
			} else {
				PrepareOverrideEventActivity(schema, startMessageEvent, startMessageEvent.Message, throwEventMethodBody);
			}
			throwEventMethodBody.Add("\t\t\t}");
			throwEventMethodBody.Add("\t\t\tbreak;");
			prepareStartMethodBody.Add("ActivatedEventElements.Add(\"" + startMessageEvent.Name + "\");");
		}

		/// <summary>
		/// For each inherited element of the same exact type as flowNode whose Message equals
		/// message, emits a ProcessQueue(context) call and a return. The &amp;&amp; short-circuits,
		/// so the cast runs only after the type check passes. With no match, nothing is written.
		/// </summary>
		private void PrepareOverrideEventActivity(ProcessSchema schema, ProcessSchemaFlowNode flowNode,
			string message, Collection<string> throwEventMethodBody) {
			foreach (ProcessSchemaFlowElement startEvent in schema.GetFlowElements()) {
				if (startEvent.IsInherited && (startEvent.GetType() == flowNode.GetType())
						&& (((ProcessSchemaStartMessageEvent)startEvent).Message == message)) {
					throwEventMethodBody.Add("\t\t\t\tProcessQueue(context);");
					throwEventMethodBody.Add("\t\t\t\treturn;");
				}
			}
		}

		/// <summary>
		/// A start signal event gets a throw-event case and a start-method activation line only
		/// when WaitingRandomSignal is set. Otherwise it only gets the two execute lines. The case
		/// is keyed by the Signal text and follows the same armed-check pattern as start message
		/// events.
		/// </summary>
		private void PrepareStartSignalEventActivity(ProcessSchema schema, ProcessSchemaFlowNode flowNode,
			Collection<string> processQueueMethodBody, Collection<string> throwEventMethodBody,
			Collection<string> prepareStartMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
			ProcessSchemaStartSignalEvent startSignalEvent = (ProcessSchemaStartSignalEvent)flowNode;
			if (startSignalEvent.WaitingRandomSignal) {
				throwEventMethodBody.Add("\t\tcase \"" + startSignalEvent.Signal + "\":");
				throwEventMethodBody.Add("\t\t\t\tif (ActivatedEventElements.Contains(\"" + startSignalEvent.Name + "\")) {");
				if (startSignalEvent.IsInterrupting) {
					throwEventMethodBody.Add("\t\t\t\tcontext.QueueTasks.Clear();");
				}
				throwEventMethodBody.Add("\t\t\t\tcontext.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\""
					+ startSignalEvent.Name + "\", \"" + flowNode.Name + "\"));");
				PrepareOverrideEventActivity(schema, startSignalEvent, startSignalEvent.Signal, throwEventMethodBody);
				throwEventMethodBody.Add("\t\t\t}");
				throwEventMethodBody.Add("\t\t\tbreak;");
				prepareStartMethodBody.Add("ActivatedEventElements.Add(\"" + startSignalEvent.Name + "\");");
			}
		}

		private void PrepareIntermediateCatchSignalEventActivity(ProcessSchemaFlowNode flowNode,
			Collection<string> processQueueMethodBody, Collection<string> throwEventMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
			ProcessSchemaIntermediateCatchSignalEvent intermediateCatchSignalEvent
				= (ProcessSchemaIntermediateCatchSignalEvent)flowNode;
			// A throw-event case is written only when the event waits for a random signal and this
			// generator is producing an embedded process schema. The case label uses the event's
			// Message text.
			if (intermediateCatchSignalEvent.WaitingRandomSignal) {
				ProcessSchemaFlowNode sourceProcessSchemaEventBasedGateway = null;
				foreach(var incomingSequenceFlow in intermediateCatchSignalEvent.Incomings) {
					if (incomingSequenceFlow.SourceRef is ProcessSchemaEventBasedGateway) {
						sourceProcessSchemaEventBasedGateway = incomingSequenceFlow.SourceRef;
						break;
					}
				}
				if (IsEmbeddedProcessSchemaGenerator) {
					throwEventMethodBody.Add("\t\tcase \"" + intermediateCatchSignalEvent.Message + "\":");
					// If an event-based gateway feeds the event, the guard removes the gateway's
					// name from ActivatedEventElements. Otherwise it removes the event's own name.
					// In both cases the enqueue happens only once per arming.
					throwEventMethodBody.Add(sourceProcessSchemaEventBasedGateway == null
						? "\t\t\tif (ActivatedEventElements.Remove(\"" + intermediateCatchSignalEvent.Name + "\")) {"
						: "\t\t\tif (ActivatedEventElements.Remove(\"" + sourceProcessSchemaEventBasedGateway.Name + "\")) {");
					throwEventMethodBody.Add("\t\t\t\tcontext.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\""
						+ intermediateCatchSignalEvent.Name + "\", \"" + flowNode.Name + "\"));");
					throwEventMethodBody.Add("\t\t\t}");
					throwEventMethodBody.Add("\t\t\tbreak;");
				}
			}
		}

		/// <summary>
		/// Targets are released only when the gateway reports that all its previous flow elements
		/// have executed. For a gateway with targets Task2 and Msg1, it emits an if block that
		/// enqueues Task2 and adds Msg1 to ActivatedEventElements.
		/// </summary>
		private void PrepareParallelGatewayActivity(ProcessSchema schema, ProcessSchemaFlowNode flowNode,
				Collection<string> processQueueMethodBody, Collection<string> executedMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
			executedMethodBody.Add("\t\t\tif (" + flowNode.Name + ".IsAllPreviousFlowElementsExecuted()) {");
			foreach (var processFlowNode in schema.GetTargetFlowNodes(flowNode.UId)) {
				// A following parallel gateway gets this gateway's name removed from its
				// IncomingBranchNames and is then enqueued like any other target.
				if (processFlowNode.GetType() == typeof(ProcessSchemaParallelGateway)) {
					executedMethodBody.Add("\t\t\t\t" + processFlowNode.Name + ".IncomingBranchNames.Remove(\"" + flowNode.Name
						+ "\");");
				}
				if (processFlowNode is ProcessSchemaIntermediateCatchMessageEvent) {
					executedMethodBody.Add("\t\t\t\tActivatedEventElements.Add(\"" + processFlowNode.Name + "\");");
					continue;
				}
				executedMethodBody.Add("\t\t\t\te.Context.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\""
					+ processFlowNode.Name + "\", e.Context.SenderName));");
			}
			executedMethodBody.Add("\t\t\t}");
		}

		/// <summary>
		/// Routes the outgoing flows of flowNode in the order GetFlowElements lists them.
		/// Non-default flows come first, then only the first default flow. With flows A on x &gt; 1
		/// and default B, the output is "if (x &gt; 1) { enqueue A; break; }" followed by "enqueue
		/// B".
		/// </summary>
		private void PrepareExclusiveGatewayMergingBehaviour(ProcessSchemaFlowNode flowNode, Collection<string> executedMethodBody) {
			Collection<ProcessSchemaSequenceFlow> defaultProcessFlows = new Collection<ProcessSchemaSequenceFlow>();
			bool hasCondFlow = false;
			bool hasUncondFlow = false;
			foreach (var processFlowNode in flowNode.ProcessSchema.GetFlowElements()) {
				ProcessSchemaSequenceFlow sequenceFlow = processFlowNode as ProcessSchemaSequenceFlow;
				if (sequenceFlow != null) {
					if (sequenceFlow.SourceRefUId.CompareTo(flowNode.UId) == 0) {
						if (sequenceFlow.FlowType == ProcessSchemaEditSequenceFlowType.Default) {
							defaultProcessFlows.Add(sequenceFlow);
						} else {
							bool isConditional = sequenceFlow.FlowType == ProcessSchemaEditSequenceFlowType.Conditional;
							if (isConditional) {
								string conditionExpression = GenerateConditionalFlowExpression(sequenceFlow);
								// A conditional flow with an empty expression gets "if (true)" and
								// does not count as a real condition, so it alone never triggers
								// the dead-end log.
								if (string.IsNullOrEmpty(conditionExpression)) {
									conditionExpression = "true";
								} else {
									hasCondFlow = true;
								}
								executedMethodBody.Add("\t\t\t" + "if (" + conditionExpression + ") {");
							} else {
								// A flow that is neither default nor conditional is enqueued
								// without an if, which also turns off the dead-end log.
								hasUncondFlow = true;
							}
							if (sequenceFlow.TargetRef is ProcessSchemaIntermediateCatchEvent) {
								PrepareExclusiveGatewayCatchSignalMergingBehaviour(sequenceFlow.TargetRef, executedMethodBody);
							} else {
								executedMethodBody.Add((isConditional ? "\t" : string.Empty) + "\t\t\te.Context.QueueTasksV2.Enqueue"
									+ "(new ProcessQueueElement(\"" + sequenceFlow.TargetRef.Name + "\", e.Context.SenderName));");
							}
							if (isConditional) {
								executedMethodBody.Add("\t\t\t\tbreak;");
								executedMethodBody.Add("\t\t\t" + "}");
							}
						}
					}
				}
			}
			// Only the first default flow is used. Any further default flows are ignored.
			if (defaultProcessFlows.Count >= 1) {
				if (defaultProcessFlows[0].TargetRef is ProcessSchemaIntermediateCatchEvent) {
					PrepareExclusiveGatewayCatchSignalMergingBehaviour(defaultProcessFlows[0].TargetRef, executedMethodBody);
				} else {
					executedMethodBody.Add("\t\t\te.Context.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\""
						+ defaultProcessFlows[0].TargetRef.Name + "\", e.Context.SenderName));");
				}
			} else if (hasCondFlow && (executedMethodBody.Count > 0) && !hasUncondFlow) {
				executedMethodBody.Add("\t\t\tLog.ErrorFormat(DeadEndGatewayLogMessage, \"" + flowNode.Name + "\");");
			}
		}

		/// <summary>
		/// Chooses how an intermediate catch event reached from a gateway is started. A signal
		/// catch event is enqueued, or only activated when it belongs to an embedded process
		/// schema. A timer is enqueued. Any other catch event is added to ActivatedEventElements to
		/// wait.
		/// </summary>
		private void PrepareExclusiveGatewayCatchSignalMergingBehaviour(ProcessSchemaFlowNode flowNode,
				Collection<string> executedMethodBody) {
			var intermediateCatchSignalEvent = flowNode as ProcessSchemaIntermediateCatchSignalEvent;
			if (intermediateCatchSignalEvent != null) {
				if (intermediateCatchSignalEvent.ProcessSchema is EmbeddedProcessSchema) {
					executedMethodBody.Add("ActivatedEventElements.Add(\"" + flowNode.Name + "\");");
				} else {
					executedMethodBody.Add("\t\t\te.Context.QueueTasksV2.Enqueue" + "(new ProcessQueueElement(\"" + flowNode.Name
						+ "\", e.Context.SenderName));");
				}
				return;
			}
			
			var intermediateTimerEvent = flowNode as ProcessSchemaIntermediateCatchTimerEvent;
			string processQueueElement = intermediateTimerEvent == null
				? "\t\t\tActivatedEventElements.Add(\"" + flowNode.Name + "\");"
				: "\t\t\te.Context.QueueTasksV2.Enqueue(" + "new ProcessQueueElement(\"" + flowNode.Name
					+ "\", e.Context.SenderName));";
			executedMethodBody.Add(processQueueElement);
		}

		private void PrepareExclusiveGatewayActivity(ProcessSchemaFlowNode flowNode,
				Collection<string> processQueueMethodBody, Collection<string> executedMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
			PrepareExclusiveGatewayMergingBehaviour(flowNode, executedMethodBody);
		}

		/// <summary>
		/// Unlike the exclusive gateway, the conditional blocks here have no break, so every true
		/// condition enqueues its target. A non-default flow with an empty condition is routed
		/// unconditionally.
		/// </summary>
		private void PrepareInclusiveGatewayActivity(ProcessSchema schema, ProcessSchemaFlowNode flowNode,
				Collection<string> processQueueMethodBody, Collection<string> executedMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
			ProcessSchemaInclusiveGateway inclusiveGatewayFlowNode = (ProcessSchemaInclusiveGateway)flowNode;
			Collection<ProcessSchemaSequenceFlow> defaultProcessFlows = new Collection<ProcessSchemaSequenceFlow>();
			bool isConditionExpressionExists = false;
			foreach (var processFlowNode in schema.GetFlowElements()) {
				ProcessSchemaSequenceFlow sequenceFlow = processFlowNode as ProcessSchemaSequenceFlow;
				if (sequenceFlow != null) {
					if (sequenceFlow.SourceRefUId.CompareTo(flowNode.UId) == 0) {
						if (sequenceFlow.FlowType == ProcessSchemaEditSequenceFlowType.Default) {
							defaultProcessFlows.Add(sequenceFlow);
						} else {
							string conditionExpression = GenerateConditionalFlowExpression(sequenceFlow);
							string inclusiveGatewayConditionEvulatedVariableName
								= GetInclusiveGatewayConditionsEvulatedVariableName(inclusiveGatewayFlowNode.Name);
							bool hasConditionExpression = !string.IsNullOrEmpty(conditionExpression);
							if (hasConditionExpression) {
								// The flag variable is declared once per gateway, just before the
								// first conditional block, and set to true inside every block that
								// matches.
								if (!isConditionExpressionExists) {
									executedMethodBody.Add(string.Format("\t\t\tbool {0} = false;",
										inclusiveGatewayConditionEvulatedVariableName));
									isConditionExpressionExists = true;
								}
								executedMethodBody.Add(string.Format("\t\t\tif ({0}) {{", conditionExpression));
							}
							// Message and signal catch targets are armed in ActivatedEventElements
							// instead of being enqueued, so they wait for their trigger.
							if ((sequenceFlow.TargetRef is ProcessSchemaIntermediateCatchMessageEvent)
								|| (sequenceFlow.TargetRef is ProcessSchemaIntermediateCatchSignalEvent)) {
								executedMethodBody.Add(string.Format("\t\t\t\tActivatedEventElements.Add(\"{0}\");",
									sequenceFlow.TargetRef.Name));
							} else {
								executedMethodBody.Add(string.Format("\t\t\t\te.Context.QueueTasksV2.Enqueue(" +
									"new ProcessQueueElement(\"{0}\", e.Context.SenderName));", sequenceFlow.TargetRef.Name));
							}
							if (hasConditionExpression) {
								executedMethodBody.Add(string.Format("\t\t\t\t{0} = true;",
									inclusiveGatewayConditionEvulatedVariableName));
								executedMethodBody.Add("\t\t\t} ");
							}
						}
					}
				}
			}
			// Default flows collected above are handed, with the same body and gateway, to
			// WriteInclusiveGatewayDefSequenceFlowBehaviour, which writes their lines after the
			// conditional blocks.
			WriteInclusiveGatewayDefSequenceFlowBehaviour(executedMethodBody, inclusiveGatewayFlowNode,
				defaultProcessFlows);
		}

		/// <summary>
		/// For a gateway named Gateway1, this gives isGateway1ConditionsEvulated, the same name the
		/// conditional blocks above declare and set.
		/// </summary>
		private string GetInclusiveGatewayConditionsEvulatedVariableName(string inclusiveGatewayName) =>
			"is" + inclusiveGatewayName + "ConditionsEvulated";
	}
}
