/*
 * Generates C# source text for a compiled process class from a ProcessSchema, filling string and
 * property collections that other generator members write out. WriteSchemaSourceInContext is the
 * entry point: it writes the base schema source only when the flow engine cannot be used, always
 * attempts the methods wrapper class, and then writes the class body unless the flow engine is
 * usable and a global setting suppresses it. The class body is written inside try/finally, so
 * RemoveProcessTokens strips token elements from the shared schema even when writing fails.
 * InsertProcessTokens adds such tokens before parallel gateways with several incomings and before
 * sub-processes. GetSchemaMetaPath separately turns a dotted path into a meta path built from
 * ProcessSchemaParameter templates.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using DorraVex.Common;
using DorraVex.Core.CodeGeneration;
using static DorraVex.Core.CodeGeneration.CodeGenerator;
using static DorraVex.Core.CodeGeneration.SchemaCodeGenerator<DorraVex.Core.Process.ProcessSchema>;
using static DorraVex.Core.GeneratorUtilities;
using System.Collections;

namespace DorraVex.Core.Process {
	using System;

	#region Class: ProcessSchemaGeneratorNew

	public partial class ProcessSchemaGeneratorNew : SchemaCodeGenerator<ProcessSchema>
	{
		#region Methods: Protected

		/// <summary>
		/// Writes a private region holding a public nested class named after the node plus
		/// "FlowElement" (node "Join1" gives "Join1FlowElement"), derived from
		/// ProcessParallelGateway. Its constructor takes a UserConnection and the process-specific
		/// schema class, passes userConnection to the base, and runs the caller's body lines.
		/// Closing two tokens ends the class and region opened here, so the next type starts
		/// outside them. The returned name lets the caller declare a property of this type.
		/// </summary>
		protected virtual string WriteParallelGatewayPropertyType(GeneratorContext context, ProcessSchemaFlowNode flowNode,
				Collection<string> flowNodePropertyTypeConstructorBody) {
			string flowNodePropertyTypeName = flowNode.Name + "FlowElement";
			WriteClassRegion(context, flowNodePropertyTypeName, GeneratorTokenVisibility.Private);
			WriteClassName(context, flowNodePropertyTypeName, "ProcessParallelGateway", false, false, string.Empty,
				string.Empty, GeneratorTokenVisibility.Public, GetExcludeDocumentationSection());
			string processSchemaElementClassName = GetFlowNodeProcessSchemaName(flowNode);
			WriteConstructor(context, flowNodePropertyTypeName, GeneratorTokenVisibility.Public,
				"UserConnection userConnection, " + processSchemaElementClassName + " process", true, "userConnection",
				flowNodePropertyTypeConstructorBody);
			context.CloseOpenedTokens(2);
			return flowNodePropertyTypeName;
		}

		/// <summary>
		/// Same pattern for a conditional flow: the type name is "Process" plus the flow name
		/// ("Flow3" gives "ProcessFlow3"), and the base class defaults to ProcessConditionalFlow.
		/// The property collection is written from a new empty collection, so this method adds no
		/// properties of its own before closing the class and region.
		/// </summary>
		protected virtual string WriteConditionalFlowPropertyType(GeneratorContext context,
				ProcessSchemaConditionalFlow conditionalFlow, string parentClassName = "ProcessConditionalFlow") {
			string conditionalFlowPropertyTypeName = "Process" + conditionalFlow.Name;
			WriteClassRegion(context, conditionalFlowPropertyTypeName, GeneratorTokenVisibility.Private);
			WriteClassName(context, conditionalFlowPropertyTypeName, parentClassName, false, false, string.Empty,
				string.Empty, GeneratorTokenVisibility.Public, GetExcludeDocumentationSection());
			var conditionalFlowPropertyTypeConstructorBody = new Collection<PropertyCollectionItem>();
			WritePropertyCollection(context, GeneratorTokenVisibility.Public, conditionalFlowPropertyTypeConstructorBody);
			context.CloseOpenedTokens(2);
			return conditionalFlowPropertyTypeName;
		}

		/// <summary>
		/// Only non-inherited elements are considered. A parallel gateway gets a token only with
		/// more than one incoming flow; a sub-process gets one regardless of its incomings. The two
		/// cases pass true and false respectively to InsertTokenBeforeElement. Both calls share the
		/// same incoming-flow and addition collections across the whole loop.
		/// </summary>
		protected virtual void InsertProcessTokens(ProcessSchema processSchema) {
			var additionElements = new ProcessSchemaFlowElementCollection(processSchema.FlowElements.Container);
			var incomingSequenceFlow = new ProcessSchemaFlowElementCollection(processSchema.FlowElements.Container);
			foreach (ProcessSchemaFlowElement flowElement in processSchema.GetFlowElements()) {
				if (!flowElement.IsInherited) {
					var parallelGateway = flowElement as ProcessSchemaParallelGateway;
					if (parallelGateway != null) {
						if (parallelGateway.Incomings.Count > 1) {
							InsertTokenBeforeElement(processSchema, parallelGateway, incomingSequenceFlow, additionElements, true);
						}
					} else {
						var subProces = flowElement as ProcessSchemaSubProcess;
						if (subProces != null) {
							InsertTokenBeforeElement(processSchema, subProces, incomingSequenceFlow, additionElements, false);
						}
					}
				}
			}
			// New elements are gathered during the loop and added only here, so the set being
			// enumerated does not change while the loop runs; when nothing was gathered the schema
			// is left untouched.
			if (additionElements.Count > 0) {
				processSchema.FlowElements.AddRange(additionElements);
			}
		}

		/// <summary>
		/// Fills publicProperties in a fixed order: MaxLoopCount override, notification caption,
		/// parameters, execution contexts, lanes, then one entry per non-inherited flow element
		/// chosen by its runtime type. The order of items in the collection is the order they are
		/// added here.
		/// </summary>
		protected virtual void WriteProcessProperties(GeneratorContext context, ProcessSchema processSchema,
				Collection<PropertyCollectionItem> publicProperties) {
			var defaultMaxLoopCount = UserConnection.ProcessEngine.MaxLoopCount;
			// The override is emitted only when the schema value differs from the engine default.
			// If the default were 10 and the schema held 5, the generated MaxLoopCount property
			// body would be "return 5;".
			if (processSchema.MaxLoopCount != defaultMaxLoopCount) {
				publicProperties.Add(new PropertyCollectionItem(nameof(Process.MaxLoopCount), "int", true,
					new Collection<string> { $"return {processSchema.MaxLoopCount};" }));
			}
			if (GlobalAppSettings.UseProcessRemindings) {
				ProcessSchemaParameter notificationParameter = processSchema.NotificationCaption;
				// The caption parameter is linked to this schema before being written, alongside
				// the ordinary parameters.
				notificationParameter.ProcessSchema = processSchema;
				WriteProcessParameterProperties(publicProperties, notificationParameter);
			}
			foreach (ProcessSchemaParameter parameter in processSchema.Parameters) {
				ProcessSchemaParameterValue sourceParameterValue = parameter.SourceValue;
				// An inherited parameter is written only if its source value was modified in this
				// very schema or carries an empty ModifiedInSchemaUId; non-inherited parameters
				// are always written. The execution-context loop below applies the same rule.
				if (!parameter.IsInherited || (sourceParameterValue.ModifiedInSchemaUId == parameter.ProcessSchema.UId
					|| GuidUtilities.IsEmpty(sourceParameterValue.ModifiedInSchemaUId))) {
					WriteProcessParameterProperties(publicProperties, parameter);
				}
			}
			foreach (ProcessSchemaParameter executionContextItem in processSchema.ExecutionContexts) {
				Guid modifiedInSchemaUId = executionContextItem.SourceValue.ModifiedInSchemaUId;
				if (!executionContextItem.IsInherited || (modifiedInSchemaUId == executionContextItem.ProcessSchema.UId
					|| GuidUtilities.IsEmpty(modifiedInSchemaUId))) {
					WriteProcessExecutionContextItemProperty(publicProperties, executionContextItem);
				}
			}
			foreach (ProcessSchemaLaneSet laneSet in processSchema.LaneSets) {
				foreach (ProcessSchemaLane lane in laneSet.Lanes) {
					WriteProcessLane(context, publicProperties, lane);
				}
			}
			// A conditional flow and a flow node are tested with separate casts rather than
			// else-if, so one element passes through both checks.
			foreach (ProcessSchemaFlowElement flowElement in processSchema.GetFlowElements()) {
				if (flowElement.IsInherited) {
					continue;
				}
				var conditionalFlow = flowElement as ProcessSchemaConditionalFlow;
				if (conditionalFlow != null) {
					WriteProcessConditionalFlowProperties(context, publicProperties, conditionalFlow);
				}
				var flowNode = flowElement as ProcessSchemaFlowNode;
				if (flowNode != null) {
					// The branches compare the exact runtime type, so a subclass of a listed type
					// matches none of them. The script-task branch is the exception: it uses "is",
					// so any ProcessSchemaScriptTask subclass lands there. Flow nodes of unlisted
					// types add no property.
					Type type = flowNode.GetType();
					if (type == typeof(ProcessSchemaUserTask)) {
						var userTask = (ProcessSchemaUserTask)flowNode;
						WriteProcessUserTaskProperties(context, publicProperties, userTask);
					} else if (type == typeof(ProcessSchemaSubProcess) || type == typeof(ProcessSchemaEventSubProcess)) {
						var subProcess = (ProcessSchemaSubProcess)flowNode;
						// A sub-process without an attached schema is written as a plain flow node
						// instead of through the sub-process writer.
						if (subProcess.Schema == null) {
							WriteProcessFlowNodeProperties(context, publicProperties, flowNode);
						} else {
							WriteProcessSubProcessProperties(context, publicProperties, subProcess);
						}
					} else if (flowNode is ProcessSchemaScriptTask || type == typeof(ProcessSchemaDataObject)) {
						WriteProcessScriptTaskProperties(context, publicProperties, flowNode);
					} else if (type == typeof(ProcessSchemaWebService)) {
						var webService = (ProcessSchemaWebService)flowNode;
						WriteProcessWebServiceProperties(context, publicProperties, webService);
					} else if (type == typeof(ProcessSchemaStartMessageEvent)) {
						var startMessageEvent = (ProcessSchemaStartMessageEvent)flowNode;
						WriteProcessEventProperties(context, publicProperties, startMessageEvent);
					} else if (type == typeof(ProcessSchemaIntermediateThrowMessageEvent)) {
						var throwMessageEvent = (ProcessSchemaIntermediateThrowMessageEvent)flowNode;
						WriteProcessThrowEventProperties(context, publicProperties, throwMessageEvent, throwMessageEvent.Message,
							"ProcessThrowMessageEvent");
					} else if (type == typeof(ProcessSchemaIntermediateThrowSignalEvent)) {
						var throwSignalEvent = (ProcessSchemaIntermediateThrowSignalEvent)flowNode;
						WriteProcessThrowEventProperties(context, publicProperties, throwSignalEvent, throwSignalEvent.Message,
							"ProcessThrowSignalEvent");
					} else if (type == typeof(ProcessSchemaIntermediateCatchMessageEvent)) {
						var catchMessageEvent = (ProcessSchemaIntermediateCatchMessageEvent)flowNode;
						WriteProcessIntermediateCatchMessageEventProperties(context, publicProperties, catchMessageEvent);
					} else if (type == typeof(ProcessSchemaIntermediateCatchSignalEvent)) {
						var catchSignalEvent = (ProcessSchemaIntermediateCatchSignalEvent)flowNode;
						WriteProcessIntermediateCatchSignalEventProperties(context, publicProperties, catchSignalEvent);
					} else if (type == typeof(ProcessSchemaIntermediateCatchTimerEvent)) {
						var catchTimerEvent = (ProcessSchemaIntermediateCatchTimerEvent)flowNode;
						WriteProcessIntermediateCatchTimerProperties(context, publicProperties, catchTimerEvent);
					} else if (type == typeof(ProcessSchemaStartEvent)) {
						// A plain start event is handled through its ProcessSchemaEvent base type
						// with the default event class name.
						var startEvent = (ProcessSchemaEvent)flowNode;
						WriteProcessEventProperties(context, publicProperties, startEvent);
					} else if (type == typeof(ProcessSchemaStartSignalEvent)) {
						var startSignalEvent = (ProcessSchemaStartSignalEvent)flowNode;
						WriteProcessStartSignalEventProperties(publicProperties, startSignalEvent);
					} else if (type == typeof(ProcessSchemaStartTimerEvent)) {
						var startTimerEvent = (ProcessSchemaStartTimerEvent)flowNode;
						WriteProcessEventProperties(context, publicProperties, startTimerEvent);
					} else if (type == typeof(ProcessSchemaEndEvent)) {
						var endEvent = (ProcessSchemaEndEvent)flowNode;
						// End and terminate events reuse the generic event writer but pass the
						// runtime class name the generated property should use.
						WriteProcessEventProperties(context, publicProperties, endEvent, "ProcessEndEvent");
					} else if (type == typeof(ProcessSchemaTerminateEvent)) {
						var processSchemaTerminateEvent = (ProcessSchemaTerminateEvent)flowNode;
						WriteProcessEventProperties(context, publicProperties, processSchemaTerminateEvent, "ProcessTerminateEvent");
					} else if (type == typeof(ProcessSchemaParallelGateway)) {
						var parallelGateway = (ProcessSchemaParallelGateway)flowNode;
						WriteProcessParallelGateway(context, publicProperties, parallelGateway);
					} else if (type == typeof(ProcessSchemaEventBasedGateway)) {
						var exclusiveEventBasedGateway = (ProcessSchemaEventBasedGateway)flowNode;
						WriteProcessExclusiveEventBasedGateway(publicProperties, exclusiveEventBasedGateway);
					} else if (type == typeof(ProcessSchemaExclusiveGateway) || type == typeof(ProcessSchemaInclusiveGateway)) {
						var decisionalGateway = (ProcessSchemaDecisionalGateway)flowNode;
						WriteProcessDecisionalGateway(publicProperties, decisionalGateway, context.LevelTabs);
					} else if (type == typeof(ProcessSchemaToken)) {
						var token = (ProcessSchemaToken)flowNode;
						WriteProcessToken(publicProperties, token);
					}
				}
			}
		}

		/// <summary>
		/// The backing field is "_" plus the lower-camel-case node name ("Script1" gives
		/// "_script1"). The nested type is written first, and its returned name replaces
		/// flowNodeTypeName for the initializer, field and property. The initializer carries an
		/// extra "Script = ..." assignment built from the script task.
		/// </summary>
		protected virtual void WriteProcessScriptTaskProperties(GeneratorContext context,
				Collection<PropertyCollectionItem> publicProperties, ProcessSchemaFlowNode flowNode,
				string flowNodeTypeName = "ProcessScriptTask") {
			string flowNodeName = flowNode.Name;
			string flowNodesVariableName = "_" + flowNodeName.ToLowerCamelCase();
			flowNodeTypeName = WriteFlowElementPropertyType(context, flowNode, flowNodeTypeName);
			var scriptTask = (ProcessSchemaScriptTask)flowNode;
			string scriptInitialization = GetScriptPropertyInitialization(scriptTask);
			string scriptAssignment = "Script = " + scriptInitialization;
			var addContructorInitializerBody = new Collection<string> { scriptAssignment };
			Collection<string> flowNodeObjectInitializers = GenerateFlowElementObjectInitializer(flowNode, flowNodesVariableName,
				flowNodeTypeName, addContructorInitializerBody);
			var flowNodeVariable = new FieldToken(flowNodesVariableName, flowNodeTypeName);
			var flowNodePropertyCollectionItem = new PropertyCollectionItem(flowNodeName, flowNodeTypeName,
				flowNodeObjectInitializers, flowNodeVariable);
			publicProperties.Add(flowNodePropertyCollectionItem);
		}

		/// <summary>
		/// Same as the script-task writer but without extra initializer lines (null is passed), and
		/// with ProcessFlowElement as the default base type.
		/// </summary>
		protected virtual void WriteProcessFlowNodeProperties(GeneratorContext context,
				Collection<PropertyCollectionItem> publicProperties, ProcessSchemaFlowNode flowNode,
				string flowNodeTypeName = "ProcessFlowElement") {
			string flowNodeName = flowNode.Name;
			string flowNodesVariableName = "_" + flowNodeName.ToLowerCamelCase();
			string flowNodePropertyType = WriteFlowElementPropertyType(context, flowNode, flowNodeTypeName);
			publicProperties.Add(new PropertyCollectionItem(name: flowNodeName, type: flowNodePropertyType,
				initializer: GenerateFlowElementObjectInitializer(flowNode, flowNodesVariableName, flowNodePropertyType, null),
				locatedVariable: new FieldToken(flowNodesVariableName, flowNodePropertyType)));
		}

		/// <summary>
		/// Emits the body of a CloneShallow override. It casts the base clone to the schema's class
		/// and copies ExecutedEventHandler. It then copies each parameter whose data value type is
		/// the one named "Object", skipping inherited parameters whose values are serializable. An
		/// Object parameter "Data" yields "cloneItem.Data = Data;". The body always ends with
		/// "return cloneItem;".
		/// </summary>
		protected virtual void WriteCloneShallowMethodBody(ProcessSchema schema, Collection<string> cloneShallowMethodBody)
		{
			cloneShallowMethodBody.Add($"var cloneItem = ({schema.Name})base.CloneShallow();");
			cloneShallowMethodBody.Add("cloneItem.ExecutedEventHandler = ExecutedEventHandler;");
			foreach (ProcessSchemaParameter parameter in schema.Parameters)
			{
				if (parameter.IsInherited && parameter.IsValueSerializable)
				{
					continue;
				}
				if (!Equals(parameter.DataValueTypeUId, parameter.DataValueTypeManager.GetItemByName("Object").UId))
				{
					continue;
				}
				cloneShallowMethodBody.Add($"cloneItem.{parameter.Name} = {parameter.Name};");
			}
			cloneShallowMethodBody.Add("return cloneItem;");
		}

		/// <summary>
		/// Fills two bodies. PrepareStart gets a guard that returns when the process is executed by
		/// a signal, then one line per start point. The constructor gets identity and flag
		/// assignments, field initializers and, last, the InitializeFlowElements call.
		/// </summary>
		protected virtual void PrepareStartMethodBody(SchemaCodeGeneratorResource<ProcessSchema> resource, Collection<string> constructorMethodBody,
				Collection<string> prepareStartMethodBody, Collection<PropertyCollectionItem> publicProperties)
		{
			ProcessSchema processSchema = resource.Item;
			// The embedded tabs indent the generated statement inside the generated method.
			prepareStartMethodBody.Add("if (IsProcessExecutedBySignal) {\n" +
				"\t\t\t\treturn;\n" +
				"\t\t\t}");
			IEnumerator<ProcessSchemaFlowElement> flowElementEnumerator = processSchema.GetFlowElements().GetEnumerator();
			while (flowElementEnumerator.MoveNext()) {
				ProcessSchemaFlowElement element = flowElementEnumerator.Current;
				if(ShouldSkipPrepareStartMethodBody(element)) {
					continue;
				}
				IEnumerator<ProcessSchemaFlowNode> sourceSeqFlowsEnumerator =
					processSchema.GetSourceFlowNodes(element.UId).GetEnumerator();
				// An element is a start point only if no flow node leads into it and it sits
				// directly in the process schema, not inside a sub-process.
				if (sourceSeqFlowsEnumerator.MoveNext() || !(element.Container is ProcessSchema)) {
					continue;
				}
				// Intermediate catch events that start the process are registered as activated
				// elements rather than queued for execution; any other start point is enqueued
				// with an empty sender name.
				if( element is ProcessSchemaIntermediateCatchMessageEvent 
					|| element is ProcessSchemaIntermediateCatchSignalEvent
					|| element is ProcessSchemaIntermediateCatchTimerEvent) {
					prepareStartMethodBody.Add("ActivatedEventElements.Add(\"" + element.Name + "\");");
					continue;
				}
				prepareStartMethodBody.Add("context.QueueTasksV2.Enqueue(" +
						"new ProcessQueueElement(\"" + element.Name + "\", string.Empty));");
			}
			constructorMethodBody.Add("UId = Guid.NewGuid();");
			constructorMethodBody.Add(string.Format("Name = \"{0}\";", resource.Name));
			// SchemaUId is assigned only when the schema does not extend a parent.
			if (!processSchema.ExtendParent) {
				constructorMethodBody.Add("SchemaUId = " + GeneratorUtilities.GenerateValue(GetOwnerSchemaUId(processSchema)) + ";");
			}
			constructorMethodBody.Add("Caption = Schema.Caption;");
			constructorMethodBody.Add("SchemaManagerName = \"" + processSchema.SchemaManager.Name + "\";");
			constructorMethodBody.Add("SerializeToDB = " + (processSchema.SerializeToDB ? "true" : "false") + ";");
			constructorMethodBody.Add("SerializeToMemory = " + (processSchema.SerializeToMemory ? "true" : "false") + ";");
			constructorMethodBody.Add("IsLogging = " + (processSchema.IsLogging ? "true" : "false") + ";");
			constructorMethodBody.Add("UseSystemSecurityContext = " + (processSchema.UseSystemSecurityContext ? "true" : "false") + ";");
			// Properties with a null or empty field initializer body are skipped; the others give
			// lines such as "_script1 = <initializer>;".
			foreach(PropertyCollectionItem property in publicProperties) {
				string propertyInitializerBody = property.FieldInitializerBody;
				if(StringUtilities.IsNullOrEmpty(propertyInitializerBody)){
					continue;
				}
				constructorMethodBody.Add(property.FieldToken.Name + " = " + propertyInitializerBody + ";");
			}
			InitializeProcessModelProperty(processSchema, constructorMethodBody);
			// Added after all field assignments and the process model initialization, so the
			// generated constructor calls InitializeFlowElements last.
			constructorMethodBody.Add("InitializeFlowElements();");
		}

		/// <summary>
		/// Returns null when there is no parent schema or when the element found by UId is not a
		/// ProcessSchemaParameter.
		/// </summary>
		protected ProcessSchemaParameter FindInheritanceSchemaParameter(ProcessSchema processSchema, Guid uId) {
			return processSchema.ParentSchema?.FindBaseElementByUId(uId) as ProcessSchemaParameter;
		}

		/// <summary>
		/// Builds one method body from the schema's parameters, then its execution contexts, then
		/// the parameters of every parametrized base element whose BpmnElementName is not "FT". The
		/// method item is added even when the collected body is empty.
		/// </summary>
		protected virtual void AddInitializeMetaPathParameterValuesMethod(ProcessSchema schema,
				Collection<MethodCollectionItem> protectedMethods) {
			var methodBody = new Collection<string>();
			WriteInitializeMetaPathParameterValuesMethodBody(schema.Parameters, methodBody);
			WriteInitializeMetaPathParameterValuesMethodBody(schema.ExecutionContexts, methodBody);
			foreach (ProcessSchemaBaseElement baseElement in schema.GetBaseElements()) {
				var parametrizedFlowElement = baseElement as IParametrizedProcessSchemaElement;
				if (parametrizedFlowElement != null && baseElement.BpmnElementName != "FT") {
					WriteInitializeMetaPathParameterValuesMethodBody(parametrizedFlowElement.Parameters, methodBody);
				}
			}
			protectedMethods.Add(new MethodCollectionItem("InitializeMetaPathParameterValues", true, string.Empty, true,
				string.Empty, methodBody));
		}

		/// <summary>
		/// Creates a fresh resolver on each call and resolves the class against the current user
		/// connection's workspace.
		/// </summary>
		protected DesignModeClassDescriptor GetDesignModeClassDescriptor(Type classType) {
			var designModeClassResolver = new DesignModeClassResolver();
			return designModeClassResolver.ResolveClass(classType, UserConnection.Workspace);
		}

		/// <summary>
		/// The finally block removes token elements whether or not writing succeeds, so the schema
		/// does not keep tokens after generation.
		/// </summary>
		protected void WriteProcessClassBody(SchemaCodeGeneratorResource<ProcessSchema> resource, GeneratorContext context,
				GeneratorTokenVisibility sourceVisibility) {
			try {
				WriteProcessCode(context, resource, sourceVisibility);
			} finally {
				ProcessSchema processSchema = resource.Item;
				RemoveProcessTokens(processSchema);
			}
		}

		/// <summary>
		/// Both bodies are filled in one pass. WritePropertyValues is always added as a private
		/// method; ApplyPropertiesDataValues is added only when its body has lines. Two further
		/// methods are then generated into the protected and public collections.
		/// </summary>
		protected void GenerateReadAndWritePropertiesDataMethods(Collection<MethodCollectionItem> privateMethods,
				Collection<MethodCollectionItem> protectedMethods, Collection<MethodCollectionItem> publicMethods, ProcessSchema schema) {
			var applyPropertiesDataValuesMethodBody = new Collection<string>();
			var writePropertyValuesMethodBody = new Collection<string>();
			WriteReadAndWritePropertiesDataMethodBodies(applyPropertiesDataValuesMethodBody, writePropertyValuesMethodBody,
				schema);
			privateMethods.Add(new MethodCollectionItem("WritePropertyValues", false, string.Empty,
				"DataWriter writer, bool useAllValueSources", false,
				string.Empty, writePropertyValuesMethodBody));
			if (applyPropertiesDataValuesMethodBody.Count > 0) {
				protectedMethods.Add(new MethodCollectionItem("ApplyPropertiesDataValues", true, string.Empty,
					"DataReader reader", false, string.Empty, applyPropertiesDataValuesMethodBody));
			}
			GenerateWritePropertyValuesMethodBody(protectedMethods);
			GenerateWritePropertiesDataMethodBody(publicMethods);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Renders one schema method to text with a throwaway generator that writes into a UTF-8
		/// memory stream. The method's whole Body goes in as a single line.
		/// </summary>
		internal static string GenerateProcessMethodBody(UserConnection userConnection, SchemaMethod method,
				GeneratorTokenVisibility methodVisibility) {
			string methodBody;
			var processSchemaGenerator = new ProcessSchemaGeneratorNew(userConnection, string.Empty);
			using (var memoryStream = new MemoryStream()) {
				using (var streamWriter = new StreamWriter(memoryStream, Encoding.UTF8)) {
					var context = new GeneratorContext(streamWriter);
					var methodBodyCollection = new Collection<string> { method.Body };
					processSchemaGenerator.WriteMethod(context, method.Name, methodVisibility, method.IsOverride,
						method.ResultValueTypeName, method.Arguments.ToString(), false, "", methodBodyCollection);
					context.CloseOpenedTokens(0);
					// The writer is flushed before the stream is read, so buffered text reaches
					// the stream; the read happens inside the using blocks, before disposal.
					context.Writer.Flush();
					memoryStream.Flush();
					methodBody =  memoryStream.ToString(Encoding.UTF8);
				}
			}
			return methodBody;
		}

		#endregion

		#region Methods: Protected internal

		/// <summary>
		/// Each token is spliced out: its first incoming flow is redirected to the target of its
		/// first outgoing flow, and that outgoing flow and the token are removed. A -&gt; token
		/// -&gt; G becomes A -&gt; G. A token needs at least one incoming and one outgoing flow,
		/// since First throws on an empty sequence. Removal runs after the loop, so the enumerated
		/// set stays unchanged during it.
		/// </summary>
		protected internal virtual void RemoveProcessTokens(ProcessSchema processSchema) {
			var removingFlowElements = new ProcessSchemaFlowElementCollection(processSchema.FlowElements.Container);
			foreach (ProcessSchemaFlowElement flowElement in processSchema.GetFlowElements()) {
				if (!flowElement.IsToken) {
					continue;
				}
				var token = (ProcessSchemaToken)flowElement;
				ProcessSchemaSequenceFlow incomingSequenceFlow = token.Incomings.First();
				ProcessSchemaSequenceFlow outgoingSequenceFlow = token.Outgoings.First();
				incomingSequenceFlow.TargetRefUId = outgoingSequenceFlow.TargetRefUId;
				removingFlowElements.Add(outgoingSequenceFlow);
				removingFlowElements.Add(token);
			}
			processSchema.FlowElements.RemoveRange(removingFlowElements);
		}

		/// <summary>
		/// Gathers flow-element methods and builds the wrapper constructor body. It then adds
		/// either the generated wrapper methods or, when the schema has its own MethodsBody, that
		/// text as one raw item. The result is written as a class derived from ProcessModel, with
		/// private methods and a constructor taking the process.
		/// </summary>
		protected internal void WriteProcessMethodsWrapper(GeneratorContext context, ProcessSchema processSchema) {
			var processMethods = new Collection<MethodCollectionItem>();
			ProcessSchemaFlowElementCollection flowElements = processSchema.FlowElements;
			bool isCanUseFlowEngine = CommonProcessUtilities.GetCanUseFlowEngine(processSchema);
			GetProcessMethods(isCanUseFlowEngine, flowElements, processMethods);

			var processMethodWrapperConstructorBody = new Collection<string>();
			// The constructor body is built from the methods collected so far, so the items added
			// in the next branch do not contribute to it.
			AddProcessMethodsWrapperConstructorBody(processMethodWrapperConstructorBody, processMethods);
			if (StringUtilities.IsNullOrEmpty(processSchema.MethodsBody)) {
				AddProcessMethodsWrapperMethods(processMethods, processSchema);
			} else {
				var processMethod = new MethodCollectionItem(new Collection<string>() { processSchema.MethodsBody });
				processMethods.Add(processMethod);
			}
			// When there are no methods at all, no wrapper class is written.
			if (processMethods.Count == 0) {
				return;
			}
			string processMethodsWrapperTypeName = FlowSchemaGeneratorUtilities.GetClassNameProcessMethodsWrapper(processSchema);
			Collection<string> classDocumentationSection = GetExcludeDocumentationSection();
			WriteClassRegion(context, processMethodsWrapperTypeName, GeneratorTokenVisibility.Public);
			WriteClassName(context, processMethodsWrapperTypeName, "ProcessModel", false, false, string.Empty,
				string.Empty, GeneratorTokenVisibility.Public, classDocumentationSection);
			WriteConstructor(context, processMethodsWrapperTypeName, GeneratorTokenVisibility.Public, "Process process", true, "process",
				processMethodWrapperConstructorBody);
			WriteMethodCollection(context, GeneratorTokenVisibility.Private, processMethods, true);
		}

		/// <summary>
		/// Acts only when there is exactly one default flow. With several outgoing flows, the
		/// default action is wrapped in "if (!&lt;flag&gt;)", where the flag variable name is
		/// derived from the gateway name. A catch message or signal target is then activated rather
		/// than enqueued. With a single outgoing flow the target is enqueued unconditionally, with
		/// the current sender name.
		/// </summary>
		protected internal void WriteInclusiveGatewayDefSequenceFlowBehaviour(Collection<string> executedMethodBody,
				ProcessSchemaInclusiveGateway inclusiveGateway, Collection<ProcessSchemaSequenceFlow> defSequenceFlowes) {
			if (defSequenceFlowes.Count != 1) {
				return;
			}
			var targetFlowNode = defSequenceFlowes[0].TargetRef;
			var targetRefName = targetFlowNode.Name;
			string enqueueSequenceFlow = $"\t\t\t\te.Context.QueueTasksV2.Enqueue(" +
			$"new ProcessQueueElement(\"{targetRefName}\", e.Context.SenderName));";
			if (inclusiveGateway.Outgoings.Count > 1) {
				string conditionsEvulatedVariableName =
					GetInclusiveGatewayConditionsEvulatedVariableName(inclusiveGateway.Name);
				executedMethodBody.Add($"\t\t\tif (!{conditionsEvulatedVariableName}) {{");
				string bodyCommand =
					targetFlowNode is ProcessSchemaIntermediateCatchMessageEvent 
					|| targetFlowNode is ProcessSchemaIntermediateCatchSignalEvent
					? $"\t\t\t\tActivatedEventElements.Add(\"{targetRefName}\");" 
					: enqueueSequenceFlow;
				executedMethodBody.Add(bodyCommand);
				executedMethodBody.Add("\t\t\t} ");
				return;
			}
			executedMethodBody.Add(enqueueSequenceFlow);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// The flow-engine check here uses ProcessSchemaManager, while WriteProcessMethodsWrapper
		/// makes its own check through CommonProcessUtilities.
		/// </summary>
		public override void WriteSchemaSourceInContext(SchemaCodeGeneratorResource<ProcessSchema> resource, GeneratorContext context,
				GeneratorTokenVisibility sourceVisibility) {
			ProcessSchema schema = resource.Item;
			bool canUseFlowEngine = ProcessSchemaManager.GetCanUseFlowEngine(UserConnection, schema);
			if (!canUseFlowEngine) {
				base.WriteSchemaSourceInContext(resource, context, sourceVisibility);
			}
			WriteProcessMethodsWrapper(context, schema);
			// The class body is skipped only when the flow engine is usable and the feature
			// setting is on; in every other case it is written.
			if (canUseFlowEngine && GlobalAppSettings.FeatureDoNotGenerateProcessSourceCode) {
				return;
			}
			WriteProcessClassBody(resource, context, sourceVisibility);
		}

		/// <summary>
		/// Splits the path on '.' and drops a leading GUID that equals the owner schema's UId. It
		/// then chooses a meta path by the number of remaining segments. For example,
		/// "&lt;ownerUId&gt;.&lt;paramUId&gt;" leaves one GUID segment and resolves as a parameter,
		/// with owner-schema and schema flags both "false".
		/// </summary>
		public string GetSchemaMetaPath(ProcessSchema processSchema, string path) {
			string[] mpElements = path.Split('.');

			var metaPathTemplates = ProcessSchemaParameter.MetaPathTemplates;

			var meatPaths = new List<string>();
			int startOffset = 0;
			if(StringUtilities.IsValidGuid(mpElements[0]) && processSchema.OwnerSchema != null) {
				if (new Guid(mpElements[0]).Equals(processSchema.OwnerSchema.UId)) {
					startOffset = 1;
				}
			}
			for (var i = startOffset; i < mpElements.Length; i++) {
				meatPaths.Add(mpElements[i]);
			}
			switch (meatPaths.Count) {
				case 0: {
					return string.Empty;
				}
				// One segment: "name;x" gives owner and schema "true" followed by "name". A GUID
				// resolves as a parameter of this schema. "Instance" gives owner "true" and schema
				// "false". Anything else yields an empty string.
				case 1: { 
					string[] schemaPath = meatPaths[0].Split(';');
					if(schemaPath.Length == 2) {
						return StringUtilities.ConcatIfNotEmpty(new[] {
							string.Format(metaPathTemplates[nameof(MetaPathElement.OwnerSchema)], "true"),
							string.Format(metaPathTemplates[nameof(MetaPathElement.Schema)], "true"),
							schemaPath[0]
						}, ".");
					}
					if (StringUtilities.IsValidGuid(meatPaths[0])) {
						return StringUtilities.ConcatIfNotEmpty(new[] {
							string.Format(metaPathTemplates[nameof(MetaPathElement.OwnerSchema)], "false"),
							string.Format(metaPathTemplates[nameof(MetaPathElement.Schema)], "false"),
							GetParameterMetaPath(processSchema, meatPaths[0], string.Empty, metaPathTemplates)
						}, ".");
					}
					if (meatPaths[0].Equals("Instance")) {
						return StringUtilities.ConcatIfNotEmpty(new[] {
							string.Format(metaPathTemplates[nameof(MetaPathElement.OwnerSchema)], "true"),
							string.Format(metaPathTemplates[nameof(MetaPathElement.Schema)], "false")
						}, ".");
					}
					return string.Empty;
				}
				// Three segments must all be GUIDs. The middle one is resolved as a parameter of
				// the element named by the first, and the third fills the entity-column template.
				case 3: {
					bool isValidMetaPath = StringUtilities.IsValidGuid(meatPaths[0])
						&& StringUtilities.IsValidGuid(meatPaths[1])
						&& StringUtilities.IsValidGuid(meatPaths[2]);
					if (isValidMetaPath) {
						return StringUtilities.ConcatIfNotEmpty(new[] {
							string.Format(metaPathTemplates[nameof(MetaPathElement.OwnerSchema)], "false"),
							string.Format(metaPathTemplates[nameof(MetaPathElement.Schema)], "false"),
							GetParameterMetaPath(processSchema, meatPaths[1], meatPaths[0], metaPathTemplates),
							string.Format(metaPathTemplates[nameof(MetaPathElement.EntityColumn)], meatPaths[2])
						}, ".");
					}
					return string.Empty;
				}
				// Two or four or more segments land here. The first remaining segment must parse
				// as a GUID; owner is "true" only if it equals this schema's UId. The element is
				// the second-to-last segment, and the last segment decides the schema flag and the
				// value part.
				default: {
					bool metaPathRelatesToCurrentSchema = new Guid(meatPaths[0]).Equals(processSchema.UId);
					string ownerSchemaMetaPathElement = string.Format(metaPathTemplates[nameof(MetaPathElement.OwnerSchema)],
						metaPathRelatesToCurrentSchema ? "true" : "false");
					string elementMetaPathElement = meatPaths[meatPaths.Count - 2];
					string schemaMetaPathElement;
					string valueMetaPathElement;
					string valueRawMetaPathElement = meatPaths[meatPaths.Count - 1];
					// A GUID value is looked up first as a schema-level parameter, then as a
					// parameter of the element when that gives nothing.
					if (StringUtilities.IsValidGuid(valueRawMetaPathElement)) {
						schemaMetaPathElement = string.Format(metaPathTemplates[nameof(MetaPathElement.Schema)], "false");
						valueMetaPathElement = GetParameterMetaPath(processSchema, valueRawMetaPathElement, string.Empty,
							metaPathTemplates);
						if (string.IsNullOrEmpty(valueMetaPathElement)) {
							valueMetaPathElement = GetParameterMetaPath(processSchema, valueRawMetaPathElement, elementMetaPathElement,
								metaPathTemplates);
						}
					} else {
						string[] schemaPath = valueRawMetaPathElement.Split(';');
						// "name;x" sets schema "true" and appends "name" after the element
						// template. "Schema" also sets schema "true" and yields only the element.
						// "Instance" yields only the element with schema "false". Any other text
						// is appended after the element with schema "false".
						if(schemaPath.Length == 2) {
							schemaMetaPathElement = string.Format(metaPathTemplates[nameof(MetaPathElement.Schema)], "true");
							valueMetaPathElement = StringUtilities.ConcatIfNotEmpty(new[] {
								string.Format(metaPathTemplates[nameof(MetaPathElement.Element)], elementMetaPathElement) , schemaPath[0]
							}, ".");
						} else {
							schemaMetaPathElement = string.Format(metaPathTemplates[nameof(MetaPathElement.Schema)],
								valueRawMetaPathElement.Equals(nameof(MetaPathElement.Schema)) ? "true" : "false");
							if(valueRawMetaPathElement.Equals(nameof(MetaPathElement.Instance))) {
								valueMetaPathElement = string.Format(metaPathTemplates[nameof(MetaPathElement.Element)],
									elementMetaPathElement);
							} else if (valueRawMetaPathElement.Equals(nameof(MetaPathElement.Schema))) {
								valueMetaPathElement = string.Format(metaPathTemplates[nameof(MetaPathElement.Element)],
									elementMetaPathElement);
							} else {
								valueMetaPathElement = StringUtilities.ConcatIfNotEmpty(new[] {
									string.Format(metaPathTemplates[nameof(MetaPathElement.Element)], elementMetaPathElement),
									valueRawMetaPathElement
								}, ".");
							}
						}
					}						
					return StringUtilities.ConcatIfNotEmpty(new[] { 
						ownerSchemaMetaPathElement,
						schemaMetaPathElement, 
						valueMetaPathElement
					}, ".");
				}
			}
		}

		#endregion
	}

	#endregion

}
