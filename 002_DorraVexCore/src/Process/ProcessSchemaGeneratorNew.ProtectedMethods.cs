/*
 * Generates C# source text for process schemas, either by appending generated lines to string
 * collections or by writing classes straight into a GeneratorContext. WriteSchemaClassBody writes
 * the class in a fixed order: constructors, then the protected methods gathered by several
 * writers, then the public CreateProcess, Clone and GetParentRealUIds methods. Each flow-node
 * property writer follows the same path. It builds constructor argument strings and extends them
 * with parameter initializers. It turns them into a constructor body and writes a nested
 * FlowElement class whose name becomes the property type. It then adds a lazily created property
 * backed by a field. Nested classes opened with WriteClassRegion and WriteClassName are closed by
 * CloseOpenedTokens(2), so every opened class must be closed before the next one is written.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.CodeDom;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Configuration;
	using global::Common.Logging;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	public partial class ProcessSchemaGeneratorNew : SchemaCodeGenerator<ProcessSchema>
	{
		#region Methods: Private

		/// <summary>
		/// Flow elements are processed before parameters, so flow-element case lines come before
		/// parameter case lines. The header lines are inserted at positions 0, 1 and 2 and a
		/// closing brace is appended, which places every case line inside the switch on
		/// reader.CurrentName. Only the apply-metadata body gets this wrapper; the
		/// write-property-values body is left as the fill calls produced it.
		/// </summary>
		protected void WriteReadAndWritePropertiesDataMethodBodies(Collection<string> applyMetaDataMethodBody,
				Collection<string> writePropertyValuesMethodBody, ProcessSchema schema) {
			FillApplyMetaDataAndWritePropertyValuesMethodBody(applyMetaDataMethodBody, writePropertyValuesMethodBody,
				schema.FlowElements);
			FillApplyMetaDataAndWritePropertyValuesMethodBody(applyMetaDataMethodBody, writePropertyValuesMethodBody,
				schema.Parameters);
			// If nothing was produced, the apply body stays empty instead of becoming a switch
			// with no cases and a base call.
			if (applyMetaDataMethodBody.Count == 0) {
				return;
			}
			applyMetaDataMethodBody.Insert(0, "base.ApplyPropertiesDataValues(reader);");
			applyMetaDataMethodBody.Insert(1, "bool hasValueToRead = reader.HasValue();");
			applyMetaDataMethodBody.Insert(2, "switch (reader.CurrentName) {");
			applyMetaDataMethodBody.Add("}");
		}

		/// <summary>
		/// Returns true for inherited elements, for anything that is not a flow node, for event
		/// sub-processes and for start signal, start message and start timer events. A
		/// non-inherited flow node of any other kind returns false.
		/// </summary>
		private bool ShouldSkipPrepareStartMethodBody(ProcessSchemaFlowElement item) {
			bool isStartFlowNode = item is ProcessSchemaStartSignalEvent || item is ProcessSchemaStartMessageEvent ||
								   item is ProcessSchemaStartTimerEvent;
			return item.IsInherited ||
				   !(item is ProcessSchemaFlowNode) ||
				   (item is ProcessSchemaEventSubProcess) ||
				   (isStartFlowNode);
		}

		private void ConvertToCodeCaptionPropertyValueMacros(StringBuilder code, string propertyName, string value) {
			// Only the Caption property is rewritten, and only when process remindings are
			// enabled. StringBuilder.Replace swaps every occurrence of value in the code, not just
			// the first, for the caption parameter macro.
			if (propertyName == "Caption" && GlobalAppSettings.UseProcessRemindings) {
				string captionParameterValueMacros =
					FlowSchemaGeneratorUtilities.GetSchemaParameterValueMacros(
						BaseProcessSchema.CaptionParameterUId);
				code.Replace(value, captionParameterValueMacros);
			}
		}

		/// <summary>
		/// Writes a nested class for a web-service node and adds a public property of that class,
		/// backed by a field named "_" plus the ToLowerCamelCase form of the node name.
		/// </summary>
		private void WriteProcessWebServiceProperties(GeneratorContext context,
				Collection<CodeGenerator.PropertyCollectionItem> publicProperties,
				ProcessSchemaWebService flowNode) {
			string propertyName = flowNode.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);

			// The service UId is emitted as a Guid constructed from the UId's string form, and the
			// method name as a string literal. Timeout is concatenated with its default string
			// conversion.
			string serviceSchemaUIdConstructorArgument = "ServiceSchemaUId = new Guid(\"" + flowNode.ServiceSchemaUId + "\")";
			string methodNameConstructorArgument = "MethodName = \"" + flowNode.MethodName + "\"";
			var constructorArguments = new Collection<string> {
				serviceSchemaUIdConstructorArgument,
				methodNameConstructorArgument,
				"Timeout = " + flowNode.Timeout
			};

			// Parameter initializers are appended after the three fixed arguments, so they follow
			// ServiceSchemaUId, MethodName and Timeout in the generated body.
			GenerateProcessActivityParameterInitializer(flowNode.ProcessSchema, flowNode.Parameters, constructorArguments);

			Collection<string> flowNodeBody = GenerateProcessActivityConstructorBody(flowNode, fieldName,
				constructorArguments);

			// The nested class is written into context at this point. For a node that is not
			// parametrized, the plain "ProcessWebService" type name comes back instead.
			string propertyType = WriteFlowNodePropertyType(context, flowNode, flowNodeBody, "ProcessWebService");

			// The doubled braces in the format string become literal braces. For example, field
			// "_a" and type "AFlowElement" give "return _a ?? ((_a) = new
			// AFlowElement(UserConnection, this) { ExecutedEventHandler = OnExecuted });", which
			// creates the element on first access and reuses it afterwards.
			var propertyBody = new Collection<string> { string.Format(
					"return {0} ?? " +
					"(({0}) = new {1}(UserConnection, this) {{ ExecutedEventHandler = OnExecuted }});",
					fieldName, propertyType)};
			var fieldItem = new CodeGenerator.FieldToken(fieldName, propertyType);
			var item = new CodeGenerator.PropertyCollectionItem(propertyName, propertyType, propertyBody, fieldItem);
			publicProperties.Add(item);
		}

		/// <summary>
		/// Walks the elements recursively and collects private methods into one shared list. "ST"
		/// always adds a script-task method, while "UT" adds one only when canUseFlowEngine is
		/// true. "ESP" recurses into the sub-process's own elements with the same flag and list,
		/// and every other name is ignored. Each cast requires the element to be of the matching
		/// type, otherwise an InvalidCastException is thrown.
		/// </summary>
		private void GetProcessMethods(bool canUseFlowEngine, IEnumerable<ProcessSchemaFlowElement> flowElements,
				Collection<CodeGenerator.MethodCollectionItem> privateMethods) {
			foreach (var element in flowElements) {
				switch (element.BpmnElementName) {
					case "ST":
						AddScriptTaskPrivateMethod(privateMethods, (ProcessSchemaScriptTask) element);
						break;
					case "UT":
						if (!canUseFlowEngine) {
							break;
						}
						AddActivityUserTaskPrivateMethod(privateMethods, (ProcessSchemaUserTask) element);
						break;
					case "ESP": {
						var eventSubProcess = (ProcessSchemaEventSubProcess) element;
						GetProcessMethods(canUseFlowEngine, eventSubProcess.FlowElements, privateMethods);
						break;
					}
				}
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Invalid element names take priority: the invalid-schema source is emitted and normal
		/// generation is skipped. A valid schema that reports no need for generation adds nothing
		/// to sourceCollection.
		/// </summary>
		protected override void GenerateSchemaSource(SchemaCodeGeneratorResource<ProcessSchema> resource,
				DorraVex.Core.Entities.EntityCollection sourceCollection, string sourceFileName = null) {
			ProcessSchema schema = resource.Item;
			List<string> notResolvedElements = schema.GetInvalidElementNames();
			if (CollectionUtilities.IsNotEmpty(notResolvedElements)) {
				GenerateInvalidSchemaSource(resource, sourceCollection, sourceFileName, notResolvedElements);
				return;
			}
			if (schema.GetNeedSourceCodeGeneration()) {
				base.GenerateSchemaSource(resource, sourceCollection, sourceFileName);
			}
		}

		/// <summary>
		/// The generated file always imports the System and DorraVex namespaces. Schemas in a
		/// standalone assembly package return before the two Newtonsoft.Json namespaces are added,
		/// so their generated code does not import them.
		/// </summary>
		protected override void SpecifyCommonUsingCollection(Collection<string> commonUsingCollection,
				ProcessSchema schema) {
			commonUsingCollection.Add("System");
			commonUsingCollection.Add("System.Collections.Generic");
			commonUsingCollection.Add("System.Collections.ObjectModel");
			commonUsingCollection.Add("System.Drawing");
			commonUsingCollection.Add("System.Globalization");
			commonUsingCollection.Add("System.Text");
			commonUsingCollection.Add("DorraVex.Common");
			commonUsingCollection.Add("DorraVex.Core");
			commonUsingCollection.Add("DorraVex.Core.Configuration");
			commonUsingCollection.Add("DorraVex.Core.DB");
			commonUsingCollection.Add("DorraVex.Core.Entities");
			commonUsingCollection.Add("DorraVex.Core.Process");
			commonUsingCollection.Add("DorraVex.Core.Process.Configuration");

			if (GetIsStandaloneAssemblyPackage(schema.PackageUId)) {
				return;
			}

			commonUsingCollection.Add("Newtonsoft.Json");
			commonUsingCollection.Add("Newtonsoft.Json.Linq");
		}

		protected override void WriteSchemaClassBody(GeneratorContext context,
				SchemaCodeGeneratorResource<ProcessSchema> resource, GeneratorTokenVisibility sourceVisibility) {
			ProcessSchema schema = resource.Item;
			// When the schema has no parent object, the parent is looked up by resource.ParentName
			// through the schema manager.
			ProcessSchema parentSchema =
				schema.ParentSchema ?? resource.Item.ProcessSchemaManager.GetInstanceByName(resource.ParentName);
			Collection<CodeGenerator.BaseMethodCollectionItem> publicConstructors = GetConstructorCollection(
				resource.SchemaName, schema.IsEmbedded);
			WriteConstructorCollection(context, resource.SchemaName, GeneratorTokenVisibility.Public,
				publicConstructors);
			// The calls below all append to the same protected collection, so the order of the
			// generated methods follows the order of these calls.
			var protectedMethodCollection = new Collection<CodeGenerator.MethodCollectionItem>();
			var publicMethodCollection = new Collection<CodeGenerator.MethodCollectionItem>();
			WriteSchemaInitializeMethods(resource, schema, protectedMethodCollection);
			WriteSchemaSequenceFlows(schema, protectedMethodCollection);
			WriteSchemaDataAssociations(schema, protectedMethodCollection);
			WriteSchemaFlowNodes(schema, protectedMethodCollection);
			AddSchemaClassMethods(schema, parentSchema, protectedMethodCollection);
			WriteMethodCollection(context, GeneratorTokenVisibility.Protected, protectedMethodCollection);
			// Embedded schemas get no CreateProcess factory. Clone calls the copy constructor that
			// takes the schema type as "source", which GetConstructorCollection always generates.
			if (!schema.IsEmbedded) {
				publicMethodCollection.Add(new CodeGenerator.MethodCollectionItem("CreateProcess", true, "Process",
					"UserConnection userConnection", false, string.Empty,
					new Collection<string> { "return new " + resource.Name + "(userConnection);" }));
			}
			publicMethodCollection.Add(new CodeGenerator.MethodCollectionItem("Clone", true, "object", string.Empty,
				false, string.Empty, new Collection<string> { "return new " + resource.SchemaName + "(this);" }));
			AddGetParentRealUIdsMethod(publicMethodCollection, schema.RealUId);
			WriteMethodCollection(context, GeneratorTokenVisibility.Public, publicMethodCollection);
		}

		/// <summary>
		/// When the schema carries precompiled method text, it is added as one raw item to the
		/// public collection and base method generation is skipped. Otherwise the base class
		/// generates the methods as usual.
		/// </summary>
		protected override void AddSchemaMethods(ProcessSchema schema, ProcessSchema parentSchema,
				Collection<CodeGenerator.MethodCollectionItem> protectedMethodCollection,
				Collection<CodeGenerator.MethodCollectionItem> publicMethodCollection) {
			if (StringUtilities.IsNullOrEmpty(schema.CompiledMethodsBody)) {
				base.AddSchemaMethods(schema, parentSchema, protectedMethodCollection, publicMethodCollection);
				return;
			}
			var partialMethod = new CodeGenerator.MethodCollectionItem(new Collection<string>{schema.CompiledMethodsBody});
			publicMethodCollection.Add(partialMethod);
		}

		protected override void AddSchemaMethod(Collection<CodeGenerator.MethodCollectionItem> protectedMethodCollection,
				Collection<CodeGenerator.MethodCollectionItem> publicMethodCollection, SchemaMethod method) {
			// Methods flagged for the flow-engine script version are not emitted by this
			// generator.
			if (method.UseFlowEngineScriptVersion) {
				return;
			}
			base.AddSchemaMethod(protectedMethodCollection, publicMethodCollection, method);
		}

		protected virtual void GenerateThrowEventMethodBody(ProcessSchemaStartMessageEvent startMessageEvent,
				Collection<string> throwEventMethodBody) {
			// Adds only a case label indented by two tabs, built from the message name; no body or
			// break is written here.
			throwEventMethodBody.Add("\t\tcase \"" + startMessageEvent.Message + "\":");
		}

		/// <summary>
		/// Always returns two constructors. The first takes the schema manager, plus the owner
		/// schema for embedded schemas. The second is a copy constructor taking the schema type.
		/// Both forward their arguments to the base constructor.
		/// </summary>
		protected virtual Collection<CodeGenerator.BaseMethodCollectionItem> GetConstructorCollection(
				string schemaName, bool isEmbedded) {
			var publicConstructors = new Collection<CodeGenerator.BaseMethodCollectionItem>();
			if (isEmbedded) {
				publicConstructors.Add(new CodeGenerator.BaseMethodCollectionItem(
					"ProcessSchemaManager processSchemaManager, ProcessBasedSchema ownerSchema",
					true, "processSchemaManager, ownerSchema"));
			} else {
				publicConstructors.Add(new CodeGenerator.BaseMethodCollectionItem("ProcessSchemaManager processSchemaManager",
					true, "processSchemaManager"));
			}
			publicConstructors.Add(new CodeGenerator.BaseMethodCollectionItem(schemaName + " source", true, "source"));
			return publicConstructors;
		}

		protected virtual void WriteProcessIntermediateCatchSignalEventProperties(GeneratorContext context,
				Collection<CodeGenerator.PropertyCollectionItem> publicProperties,
				ProcessSchemaIntermediateCatchSignalEvent intermediateCatchSignalEvent) {
			string propertyType = "ProcessIntermediateCatchSignalEvent";
			string propertyName = intermediateCatchSignalEvent.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			// This changes the schema element itself, so the flag stays set on the model after
			// generation.
			intermediateCatchSignalEvent.SerializeToDB = true;
			var entityChangedColumns = string.Empty;
			// When there are no changed columns, an empty string is passed to GenerateValue;
			// otherwise the columns are serialized to unindented JSON with the shared process
			// serializer settings.
			if (intermediateCatchSignalEvent.EntityChangedColumns != null) {
				entityChangedColumns = JsonConvert.SerializeObject(
					intermediateCatchSignalEvent.EntityChangedColumns,
					Formatting.None, CommonProcessUtilities.JsonSerializerSettings);
			}
			// Boolean flags go through invariant ToString and then ToLower to become C# literals,
			// so True becomes "true". EntitySignal is emitted as a member of the EntityChangeType
			// enum.
			var constructorArguments = new Collection<string> {
				"Message = \"" + intermediateCatchSignalEvent.Message + "\"",
				"WaitingRandomSignal = " + intermediateCatchSignalEvent.WaitingRandomSignal
					.ToString(CultureInfo.InvariantCulture).ToLower(),
				"WaitingEntitySignal = " + intermediateCatchSignalEvent.WaitingEntitySignal
					.ToString(CultureInfo.InvariantCulture).ToLower(),
				string.Format("EntitySchemaUId = {0}",
					GeneratorUtilities.GenerateValue(intermediateCatchSignalEvent.EntitySchemaUId)),
				"EntitySignal = EntityChangeType." + intermediateCatchSignalEvent.EntitySignal,
				"HasEntityColumnChange = " + intermediateCatchSignalEvent.HasEntityColumnChange
					.ToString(CultureInfo.InvariantCulture).ToLower(),
				"HasEntityFilters = " + intermediateCatchSignalEvent.HasEntityFilters
					.ToString(CultureInfo.InvariantCulture).ToLower(),
				"EntityChangedColumns = " + GeneratorUtilities.GenerateValue(entityChangedColumns),
				"EntityFilters = " + GeneratorUtilities.GenerateValue(intermediateCatchSignalEvent.EntityFilters)
			};
			GenerateProcessActivityParameterInitializer(intermediateCatchSignalEvent.ProcessSchema,
				intermediateCatchSignalEvent.Parameters, constructorArguments);
			Collection<string> flowNodeBody = GenerateProcessActivityConstructorBody(intermediateCatchSignalEvent,
				fieldName, constructorArguments);
			propertyType = WriteFlowNodePropertyType(context, intermediateCatchSignalEvent, flowNodeBody, propertyType);
			Collection<string> propertyBody = new Collection<string> { string.Format(
				"return {0} ?? (({0}) = new {1}(UserConnection, this) {{ ExecutedEventHandler = OnExecuted }});",
				fieldName, propertyType)};
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, propertyType, propertyBody,
				new CodeGenerator.FieldToken(fieldName, propertyType)));
		}

		/// <summary>
		/// Exact type comparison means only these four gateway classes are skipped, not types
		/// derived from them. For any other source node, the executed body enqueues the next node
		/// by name with the current sender. When isActivityConditionalFlow is true, a brace is also
		/// appended to close the block opened for the conditional flow.
		/// </summary>
		protected virtual void PrepareNextIntermediateCatchSignalEvent(ProcessSchemaFlowNode flowNode,
				ProcessSchemaIntermediateCatchSignalEvent nextFlowNode, Collection<string> executedMethodBody,
				bool isActivityConditionalFlow) {
			if (
					flowNode.GetType() == typeof(ProcessSchemaParallelGateway) ||
					flowNode.GetType() == typeof(ProcessSchemaExclusiveGateway) ||
					flowNode.GetType() == typeof(ProcessSchemaInclusiveGateway) ||
					flowNode.GetType() == typeof(ProcessSchemaEventBasedGateway)) {
				return;
			}
			executedMethodBody.Add("\t\t\te.Context.QueueTasksV2.Enqueue(" +
									"new ProcessQueueElement(\"" + nextFlowNode.Name + "\", e.Context.SenderName));");
			if (isActivityConditionalFlow) {
				executedMethodBody.Add("\t\t\t}");
			}
		}

		/// <summary>
		/// Emits the same lines as PrepareNextIntermediateCatchSignalEvent, under the same gateway
		/// and conditional-flow rules, for timer events.
		/// </summary>
		protected virtual void PrepareNextIntermediateCatchTimerEvent(ProcessSchemaFlowNode flowNode,
				ProcessSchemaIntermediateCatchTimerEvent nextFlowNode, Collection<string> executedMethodBody,
				bool isActivityConditionalFlow) {
			if (
					flowNode.GetType() == typeof(ProcessSchemaParallelGateway) ||
					flowNode.GetType() == typeof(ProcessSchemaExclusiveGateway) ||
					flowNode.GetType() == typeof(ProcessSchemaInclusiveGateway) ||
					flowNode.GetType() == typeof(ProcessSchemaEventBasedGateway)) {
				return;
			}
			executedMethodBody.Add("\t\t\te.Context.QueueTasksV2.Enqueue(" +
									"new ProcessQueueElement(\"" + nextFlowNode.Name + "\", e.Context.SenderName));");
			if (isActivityConditionalFlow) {
				executedMethodBody.Add("\t\t\t}");
			}
		}

		protected virtual void PrepareUserTaskActivity(ProcessSchema schema, ProcessSchemaUserTask userTask, 
				Collection<string> processQueueMethodBody, Collection<string> executedMethodBody) {
			// SenderName is set before Execute so the context names this task while it runs.
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", userTask.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", userTask.Name));
			PrepareExclusiveGatewayMergingBehaviour(userTask, executedMethodBody);
		}

		/// <summary>
		/// The queue body executes the end event like any other node, and the executed body then
		/// completes the process.
		/// </summary>
		protected virtual void PrepareEndEventActivity(ProcessSchema schema, ProcessSchemaFlowNode flowNode, 
				Collection<string> processQueueMethodBody, Collection<string> executedMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context);", flowNode.Name));
			executedMethodBody.Add("\t\t\tCompleteProcess();");
		}

		/// <summary>
		/// Builds the object-initializer form: a lazily assigned field followed by comma-terminated
		/// member lines and "});". Type and name default to the element's runtime class name and
		/// its Name when they are null or empty.
		/// </summary>
		protected Collection<string> GenerateProcessActivityObjectInitializer(ProcessSchemaFlowNode processActivity,
				string fieldName, string typeName, Collection<string> advancedProperties = null, string type = null,
				string name = null) {
			string tpe = type;
			string nme = name;
			if (string.IsNullOrEmpty(tpe)) {
				tpe = processActivity.GetType().Name;
			}
			if (string.IsNullOrEmpty(nme)) {
				nme = processActivity.Name;
			}
			// SerializeToDB is true only when both flags are true. Schema true with node true
			// gives true. Both false gives false even though the flags are equal. Schema false
			// with node true gives false.
			bool serializeToDb = processActivity.ProcessSchema.SerializeToDB ==
								  processActivity.SerializeToDB && processActivity.SerializeToDB;
			var body = new Collection<string> {
				string.Format("return {0} ?? ({0} = new {1}(UserConnection) {{", fieldName, typeName),
				"\tUId = Guid.NewGuid(),",
				"\tOwner = this,",
				"\tType = \"" + tpe + "\",",
				"\tName = \"" + nme + "\",",
				"\tSerializeToDB = " + (serializeToDb ? "true," : "false,"),
				"\tIsLogging = " + (processActivity.IsLogging ? "true," : "false,"),
				"\tSchemaElementUId = " + GeneratorUtilities.GenerateValue(processActivity.UId) + ",",
				"\tCreatedInSchemaUId = InternalSchemaUId,",
				"\tExecutedEventHandler = OnExecuted,"
			};
			if (advancedProperties != null) {
				foreach (string property in advancedProperties) {
					if (!string.IsNullOrEmpty(property)) {
						// Empty entries are dropped, and a comma is added only when one is
						// missing. No tab is added here, unlike in
						// GenerateFlowElementObjectInitializer.
						string propertyInitializer = (property.EndsWith(",") ? property : property + ",");
						body.Add(propertyInitializer);
					}
				}
			}
			body.Add("});");
			return body;
		}

		/// <summary>
		/// Builds statements for the body of the nested class constructor that
		/// WriteFlowNodePropertyType writes. They refer to that constructor's "process" parameter,
		/// so the owner and its InternalSchemaUId come from the passed process.
		/// </summary>
		protected Collection<string> GenerateProcessActivityConstructorBody(ProcessSchemaFlowNode processActivity,
				string fieldName, Collection<string> advancedProperties = null, string type = null, 
				string name = null, string laneName = null) {
			string tpe = type;
			string nme = name;
			if (string.IsNullOrEmpty(tpe)) {
				tpe = processActivity.GetType().Name;
			}
			if (string.IsNullOrEmpty(nme)) {
				nme = processActivity.Name;
			}
			var body = new Collection<string> {
				"UId = Guid.NewGuid();",
				"Owner = process;",
				"Type = \"" + tpe + "\";",
				"Name = \"" + nme + "\";",
				"IsLogging = " + (processActivity.IsLogging ? "true;" : "false;"),
				"SchemaElementUId = " + GeneratorUtilities.GenerateValue(processActivity.UId) + ";",
				"CreatedInSchemaUId = process.InternalSchemaUId;"
			};
			// The lane assignment is written only when a lane name is given, for example "Lane1"
			// gives "ProcessLane = process.Lane1;".
			if (!string.IsNullOrEmpty(laneName)) {
				body.Add("ProcessLane = process." + laneName + ";");
			}
			// Uses the same both-true rule as the object initializer. Otherwise no SerializeToDB
			// line is written and the generated class keeps its default.
			if (processActivity.ProcessSchema.SerializeToDB == processActivity.SerializeToDB 
					&& processActivity.SerializeToDB) {
				body.Add("SerializeToDB = true;");
			}
			if (advancedProperties != null) {
				foreach (string property in advancedProperties) {
					if (!string.IsNullOrEmpty(property)) {
						// A semicolon is always appended, so callers pass arguments without one:
						// "Timeout = 30" becomes "Timeout = 30;". Empty entries are skipped.
						body.Add(property + ";");
					}
				}
			}
			return body;
		}

		/// <summary>
		/// Unlike the activity constructor body, advanced properties are copied as given with no
		/// semicolon added, so each entry must already be a complete statement.
		/// </summary>
		protected Collection<string> GenerateProcessLaneConstructorBody(ProcessSchemaLane lane, 
				Collection<string> advancedProperties) {
			var constructorBody = new Collection<string> {
							"Owner = process;",
							String.Format("IsUsedParentUserContexts = {0};", lane.IsUsedParentUserContexts ? "true" : "false")
						};
			if (advancedProperties == null || advancedProperties.Count == 0)
			{
				return constructorBody;
			}
			foreach (string property in advancedProperties) {
				if (!string.IsNullOrEmpty(property)) {
					constructorBody.Add(property);
				}
			}
			return constructorBody;
		}

		/// <summary>
		/// Differs from GenerateProcessActivityObjectInitializer in three ways. The constructor
		/// arguments are supplied by the caller, and null yields "new T()". No SerializeToDB line
		/// is written. IsLogging appears only for flow nodes whose flag is set.
		/// </summary>
		protected Collection<string> GenerateFlowElementObjectInitializer(ProcessSchemaFlowElement flowElement,
				string fieldName, string typeName, Collection<string> advancedProperties = null, string type = null,
				string name = null, string constructorArguments = null) {
			string tpe = type;
			string nme = name;
			string cnsArguments = constructorArguments ?? string.Empty;
			if (string.IsNullOrEmpty(tpe)) {
				tpe = flowElement.GetType().Name;
			}
			if (string.IsNullOrEmpty(nme)) {
				nme = flowElement.Name;
			}
			var body = new Collection<string> {
				string.Format("return {0} ?? ({0} = new {1}({2}) {{",
					fieldName, typeName, cnsArguments),
				"\tUId = Guid.NewGuid(),",
				"\tOwner = this,",
				"\tType = \"" + tpe + "\",",
				"\tName = \"" + nme + "\",",
				"\tSchemaElementUId = " + GeneratorUtilities.GenerateValue(flowElement.UId) + ",",
				"\tCreatedInSchemaUId = InternalSchemaUId,",
				"\tExecutedEventHandler = OnExecuted,"
			};
			var baseFlowNode = flowElement as ProcessSchemaFlowNode;
			if (baseFlowNode != null && baseFlowNode.IsLogging) {
				body.Add("\tIsLogging = true,");
			}
			if (advancedProperties != null) {
				foreach (string property in advancedProperties) {
					if (!string.IsNullOrEmpty(property)) {
						// Advanced entries get a leading tab and, if missing, a trailing comma, so
						// they line up with the fixed members.
						string propertyInitializer = "\t" + (property.EndsWith(",") ? property : property + ",");
						body.Add(propertyInitializer);
					}
				}
			}
			body.Add("});");
			return body;
		}

		/// <summary>
		/// The task runs with a companion delegate whose name is the node name plus "Execute". For
		/// example, node "Script1" gives "result = Script1.Execute(context, Script1Execute);".
		/// </summary>
		protected virtual void PrepareScriptTaskActivity(ProcessSchema schema, ProcessSchemaFlowNode flowNode, 
				Collection<string> processQueueMethodBody, Collection<string> executedMethodBody) {
			processQueueMethodBody.Add(string.Format("\t\tcontext.SenderName = \"{0}\";", flowNode.Name));
			processQueueMethodBody.Add(string.Format("\t\tresult = {0}.Execute(context, {0}Execute);", flowNode.Name));
		}

		/// <summary>
		/// Returns parentClassName without writing anything when the element is not parametrized,
		/// has no parameters, or has BpmnElementName "FT" or "ICS". Otherwise it writes a class
		/// named Name plus "FlowElement" that derives from parentClassName. That class holds only
		/// parameter properties, with no constructor or fields, and its name is returned.
		/// </summary>
		protected virtual string WriteFlowElementPropertyType(GeneratorContext context,
				ProcessSchemaBaseElement baseElement, string parentClassName = "ProcessFlowElement") {
			string propertyType = baseElement.Name + "FlowElement";
			if (!(baseElement is IParametrizedProcessSchemaElement)) {
				return parentClassName;
			}
			var parametrized = baseElement as IParametrizedProcessSchemaElement;
			if (parametrized.Parameters.Count == 0 ||
					baseElement.BpmnElementName == "FT" ||
					baseElement.BpmnElementName == "ICS") {
				return parentClassName;
			}
			WriteClassRegion(context, propertyType, GeneratorTokenVisibility.Private);
			WriteClassName(context, propertyType, parentClassName, false, false, string.Empty, string.Empty,
				GeneratorTokenVisibility.Public, GetExcludeDocumentationSection());
			var parameterProperties = new Collection<CodeGenerator.PropertyCollectionItem>();
			foreach (ProcessSchemaParameter parameter in parametrized.Parameters) {
				WriteProcessParameterProperties(parameterProperties, parameter, parametrized);
			}
			WritePropertyCollection(context, GeneratorTokenVisibility.Public, parameterProperties);
			context.CloseOpenedTokens(2);
			return propertyType;
		}

		protected virtual string GetFlowNodeProcessSchemaName(ProcessSchemaBaseElement flowNode) {
			return ProcessGenerator.GetFlowNodeSchemaName(flowNode);
		}

		/// <summary>
		/// Writes a class for every parametrized node, even one with no parameters. Its constructor
		/// takes a UserConnection and the process class named by GetFlowNodeProcessSchemaName,
		/// passes userConnection to the base and runs the supplied body. A node that is not
		/// parametrized writes nothing and returns parentClassName.
		/// </summary>
		protected virtual string WriteFlowNodePropertyType(GeneratorContext context, ProcessSchemaFlowNode flowNode, 
				Collection<string> flowNodePropertyTypeConstructorBody, string parentClassName = "ProcessFlowElement",
				Collection<CodeGenerator.MethodCollectionItem> publicMethods = null) {
			string propertyType = flowNode.Name + "FlowElement";
			var parametrizedFlowNode = flowNode as IParametrizedProcessSchemaElement;
			if (parametrizedFlowNode == null) {
				return parentClassName;
			}
			WriteClassRegion(context, propertyType, GeneratorTokenVisibility.Private);
			WriteClassName(context, propertyType, parentClassName, false, false, string.Empty, string.Empty,
				GeneratorTokenVisibility.Public, GetExcludeDocumentationSection());
			string flowNodeProcessSchemaName = GetFlowNodeProcessSchemaName(flowNode);
			WriteRegion(context, RegionTokenType.Constructors, GeneratorTokenVisibility.Public);
			WriteConstructor(context, propertyType, GeneratorTokenVisibility.Public,
				"UserConnection userConnection, " + flowNodeProcessSchemaName + " process", true, "userConnection",
				flowNodePropertyTypeConstructorBody);
			var parameterFields = new Collection<CodeGenerator.FieldCollectionItem>();
			var parameterProperties = new Collection<CodeGenerator.PropertyCollectionItem>();
			foreach (ProcessSchemaParameter parameter in parametrizedFlowNode.Parameters) {
				WriteProcessParameterFields(context, parameterFields, parameter);
				WriteProcessParameterProperties(parameterProperties, parameter, parametrizedFlowNode);
			}
			// Parameter fields are written with internal visibility, and only when at least one
			// was produced.
			if (parameterFields.Count > 0) {
				WriteFieldCollection(context, GeneratorTokenVisibility.Internal, parameterFields);
			}
			WritePropertyCollection(context, GeneratorTokenVisibility.Public, parameterProperties);
			var protectedMethodCollection = new Collection<CodeGenerator.MethodCollectionItem>();
			ProcessGenerator.WriteMethodAssign(protectedMethodCollection, propertyType, parametrizedFlowNode);
			if (publicMethods != null && publicMethods.Count > 0) {
				WriteMethodCollection(context, GeneratorTokenVisibility.Public, publicMethods);
			}
			var userTask = flowNode as ProcessSchemaUserTask;
			if (userTask != null) {
				ProcessUserTaskSchema userTaskSchema = userTask.Schema;
				// A user task whose schema enables custom event handlers gets an
				// AfterActivitySaveScriptExecute method whose body is the task's after-save script
				// text, added as is.
				if (userTaskSchema != null && userTaskSchema.EnableCustomEventHandlers) {
					var item = new CodeGenerator.MethodCollectionItem(
						"AfterActivitySaveScriptExecute", true, "void", "Entity activity", false, "Entity activity",
						new Collection<string> {userTask.AfterActivitySaveScript});
					protectedMethodCollection.Add(item);
				}
			}
			// The protected method section is written only if WriteMethodAssign or the user-task
			// branch added items.
			if (protectedMethodCollection.Count != 0) {
				WriteMethodCollection(context, GeneratorTokenVisibility.Protected, protectedMethodCollection);
			}
			context.CloseOpenedTokens(2);
			return propertyType;
		}

		/// <summary>
		/// Always writes a lane class named "Process" plus the lane name, deriving from
		/// parentClassName. Its constructor takes the same UserConnection and process pair as
		/// flow-node classes and runs the given body, for example one from
		/// GenerateProcessLaneConstructorBody. Public methods are written only when some are
		/// provided.
		/// </summary>
		protected virtual string WriteLanePropertyType(GeneratorContext context, ProcessSchemaLane lane,
				Collection<string> constructorBody, string parentClassName,
				Collection<CodeGenerator.MethodCollectionItem> publicMethods = null) {
			string propertyType = "Process" + lane.Name;
			WriteClassRegion(context, propertyType, GeneratorTokenVisibility.Private);
			WriteClassName(context, propertyType, parentClassName, false, false, string.Empty, string.Empty,
				GeneratorTokenVisibility.Public, GetExcludeDocumentationSection());
			string processSchemaName = GetFlowNodeProcessSchemaName(lane);
			WriteConstructor(context, propertyType, GeneratorTokenVisibility.Public,
				"UserConnection userConnection, " + processSchemaName + " process",
				true, "userConnection", constructorBody);

			var propertyItems = new Collection<CodeGenerator.PropertyCollectionItem>();
			WritePropertyCollection(context, GeneratorTokenVisibility.Public, propertyItems);
			if (publicMethods != null && publicMethods.Count > 0) {
				WriteMethodCollection(context, GeneratorTokenVisibility.Public, publicMethods);
			}
			context.CloseOpenedTokens(2);
			return propertyType;
		}

		#endregion
	}
}
