/*
 * Generates C# source text for a process schema. Callers pass shared Collection<string> bodies for
 * the generated ProcessQueue, Executed, ThrowEvent and start-preparation methods, and each helper
 * appends lines to them, so the order of appends is the order of the emitted code. For every flow
 * node a case label is opened in both the ProcessQueue and Executed bodies and closed with a break
 * after the element-specific code. Other helpers build method items for conditional flow checks,
 * execution context getters, script wrappers and parameter serialization, where every write
 * snippet is paired with a read case keyed by the parameter path. Some invalid schemas stop
 * generation with InvalidObjectStateException.
 */
using DorraVex.Common;
using DorraVex.Core.CodeGeneration;
using DorraVex.Core.DB;
using DorraVex.Core.Entities;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace DorraVex.Core.Process {
	#region Class: ProcessSchemaGeneratorNew

	/// <summary>
	/// Process schema source code generator class.
	/// </summary>
	public partial class ProcessSchemaGeneratorNew : SchemaCodeGenerator<ProcessSchema> {

		#region Methods: Private

		#region Methods for Write qe execute code of process actions

		/// <summary>
		/// Generates the event gateway flow element process code to ProcessQueue and Executed
		/// methods.
		/// </summary>
		/// <param name="schema">Schema.</param>
		/// <param name="flowNode">Event gateway flow element.</param>
		/// <param name="processQueueMethodBody">Generated ProcessQueue method body.</param>
		/// <param name="executedMethodBody">Generated Executed method body.</param>
		private void PrepareEventBasedGatewayActivity(ProcessSchema schema, ProcessSchemaFlowNode flowNode,
				Collection<string> processQueueMethodBody, Collection<string> executedMethodBody) {
			// The generated ProcessQueue branch stores the gateway name as the sender and then
			// executes the gateway element, keeping its result in the generated result variable.
			processQueueMethodBody.Add(string.Format(@"		context.SenderName = ""{0}"";", flowNode.Name));
			processQueueMethodBody.Add(string.Format(@"		result = {0}.Execute(context);", flowNode.Name));
			var gateway = (ProcessSchemaEventBasedGateway)flowNode;
			// Counts the sequence flows that leave this gateway. Each one must have no condition
			// and must target an intermediate catch event, or generation throws an exception that
			// names the gateway.
			int outgoingCounter = 0;
			foreach (ProcessSchemaFlowElement flowElement in schema.GetFlowElements()) {
				var sequenceFow = flowElement as ProcessSchemaSequenceFlow;
				if (sequenceFow == null) {
					continue;
				}
				// CompareTo returns zero only when the flow's source UId equals the gateway UId,
				// so flows that leave other nodes are skipped.
				if (sequenceFow.SourceRefUId.CompareTo(flowNode.UId) != 0) {
					continue;
				}
				outgoingCounter++;
				if (!string.IsNullOrEmpty(sequenceFow.ConditionExpression)) {
					throw new InvalidObjectStateException((string)new LocalizableString("DorraVex.Core",
						"ProcessSchemaGenerator.Exception.InvalidSequenceFlowCondition"),
						gateway.Name);
				}
				if (!(sequenceFow.TargetRef is ProcessSchemaIntermediateCatchEvent)) {
					throw new InvalidObjectStateException((string)new LocalizableString("DorraVex.Core",
						"ProcessSchemaGenerator.Exception.InvalidTypeConfiguration"),
						gateway.Name);
				}
			}
			// A gateway with zero or one outgoing flow is rejected here, even when that single
			// flow passed the checks above.
			if (outgoingCounter < 2) {
				throw new InvalidObjectStateException((string)new LocalizableString("DorraVex.Core",
					"ProcessSchemaGenerator.Exception.InvalidOutgoingFlowNumber"), flowNode.Name);
			}
			// A parallel gateway adds only its own name to ActivatedEventElements, and the
			// Contains guard keeps the name from being added twice on a repeated run. Other
			// gateway types add each message catch target by name and enqueue every other target
			// with the current sender name.
			if (gateway.EventGatewayType == ProcessSchemaEventBasedGatewayType.Parallel) {
				executedMethodBody.Add("			if (!ActivatedEventElements.Contains(\"" + gateway.Name + "\")) {");
				executedMethodBody.Add("				ActivatedEventElements.Add(\"" + gateway.Name + "\");");
				executedMethodBody.Add("			}");
			} else {
				foreach (ProcessSchemaFlowNode target in schema.GetTargetFlowNodes(flowNode.UId)) {
					if (target is ProcessSchemaIntermediateCatchMessageEvent) {
						executedMethodBody.Add("			ActivatedEventElements.Add(\"" + target.Name + "\");");
					} else {
						executedMethodBody.Add("			e.Context.QueueTasksV2.Enqueue(new ProcessQueueElement(\"" + target.Name + "\", e.Context.SenderName));");
					}
				}
			}
		}

		/// <summary>
		/// Writes the flow element process code to the ProcessQueue and Executed methods.
		/// </summary>
		/// <param name="schema">Schema.</param>
		/// <param name="flowNode">Flow node.</param>
		/// <param name="processQueueBody">Generated ProcessQueue method body.</param>
		/// <param name="executedBody">Genereted Executed method body.</param>
		/// <param name="throwEventBody">Generated ThrowEvent method body.</param>
		/// <param name="prepareStartBody">Method body to prepare execution of Start events.</param>
		private void WriteFlowElementsProcessCode(ProcessSchema schema, ProcessSchemaFlowNode flowNode,
				Collection<string> processQueueBody, Collection<string> executedBody, Collection<string> throwEventBody, Collection<string> prepareStartBody) {
			// Every element gets a case label in both bodies, and the ProcessQueue branch dequeues
			// the current task before any element-specific code runs. Every return path below
			// closes both branches with a break.
			var element = flowNode;
			string elementName = element.Name;
			executedBody.Add(string.Format("		case \"{0}\":", elementName));
			// Most checks below compare the exact runtime type, so derived types do not match
			// them; the start event and script task checks use is and do match derived types. For
			// example, a ProcessSchemaStartMessageEvent passes the is ProcessSchemaStartEvent test
			// but not the typeof(ProcessSchemaStartEvent) test.
			Type elementType = element.GetType();
			processQueueBody.Add(string.Format("	case \"{0}\":", elementName));
			processQueueBody.Add("		context.QueueTasks.Dequeue();");
			if (flowNode is ProcessSchemaStartEvent) {
				// Start events inside a subprocess with TriggeredByEvent set use the overloads
				// that also take the ThrowEvent and start-preparation bodies. A plain start event
				// inside such a subprocess gets no start code here.
				ProcessSchemaSubProcess subProcess = schema.GetBaseElementByUId(flowNode.ContainerUId) as ProcessSchemaSubProcess;
				if (subProcess != null && subProcess.TriggeredByEvent) {
					if (flowNode is ProcessSchemaStartMessageEvent) {
						PrepareStartMessageEventActivity(schema, flowNode, processQueueBody, throwEventBody, prepareStartBody);
					}
					if (flowNode is ProcessSchemaStartSignalEvent) {
						PrepareStartSignalEventActivity(schema, flowNode, processQueueBody, throwEventBody, prepareStartBody);
					}
				} else { 
					// Outside an event-triggered subprocess, each start event kind is matched by
					// its exact type. Signal start events use the same overload in both places.
					if (elementType == typeof(ProcessSchemaStartEvent)) {
						PrepareStartEventActivity(flowNode, processQueueBody);
					} else if (elementType == typeof(ProcessSchemaStartMessageEvent)) {
						PrepareStartMessageEventActivity(flowNode, processQueueBody);
					} else if (elementType == typeof(ProcessSchemaStartSignalEvent)) {
						PrepareStartSignalEventActivity(schema, flowNode, processQueueBody, throwEventBody, prepareStartBody);
					}
				}
			}
			// User tasks, subprocesses, parallel gateways and exclusive gateways return early
			// after closing both branches. They therefore never receive the next-node code from
			// PrepareNextFlowNodeActivity.
			if (elementType == typeof(ProcessSchemaUserTask)) {
				PrepareUserTaskActivity(schema, (ProcessSchemaUserTask)element, processQueueBody, executedBody);
				executedBody.Add("			break;");
				processQueueBody.Add("		break;");
				return;
			}
			// This branch does not return, so a script task goes on through the remaining type
			// checks and then gets the next-node code.
			if (flowNode is ProcessSchemaScriptTask) {
				PrepareScriptTaskActivity(schema, flowNode, processQueueBody, executedBody);
			}
			if (elementType == typeof(ProcessSchemaWebService)) {
				PrepareWebServiceActivity(flowNode, processQueueBody);
			}
			if (elementType == typeof(ProcessSchemaSubProcess)) {
				PrepareSubProcessActivity(flowNode, processQueueBody, executedBody);
				executedBody.Add("			break;");
				processQueueBody.Add("		break;");
				return;
			}
			if (elementType == typeof(ProcessSchemaIntermediateThrowMessageEvent)) {
				var throwMessageEvent = (ProcessSchemaIntermediateThrowMessageEvent)element;
				// When ThrowToBase is set, the generated code first passes the message text to
				// base.ThrowEvent and then executes the element.
				if (throwMessageEvent.ThrowToBase) {
					processQueueBody.Add("		base.ThrowEvent(context, \"" + throwMessageEvent.Message + "\");");
				}
				processQueueBody.Add(string.Format("		result = {0}.Execute(context);", flowNode.Name));
			}
			if (elementType == typeof(ProcessSchemaIntermediateCatchMessageEvent)) {
				PrepareIntermediateCatchMessageEventActivity(flowNode, processQueueBody, throwEventBody);
			}
			if (elementType == typeof(ProcessSchemaIntermediateThrowSignalEvent)) {
				processQueueBody.Add(string.Format("		result = {0}.Execute(context);", flowNode.Name));
			}
			if (elementType == typeof(ProcessSchemaIntermediateCatchSignalEvent)) {
				PrepareIntermediateCatchSignalEventActivity(flowNode, processQueueBody, throwEventBody);
			}
			if (elementType == typeof(ProcessSchemaParallelGateway)) {
				PrepareParallelGatewayActivity(schema, flowNode, processQueueBody, executedBody);
				executedBody.Add("			break;");
				processQueueBody.Add("		break;");
				return;
			}
			if (elementType == typeof(ProcessSchemaExclusiveGateway)) {
				PrepareExclusiveGatewayActivity(flowNode, processQueueBody, executedBody);
				executedBody.Add("			break;");
				processQueueBody.Add("		break;");
				return;
			}
			if (elementType == typeof(ProcessSchemaInclusiveGateway)) {
				PrepareInclusiveGatewayActivity(schema, flowNode, processQueueBody, executedBody);
			}
			if (elementType == typeof(ProcessSchemaEventBasedGateway)) {
				PrepareEventBasedGatewayActivity(schema, flowNode, processQueueBody, executedBody);
			}
			// End events and terminate events share PrepareEndEventActivity.
			if (elementType == typeof(ProcessSchemaEndEvent)) {
				PrepareEndEventActivity(schema, flowNode, processQueueBody, executedBody);
			}
			if (elementType == typeof(ProcessSchemaTerminateEvent)) {
				PrepareEndEventActivity(schema, flowNode, processQueueBody, executedBody);
			}
			// Every element that reaches this point, end events included, gets next-node code in
			// its Executed branch before both breaks are added.
			PrepareNextFlowNodeActivity(schema, flowNode, executedBody);
			executedBody.Add("			break;");
			processQueueBody.Add("		break;");
		}

		/// <summary>
		/// Writes the elements process code to the ProcessQueue and Executed methods.
		/// </summary>
		/// <param name="schema">Schema.</param>
		/// <param name="processQueueBody">Generated ProcessQueue method body.</param>
		/// <param name="executedBody">Generated Executed method body.</param>
		/// <param name="throwEventBody">Generated ThrowEvent method body.</param>
		/// <param name="prepareStartBody">Method body to prepare Start events to execution.</param>
		protected void WriteElementsProcessCode(ProcessSchema schema, Collection<string> processQueueBody,
				Collection<string> executedBody, Collection<string> throwEventBody, Collection<string> prepareStartBody) {
			// Inherited elements and flow elements that are not flow nodes, such as sequence
			// flows, get no case. Cases are emitted in the order that GetFlowElements returns.
			foreach (ProcessSchemaFlowElement flowElement in schema.GetFlowElements()) {
				if (flowElement.IsInherited) {
					continue;
				}
				var flowNode = flowElement as ProcessSchemaFlowNode;
				if (flowNode == null) {
					continue;
				} 
				WriteFlowElementsProcessCode(schema, flowNode, processQueueBody, executedBody, throwEventBody,
					prepareStartBody);
			}
		}

		#endregion

		#region Methods for Write meta data

		/// <summary>
		/// Sets both bodies to null when the parameter is inherited or not serializable, or when
		/// its type matches none of the branches below. Callers read a null write body as nothing
		/// to emit.
		/// </summary>
		private void FillReadAndWritePropertyValuesMethodsBody(out Collection<string> writeParameters,
				out Collection<string> readParameters, ProcessSchemaParameter parameter, string flowElementName) {
			writeParameters = null;
			readParameters = null;
			if (parameter.IsInherited || !parameter.IsValueSerializable) {
				return;
			}
			var dataType = parameter.DataValueType;
			var valueType = dataType.ValueType;
			// An element parameter is addressed by its dotted path, so element "Task1" with
			// parameter "Result" gives "Task1.Result". A schema-level parameter uses its bare
			// name.
			string parameterName = StringUtilities.IsNullOrEmpty(flowElementName) ? parameter.Name :
				string.Join(".", new string[] {flowElementName, parameter.Name});
			// The branch order matters. Types implementing IMetaDataSerializable read and write
			// themselves and are checked before the Object and list type names; the generic
			// IsSerializable path is the last resort.
			if (typeof(IMetaDataSerializable).IsAssignableFrom(valueType)) {
				writeParameters = new Collection<string> {parameterName + ".WritePropertiesData(writer);"};
				readParameters = new Collection<string> {parameterName + ".ReadPropertiesData(reader);"};
			} else if (dataType.Name == "Object") {
				// An Object value is written only when it is non-null and its runtime type is
				// marked serializable or implements ISerializable. The read side assigns whatever
				// the reader returns.
				writeParameters = new Collection<string> {
					"if (" + parameterName + " != null) {",
					"	if (" + parameterName + ".GetType().IsSerializable ||",
					"		" + parameterName + ".GetType().GetInterface(\"ISerializable\") != null) {",
					"		writer.WriteSerializableObjectValue(\"" + parameterName + "\", " +
						parameterName + ", null);",
					"	}",
					"}"
				};
				readParameters = new Collection<string> { parameterName + " = reader.GetSerializableObjectValue();" };
			} else if (dataType.Name == "ObjectList" || dataType.Name == "CompositeObjectList") {
				// Object lists and composite object lists get their read and write lines from
				// ProcessGenerator.
				ProcessGenerator.GenerateReadAndWriteSerializableObjectValue(out writeParameters, out readParameters, parameterName, dataType);
			} else if (valueType.IsSerializable) {
				string valueDefValue = GeneratorUtilities.GenerateDefValue(parameter.DataValueType.ValueType);
				// The generated write is skipped when the parameter has a mapping at run time, and
				// GenerateDefValue supplies the default value passed to WriteValue. The read uses
				// the full type name, for example reader.GetValue<System.Int32>() for an int.
				writeParameters = new Collection<string> {
					"if (!HasMapping(\"" + parameterName + "\")) {",
					"	writer.WriteValue(\"" + parameterName + "\", " + parameterName + ", " + valueDefValue + ");",
					"}"
				};
				readParameters = new Collection<string> { parameterName + " = reader.GetValue<" + valueType.FullName + ">();" };
			}
		}

		/// <summary>
		/// An embedded process generator reports its owner schema's UId instead of the schema's own
		/// UId.
		/// </summary>
		protected Guid GetOwnerSchemaUId(ProcessSchema schema) {
			if (!IsEmbeddedProcessSchemaGenerator) {
				return schema.UId;
			}
			return schema.OwnerSchema.UId;
		}

		/// <summary>
		/// For each parameter, adds an entry from its meta path to a lambda that returns the
		/// property path expression. The value is therefore read when the lambda runs, not when the
		/// map is filled.
		/// </summary>
		private void WriteInitializeMetaPathParameterValuesMethodBody(IEnumerable<ProcessSchemaParameter> parameters,
				Collection<string> initializeMetaPathParameterValuesMethodBody) {
			foreach (var parameter in parameters) {
				string propertyValuePath = parameter.GetMetaPath();
				initializeMetaPathParameterValuesMethodBody.Add(string.Format(
					@"MetaPathParameterValues.Add(""{0}"", () => {1});", propertyValuePath,
					GetPropertyPathByMetaPath(parameter, propertyValuePath, false, false)));
			}
		}

		#endregion

		#region Methods for code generation expression editor

		/// <summary>
		/// For example, the flow "Flow1" gives the method name "Flow1ExpressionExecute".
		/// </summary>
		private string GetConditionalFlowExpressionExecuteMethodName(ProcessSchemaConditionalFlow conditionalFlow) {
			return string.Concat(conditionalFlow.Name, "ExpressionExecute");
		}

		protected void WriteConditionalFlowExpressionExecuteMethods(ProcessSchema processSchema,
				Collection<CodeGenerator.MethodCollectionItem> methodCollection) {
			foreach (ProcessSchemaFlowElement flowElement in processSchema.GetFlowElements()) {
				var methodBody = new Collection<string>();
				if (flowElement.IsInherited) {
					continue;
				}
				var conditionalFlow = flowElement as ProcessSchemaConditionalFlow;
				if (conditionalFlow == null) {
					continue;
				}
				// Without selected activity results, the flow's formula is converted to code as a
				// bool expression through ExecuteAndCatchEntityException. An empty formula leaves
				// "true", so the flow always passes.
				if (conditionalFlow.ProcessActivitiesSelectedResults.Count == 0) {
					string conditionExpression = "true";
					string expression = conditionalFlow.ConditionExpression;
					if (StringUtilities.IsNotNullOrEmpty(expression)) {
						conditionExpression = ExecuteAndCatchEntityException(() =>
							ConvertFormulaTaskBodyToCode(processSchema, expression, null), typeof(bool));
					}
					// The generated method logs the source element, the flow name, the expression
					// text and the result, then returns the result.
					methodBody.Add("bool result = Convert.ToBoolean(" + conditionExpression + ");");
					methodBody.Add("Log.InfoFormat(ConditionalExpressionLogMessage, \"" +
						conditionalFlow.SourceRef.Name + "\", \"" + conditionalFlow.Name + "\", " +
						GeneratorUtilities.ToCSharpStringLiteral(conditionExpression) + ", result);");
					methodBody.Add("return result;");
				} else {
					// With selected results, each selected value becomes an equality test and all
					// the tests are joined with ||, so the flow passes when any of them matches.
					// For example, two UIds chosen for Task1.Result give "Task1.Result == A ||
					// Task1.Result == B".
					var conditions = new Collection<string>();
					var logExpressions = new Collection<string>();
					foreach (var item in conditionalFlow.ProcessActivitiesSelectedResults) {
						var processActivity = conditionalFlow.ProcessSchema.GetBaseElementByUId(item.Key) as
							ProcessSchemaActivity;
						// Each key must resolve to an activity in the schema; any other element
						// throws UnsupportedTypeException.
						if (processActivity == null) {
							throw new UnsupportedTypeException();
						}
						var schemaParameter = processActivity.Parameters.GetResultParameter();
						var dottedName = processActivity.Name + "." + schemaParameter.Name;
						// ResultDecisions results use an intersection expression.
						// PressedButtonCode results turn each selected UId string into a button
						// code taken from the Buttons parameter. Any other result parameter is
						// compared directly with the selected UIds.
						if (schemaParameter.Name == "ResultDecisions") {
							var expression = GenerateConditionalFlowIntersectExpression(processActivity,
								conditionalFlow);
							conditions.Add(expression);
						} else if (schemaParameter.Name == "PressedButtonCode") {
							var buttonsCodes = GetButtonsCode(processActivity.Parameters.
								GetByName("Buttons"));
							foreach (Guid uid in item.Value) {
								string buttonCode = uid.ToString();
								conditions.Add(dottedName + " == " +
									GeneratorUtilities.GenerateValue(buttonsCodes[buttonCode]));
							}
						} else {
							foreach (Guid uid in item.Value) {
								conditions.Add(dottedName + " == " + GeneratorUtilities.GenerateValue(uid));
							}
						}
						// Each log part looks like "Task1.Result: {Task1.Result}". Because the
						// generated Log.Info call wraps the parts in an interpolated string, the
						// runtime values are printed.
						logExpressions.Add(dottedName + ": {" + dottedName + "}");
					}
					var conditionString = CollectionUtilities.GetItemsString(conditions, " || ");
					methodBody.Add("bool result = " + conditionString + ";");
					methodBody.Add("Log.InfoFormat(ConditionalExpressionLogMessage, \"" + 
						conditionalFlow.SourceRef.Name + "\", \"" + conditionalFlow.Name + "\", " +
						GeneratorUtilities.ToCSharpStringLiteral(conditionString) + ", result);");
					methodBody.Add("Log.Info($\"" + CollectionUtilities.GetItemsString(logExpressions, ", ") + "\");");
					methodBody.Add("return result;");
				}
				// Adds one argument-free bool method for each non-inherited conditional flow.
				methodCollection.Add(new CodeGenerator.MethodCollectionItem(
					GetConditionalFlowExpressionExecuteMethodName(conditionalFlow), false, "bool", string.Empty,
					false, string.Empty, methodBody));
			}
		}

		#endregion

		#region Methods: Private

		protected void WriteProcessExecutionContextItemMethods(ProcessSchema processSchema,
				Collection<CodeGenerator.MethodCollectionItem> methodCollection) {
			foreach (ProcessSchemaParameter executionContext in processSchema.ExecutionContexts) {
				if (executionContext.IsInherited) {
					continue;
				}
				// An empty source value makes the method return string.Empty. Otherwise the value
				// becomes the return expression, with a semicolon added only when it is missing,
				// so "UserName" becomes "return UserName;".
				string value = executionContext.SourceValue.Value;
				string returnText = "return ";
				if (string.IsNullOrEmpty(value)) {
					returnText += "string.Empty;";
				} else {
					returnText = value.EndsWith(";") ? returnText + value : returnText + value + ";";
				}
				var methodBody = new Collection<string> { returnText };
				methodCollection.Add(new CodeGenerator.MethodCollectionItem(
					GetExecutionContextItemMethodName(executionContext), false, "string", string.Empty,
					false, string.Empty, methodBody));
			}
		}

		/// <summary>
		/// The getter name is "Get" followed by the parameter name;
		/// WriteProcessExecutionContextItemMethods uses it to name its generated methods.
		/// </summary>
		protected string GetExecutionContextItemMethodName(ProcessSchemaParameter parameter) {
			return "Get" + parameter.Name;
		}

		#region Methods: Insert token before element

		/// <summary>
		/// Routes incoming flows of the element through new token nodes. Each rerouted flow now
		/// targets a token marked SerializeToDB, and a new flow links that token to the element.
		/// When checkSerializeToDBProperty is true, flows whose source already serializes to the
		/// database are left alone unless the source is a subprocess.
		/// </summary>
		private void InsertTokenBeforeElement(ProcessSchema processSchema,
				ProcessSchemaFlowNode processElement, ProcessSchemaFlowElementCollection tokenCollection,
				ProcessSchemaFlowElementCollection newElementsCollection, bool checkSerializeToDBProperty = false) {
			if (processElement == null) {
				return;
			}
			// Flows are collected here and removed after the loop, because Incomings is being
			// enumerated while the loop runs.
			var sequenceFlowsForRemoving = new Collection<ProcessSchemaSequenceFlow>();
			foreach (ProcessSchemaSequenceFlow currentSequenceFlow in processElement.Incomings) {
				if (checkSerializeToDBProperty && currentSequenceFlow.SourceRef.SerializeToDB &&
						!(currentSequenceFlow.SourceRef is ProcessSchemaSubProcess)) {
					continue;
				}
				// The token name joins the source and element names, so source "Task1" and element
				// "Gate1" give "Task1Gate1Token".
				var token = new ProcessSchemaToken(processSchema) {
					UId = Guid.NewGuid(),
					Name = currentSequenceFlow.SourceRef.Name + processElement.Name + "Token",
					SerializeToDB = true
				};
				currentSequenceFlow.TargetRef = token;
				token.Incomings.Add(currentSequenceFlow);
				tokenCollection.Add(token);
				sequenceFlowsForRemoving.Add(currentSequenceFlow);
			}
			foreach (var sequenceFlow in sequenceFlowsForRemoving) {
				processElement.Incomings.Remove(sequenceFlow);
			}
			// Links every token held in tokenCollection to the element, not only the tokens made
			// above. The tokens are then moved into newElementsCollection and the collection is
			// cleared.
			foreach (ProcessSchemaFlowNode token in tokenCollection) {
				var newSequenceFlow = new ProcessSchemaSequenceFlow {
					UId = Guid.NewGuid(),
					Name = token.Name + "SequenceFlow",
					SourceRef = token,
					TargetRef = processElement
				};
				token.Outgoings.Add(newSequenceFlow);
				processElement.Incomings.Add(newSequenceFlow);
				newElementsCollection.Add(newSequenceFlow);
			}
			newElementsCollection.AddRange(tokenCollection);
			tokenCollection.Clear();
		}
		#endregion

		#region Configuration for do by one source

		/// <summary>
		/// Returns the caption when it exists and is not empty, and the element name otherwise.
		/// </summary>
		private string GetNameOrCaption(ProcessSchemaBaseElement baseElement) {
			if (baseElement.Caption != null && !String.IsNullOrEmpty(baseElement.Caption.Value)) {
				return baseElement.Caption.Value;
			}
			return baseElement.Name;
		}

		#endregion

		/// <summary>
		/// The generated override first calls the base method. It then sets OnExecuted as the
		/// executed handler, but only for flow element items whose CreatedInSchemaUId equals
		/// InternalSchemaUId.
		/// </summary>
		private void AddCompleteApplyingFlowElementsPropertiesDataMethod(
			Collection<CodeGenerator.MethodCollectionItem> protectedMethods) {

			var methodBody = new Collection<string>() {
				"base.CompleteApplyingFlowElementsPropertiesData();",
				"foreach (var item in FlowElements) {",
				"	foreach (var itemValue in item.Value) {",
				"		if (Guid.Equals(itemValue.CreatedInSchemaUId, InternalSchemaUId)) {",
				"			itemValue.ExecutedEventHandler = OnExecuted;",
				"		}",
				"	}",
				"}"
			};

			protectedMethods.Add(new CodeGenerator.MethodCollectionItem(
				"CompleteApplyingFlowElementsPropertiesData", true,
				string.Empty, string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// Only script tasks that use the flow engine script version get a private bool method
		/// taking the execution context. An empty script becomes "return true;".
		/// </summary>
		private void AddScriptTaskPrivateMethod(Collection<CodeGenerator.MethodCollectionItem> privateMethods,
			ProcessSchemaScriptTask scriptTask) {

			if (!scriptTask.UseFlowEngineScriptVersion) {
				return;
			}

			string scriptBody = StringUtilities.IsNullOrEmpty(scriptTask.Body) ? "return true;" : scriptTask.Body;
			var methodBody = new Collection<string> { scriptBody };

			var methodCollectionItem = new CodeGenerator.MethodCollectionItem(
				FlowSchemaGeneratorUtilities.GetScriptMethodName(scriptTask.Name),
				false, "bool", "ProcessExecutingContext context", false, string.Empty, methodBody);
			privateMethods.Add(methodCollectionItem);
		}

		/// <summary>
		/// Only user tasks that have an after-save script get a private void method taking the
		/// activity entity.
		/// </summary>
		private void AddActivityUserTaskPrivateMethod(Collection<CodeGenerator.MethodCollectionItem> privateMethods,
			ProcessSchemaUserTask userTask) {

			string scriptBody = userTask.AfterActivitySaveScript;
			if (StringUtilities.IsNullOrEmpty(scriptBody)) {
				return;
			}
			var methodBody = new Collection<string> { scriptBody };

			var methodCollectionItem = new CodeGenerator.MethodCollectionItem(
				FlowSchemaGeneratorUtilities.GetScriptMethodName(userTask.Name),
				false, "void", "Entity activity", false, string.Empty, methodBody);
			privateMethods.Add(methodCollectionItem);
		}

		/// <summary>
		/// The generated constructor registers each private method under its own name through
		/// AddScriptTaskMethod. It must therefore run after the methods have been added to
		/// privateMethods.
		/// </summary>
		private void AddProcessMethodsWrapperConstructorBody(Collection<string> constructorBody,
			Collection<CodeGenerator.MethodCollectionItem> privateMethods) {

			foreach (var privateMethod in privateMethods) {
				var methodName = privateMethod.MethodName;
				string methodBody = "AddScriptTaskMethod(\"" + methodName + "\", " + methodName + ");";
				constructorBody.Add(methodBody);
			}
		}

		private void AddProcessMethodsWrapperMethods(Collection<CodeGenerator.MethodCollectionItem> privateMethods,
			ProcessSchema processSchema) {

			// Only schema methods with the flow engine flag are wrapped. A method that is
			// inherited or overridden is emitted as an override, keeping its arguments and result
			// type name.
			foreach (SchemaMethod method in processSchema.Methods) {
				if (!method.UseFlowEngineScriptVersion) {
					continue;
				}

				var methodBody = new Collection<string> { method.Body };
				bool overriden = method.IsInherited || method.IsOverride;
				string arguments = method.Arguments.ToString();
				var methodCollectionItem = new CodeGenerator.MethodCollectionItem(
					method.Name, overriden, method.ResultValueTypeName, arguments, false, string.Empty, methodBody);
				privateMethods.Add(methodCollectionItem);
			}
		}

		/// <summary>
		/// A script task without the flow engine flag refers to its method by name. A flow engine
		/// task looks its method up through ProcessModel at run time.
		/// </summary>
		private string GetScriptPropertyInitialization(ProcessSchemaScriptTask schemaScriptTask) {
			bool useFlowEngineScriptVersion = schemaScriptTask.UseFlowEngineScriptVersion;
			string methodName = FlowSchemaGeneratorUtilities.GetScriptMethodName(schemaScriptTask.Name);
			if (!useFlowEngineScriptVersion) {
				return methodName;
			}

			return $"ProcessModel.GetScriptTaskMethod(\"{methodName}\")";
		}

		/// <summary>
		/// Returns true when the schema has a methods body, any method using the flow engine script
		/// version, or any "ST" element, cast to a script task, that uses it.
		/// </summary>
		private bool GetHasSchemaCompiledInterpretableElements(ProcessSchema processSchema) {
			if (StringUtilities.IsNotNullOrEmpty(processSchema.MethodsBody)) {
				return true;
			}

			foreach (SchemaMethod method in processSchema.Methods) {
				if (method.UseFlowEngineScriptVersion) {
					return true;
				}
			}

			foreach (ProcessSchemaFlowElement flowElement in processSchema.FlowElements) {
				switch (flowElement.BpmnElementName) {
					case "ST":
						var scriptTask = (ProcessSchemaScriptTask)flowElement;
						if (scriptTask.UseFlowEngineScriptVersion) {
							return true;
						}
						break;
				}
			}

			return false;
		}


		/// <summary>
		/// ProcessModel is created in the generated constructor only when flow engine elements
		/// exist. Those are the elements whose initializers call ProcessModel.GetScriptTaskMethod.
		/// </summary>
		private void InitializeProcessModelProperty(ProcessSchema schema, Collection<string> constructorMethodBody) {
			if (!GetHasSchemaCompiledInterpretableElements(schema)) {
				return;
			}

			string className = FlowSchemaGeneratorUtilities.GetClassNameProcessMethodsWrapper(schema);
			string constructorBody = string.Format("ProcessModel = new {0}(this);", className);
			constructorMethodBody.Add(constructorBody);
		}

		/// <summary>
		/// Generates the invalid schema source.
		/// </summary>
		/// <param name="resource">The invalid schema resource.</param>
		/// <param name="sourceCollection">The schema source collection.</param>
		/// <param name="sourceFileName">The schema source file name.</param>
		/// <param name="invalidElementNames">The list of invalid element names.</param>
		private void GenerateInvalidSchemaSource(SchemaCodeGeneratorResource<ProcessSchema> resource,
				EntityCollection sourceCollection, string sourceFileName, List<string> invalidElementNames) {
			// The source is named after sourceFileName, or after the resource when that is empty,
			// plus the output extension. Its whole text is a block comment holding the localized
			// message with the invalid element names joined by commas.
			var schemaSource = CreateSysSchemaSource(resource);
			string fileName = string.IsNullOrEmpty(sourceFileName) ? resource.Name : sourceFileName;
			schemaSource.Name = fileName + SchemaSourceConfiguration.OutputExtension;
			string invalidItems = string.Join(", ", invalidElementNames);
			string sourceText = (string)new LocalizableString("DorraVex.Core",
				"ProcessEngine.Exception.ProcessSchemaNotValid.Elements");
			sourceText = "/*" + string.Format(sourceText, invalidItems) + "*/";
			// The using block disposes the stream once its content has been stored as the Source
			// value.
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(sourceText))) {
				schemaSource.SetStreamValue("Source", stream);
			}

			sourceCollection.Add(schemaSource);
		}

		#endregion

		#region Methods: ReadAndWrite

		/// <summary>
		/// The generated override calls the base method and then the two-argument overload with
		/// true.
		/// </summary>
		private void GenerateWritePropertyValuesMethodBody(Collection<CodeGenerator.MethodCollectionItem> protectedMethods) {
			var methodBody = new Collection<string> {
				"base.WritePropertyValues(writer);",
				"WritePropertyValues(writer, true);"
			};
			protectedMethods.Add(new CodeGenerator.MethodCollectionItem("WritePropertyValues",
				true, string.Empty, "DataWriter writer", false, string.Empty, methodBody));
		}

		private void GenerateWritePropertiesDataMethodBody(Collection<CodeGenerator.MethodCollectionItem> publicMethods) {
			// The generated method writes nothing for an inactive process. Otherwise it wraps the
			// base data and the property values, written with false, in an object named after the
			// process.
			var methodBody = new Collection<string> {
				"if (Status == Core.Process.ProcessStatus.Inactive) {",
				"	return;",
				"}",
				"writer.WriteStartObject(Name);",
				"base.WritePropertiesData(writer, writeFlowElements);",
				"WritePropertyValues(writer, false);",
				"writer.WriteFinishObject();"
			};
			publicMethods.Add(new CodeGenerator.MethodCollectionItem("WritePropertiesData",
				true, string.Empty, "DataWriter writer, bool writeFlowElements = true", false, string.Empty,
				methodBody));
		}

		#region Methods: FillApplyMetaDataAndWritePropertyValuesMethodBody

		/// <summary>
		/// Sequence flows, inherited elements, "FT" elements and signal events are excluded from
		/// property serialization.
		/// </summary>
		private bool ShouldSkipFillApplyMetaDataAndWritePropertyValuesMethodBody(ProcessSchemaFlowElement element) {
			return element.IsSequenceFlow || element.IsInherited ||
							element.BpmnElementName == "FT" ||
							element is IProcessSchemaSignalEvent;
		}

		private void FillApplyMetaDataAndWritePropertyValuesMethodBody(
				Collection<string> applyMetaDataMethodBody, Collection<string> writePropertyValuesMethodBody,
				ProcessSchemaFlowElementCollection flowElements) {
			foreach (ProcessSchemaFlowElement element in flowElements) {
				if (ShouldSkipFillApplyMetaDataAndWritePropertyValuesMethodBody(element)) {
					continue;
				}
				var parametrizedElement = element as IParametrizedProcessSchemaElement;
				if (parametrizedElement == null) {
					continue;
				}
				// Each element parameter that has a write body also gets a "Element.Parameter"
				// case in the ApplyMetaData body, with its read lines indented and a break at the
				// end.
				foreach (ProcessSchemaParameter parameter in parametrizedElement.Parameters) {
					if (parameter.IsInherited) {
						continue;
					}
					Collection<string> methodWriteBody, methodReadBody;
					FillReadAndWritePropertyValuesMethodsBody(out methodWriteBody,
						out methodReadBody, parameter, parametrizedElement.Name);
					if (methodWriteBody == null) {
						continue;
					}
					writePropertyValuesMethodBody.AddRange(methodWriteBody);
					applyMetaDataMethodBody.Add(string.Format("	case \"{0}.{1}\":",
						parametrizedElement.Name, parameter.Name));
					foreach (string item in methodReadBody) {
						applyMetaDataMethodBody.Add("		" + item);
					}
					applyMetaDataMethodBody.Add("	break;");
				}
			}
		}

		private void FillApplyMetaDataAndWritePropertyValuesMethodBody(
				Collection<string> applyMetaDataMethodBody, Collection<string> writePropertyValuesMethodBody,
				ProcessSchemaParameter schemaParameter) {
			Collection<string> methodWriteBody, methodReadBody;
			FillReadAndWritePropertyValuesMethodsBody(out methodWriteBody, out methodReadBody, schemaParameter,
				string.Empty);
			if (methodWriteBody == null) {
				return;
			}
			writePropertyValuesMethodBody.AddRange(methodWriteBody);
			applyMetaDataMethodBody.Add(string.Format("	case \"{0}\":", schemaParameter.Name));
			// Schema-level cases skip the read when hasValueToRead is false; element-level cases
			// above have no such check.
			applyMetaDataMethodBody.Add("		if (!hasValueToRead) break;" );
			foreach (string item in methodReadBody) {
				applyMetaDataMethodBody.Add("		" + item);
			}
			applyMetaDataMethodBody.Add("	break;");
		}

		/// <summary>
		/// Generates WritePropertyValues and ApplyMetaDataToPropertyValue code.
		/// </summary>
		/// <param name="applyMetaDataMethodBody">Generated ApplyMetaDataToPropertyValue method body.</param>
		/// <param name="writePropertyValuesMethodBody">Generated WritePropertyValues method body.</param>
		/// <param name="schemaParameters">Process schema parameter collection.</param>
		private void FillApplyMetaDataAndWritePropertyValuesMethodBody(
				Collection<string> applyMetaDataMethodBody, Collection<string> writePropertyValuesMethodBody,
				ProcessSchemaParameterCollection schemaParameters) {
			var parametersFromDB = new Collection<ProcessSchemaParameter>();
			// Script and Mapping parameters are written after the others, which are always written (a value given at the
			// start of a parameter without a source is kept while the process waits).
			foreach (ProcessSchemaParameter schemaParameter in schemaParameters) {
				ProcessSchemaParameterValue sourceValue = schemaParameter.SourceValue;
				var valueSource = sourceValue.Source;
				if (valueSource == ProcessSchemaParameterValueSource.Script ||
					valueSource == ProcessSchemaParameterValueSource.Mapping) {
					parametersFromDB.Add(schemaParameter);
				} else {
					FillApplyMetaDataAndWritePropertyValuesMethodBody(applyMetaDataMethodBody,
						writePropertyValuesMethodBody, schemaParameter);
				}
			}
			// When no parameter has a Script or Mapping source, the useAllValueSources guard is
			// not emitted at all.
			if (parametersFromDB.Count == 0) {
				return;
			}
			// The other schema-level parameters were written above this point, so they are always
			// saved. When compiled parameter serialization is on, the generated
			// WritePropertyValues returns here unless useAllValueSources is true, which leaves
			// Script and Mapping parameters unwritten. Keep these two loops in this order.
			if (UserConnection.AppConnection.UseCompiledProcessParamsSerialization) {
				writePropertyValuesMethodBody.Add("if (!useAllValueSources) {");
				writePropertyValuesMethodBody.Add("	return;");
				writePropertyValuesMethodBody.Add("}");
			}
			foreach (ProcessSchemaParameter schemaParameter in parametersFromDB) {
				FillApplyMetaDataAndWritePropertyValuesMethodBody(applyMetaDataMethodBody,
					writePropertyValuesMethodBody, schemaParameter);
			}
		}

		#endregion

		#endregion

		#endregion
	}

	#endregion
}
