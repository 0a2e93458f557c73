/*
 * Turns a process schema's elements into C# source text for a generated schema class.
 * WriteSchemaFlowNodes walks the lane sets, artifacts and flow elements in that order, skips
 * inherited items, and sends each one to a writer picked by its type. Most writers add a protected
 * factory method to the shared protectedMethods collection. Each such method builds the element
 * with an object initializer from GeneratorUtilities.GenerateProperties, may call
 * Initialize{Name}Parameters, and returns the element. Decisional gateways are written as public
 * properties instead, and the two initializer builders return text that callers put inside larger
 * initializers.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Common;

	#endregion

	public partial class ProcessSchemaGeneratorNew : SchemaCodeGenerator<ProcessSchema>
	{
		#region Methods: Private

		/// <summary>
		/// Adds a public property for a decisional gateway. It builds argument lines for
		/// GenerateFlowElementObjectInitializer: a localized Question lookup keyed by the
		/// question's resource item name, IsDecisionRequired as a C# bool literal, the
		/// BranchingMode and DecisionMode enum member names qualified by type name, and an empty
		/// ShowUserDecisionDialog lambda. Each argument starts with a tab. The Question argument
		/// breaks onto a new line indented by levelTabs plus three tabs.
		/// </summary>
		private void WriteProcessDecisionalGateway(Collection<PropertyCollectionItem> publicProperties,
			ProcessSchemaDecisionalGateway gateway, string levelTabs) {
			Collection<string> argList = new Collection<string>();
			var questionSegment = new StringBuilder("\tQuestion = GetLocalizableString(Schema.GetResourceManagerName()");
			questionSegment.Append(",");
			questionSegment.Append("\n");
			questionSegment.Append(levelTabs);
			questionSegment.Append("\t\t\t\"");
			questionSegment.Append(gateway.Question.ResourceItemName);
			questionSegment.Append("\")");
			argList.Add(questionSegment.ToString());
			var isDecisionRequiredSegment = new StringBuilder("\tIsDecisionRequired = ");
			// bool.ToString gives "True" or "False", so the text is lowered to make a valid C#
			// literal.
			isDecisionRequiredSegment.Append(gateway.IsDecisionRequired.ToString(CultureInfo.InvariantCulture).ToLower());
			argList.Add(isDecisionRequiredSegment.ToString());
			var branchingModeSegment = new StringBuilder("\tBranchingMode = GatewayBranchingMode.");
			branchingModeSegment.Append(Enum.GetName(gateway.BranchingMode.GetType(), gateway.BranchingMode));
			argList.Add(branchingModeSegment.ToString());
			var decisionModeSegment = new StringBuilder("\tDecisionMode = GetewayDecisionSelectionMode.");
			decisionModeSegment.Append(Enum.GetName(gateway.DecisionMode.GetType(), gateway.DecisionMode));
			argList.Add(decisionModeSegment.ToString());
			argList.Add("\tShowUserDecisionDialog = (processId, gatewayName) => {}");
			// Every "Schema" in the runtime type name is removed; a runtime type named
			// ProcessSchemaDecisionalGateway becomes ProcessDecisionalGateway, which serves as
			// both the property type and the field type.
			var gatewayMetaClassName = gateway.GetType().Name.Replace("Schema", String.Empty);
			// The backing field name is an underscore plus the lower camel case form of the
			// gateway name.
			var gatewayObjectName = "_" + gateway.Name.ToLowerCamelCase();
			// The last three arguments are passed as null; only the argument list customizes this
			// initializer.
			Collection<string> methodBody = GenerateFlowElementObjectInitializer(gateway, gatewayObjectName,
				gatewayMetaClassName, argList, null, null, null);
			
			// The property takes the gateway's own name and is backed by the field token built
			// from the same field name and type as the initializer.
			var decisionGateWayPropertyInfo = new PropertyCollectionItem(gateway.Name, gatewayMetaClassName, methodBody,
				new FieldToken(gatewayObjectName, gatewayMetaClassName));
			publicProperties.Add(decisionGateWayPropertyInfo);
		}

		/// <summary>
		/// Returns "\t{propertyName} = new BranchingDecisionCollection() {" with one nested
		/// BranchingDecision initializer per decision, in collection order, then the closing brace.
		/// Decisions sit three tabs past levelTabs and their members four. An empty collection
		/// gives just the opening line, a newline, and the closing brace. The capacity of 256
		/// characters per decision plus one is only a sizing hint and does not limit the output.
		/// </summary>
		protected string CreateBranchingDecisionPropertyInitializer(ICollection<BranchingDecision> decisions,
			string propertyName, string levelTabs) {
			var sb = new StringBuilder(256 * (decisions.Count + 1));
			sb.Append("\t");
			sb.Append(propertyName);
			sb.Append(" = new BranchingDecisionCollection() {");
			foreach (BranchingDecision decision in decisions) {
				// A comma is needed only between decisions. Before the first one the buffer ends
				// with the collection's "{", so nothing is added. Before each later one it ends
				// with the previous decision's "}", so a comma follows it. Two decisions therefore
				// give "...}," then the second "new BranchingDecision() {".
				if (sb[sb.Length - 1] == '}') {
					sb.Append(",");
				}
				sb.Append("\n");
				sb.Append(levelTabs);
				sb.Append("\t\t\tnew BranchingDecision() {");
				sb.Append("\n");
				sb.Append(levelTabs);
				sb.Append("\t\t\t\tUId = ");
				// UId is turned into code text by GeneratorUtilities.GenerateValue, not quoted
				// here like Name.
				sb.Append(GeneratorUtilities.GenerateValue(decision.UId));
				sb.Append(",\n");
				sb.Append(levelTabs);
				sb.Append("\t\t\t\tName = \"");
				sb.Append(decision.Name);
				sb.Append("\"");
				// Caption is written only when it has a value, as a localized string lookup by
				// resource item name; otherwise the generated object keeps its default caption.
				if (decision.Caption.HasValue) {
					sb.Append(",\n");
					sb.Append(levelTabs);
					sb.Append("\t\t\t\tCaption = GetLocalizableString(Schema.GetResourceManagerName(),");
					sb.Append("\n");
					sb.Append(levelTabs);
					sb.Append("\t\t\t\t\t\"");
					sb.Append(decision.Caption.ResourceItemName);
					sb.Append("\")");
				}
				// DefChecked is written only when true, so the text here is always "true"; false
				// is left to the initializer's default.
				if (decision.DefChecked) {
					sb.Append(",\n");
					sb.Append(levelTabs);
					sb.Append("\t\t\t\tDefChecked = ");
					sb.Append(decision.DefChecked.ToString(CultureInfo.InvariantCulture).ToLower());
				}
				// Closes the current decision on its own line at the same indentation as its "new
				// BranchingDecision()" line.
				sb.Append("\n");
				sb.Append(levelTabs);
				sb.Append("\t\t\t}");
			}
			// The collection's closing brace sits two tabs past levelTabs, one level outside the
			// decisions.
			sb.Append("\n");
			sb.Append(levelTabs);
			sb.Append("\t\t}");
			return sb.ToString();
		}

		/// <summary>
		/// Builds the selected-results initializer for a conditional flow with
		/// GenerateProcessActivitiesSelectedResultsInitializer. It hands GetItemsString a newline
		/// plus two tabs plus levelTabs, which matches the indentation the other builders here use.
		/// </summary>
		protected string CreateSelectedResultsPropertyInitializer(ProcessSchemaConditionalFlow conditionalFlow,
			string levelTabs) {
			var processActivitySelectedResultsInitializer =
				GenerateProcessActivitiesSelectedResultsInitializer(conditionalFlow);
			return processActivitySelectedResultsInitializer.GetItemsString("\n\t\t" + levelTabs);
		}

		/// <summary>
		/// Runs three passes in a fixed order: lane sets with their lanes, then artifacts, then
		/// flow elements. Each writer appends to protectedMethods, so the generated methods come
		/// out in that order. Only non-inherited lane sets, artifacts and flow elements are
		/// written. Several branches set ParentSchema on the element before writing it, so the
		/// schema model is changed while code is generated.
		/// </summary>
		private void WriteSchemaFlowNodes(ProcessSchema schema, Collection<MethodCollectionItem> protectedMethods) {
			foreach (ProcessSchemaLaneSet laneSet in schema.LaneSets) {
				if (!laneSet.IsInherited) {
					laneSet.ParentSchema = schema.ParentSchema;
					WriteSchemaContainer(laneSet, protectedMethods);
					// Lanes of a non-inherited lane set are all written, whatever their own
					// IsInherited flag says, and their ParentSchema is not reassigned here.
					foreach (ProcessSchemaLane lane in laneSet.Lanes) {
						WriteSchemaContainer(lane, protectedMethods);
					}
				}
			}
			foreach (ProcessSchemaArtifact artifact in schema.Artifacts) {
				if (!artifact.IsInherited) {
					// Associations, text annotations and groups have their own writers and keep
					// their ParentSchema. Any other artifact is written as a generic container
					// after its ParentSchema is reassigned.
					if (artifact is ProcessSchemaAssociation) {
						WriteSchemaAssociation(artifact, protectedMethods);
					} else if (artifact is ProcessSchemaTextAnnotation) {
						WriteSchemaTextAnnotation(artifact, protectedMethods);
					} else {
						var schemaGroup = artifact as ProcessSchemaGroup;
						if (schemaGroup != null) {
							WriteSchemaGroup(schemaGroup, protectedMethods);
						} else {
							artifact.ParentSchema = schema.ParentSchema;
							WriteSchemaContainer(artifact, protectedMethods);
						}
					}
				}
			}
			// Only flow nodes are handled. Other flow elements from GetFlowElements produce
			// nothing in this pass, and neither do decisional gateways, which are written by
			// WriteProcessDecisionalGateway.
			foreach (ProcessSchemaFlowElement flowElement in schema.GetFlowElements()) {
				if (!flowElement.IsInherited) {
					var flowNodeElement = flowElement as ProcessSchemaFlowNode;
					if (flowNodeElement != null) {
						var type = flowNodeElement.GetType();
						// ParentSchema is reassigned for every non-inherited flow node, including
						// nodes whose type matches no branch below.
						flowNodeElement.ParentSchema = schema.ParentSchema;
						// Each branch is a separate if and compares the exact runtime type, so a
						// subclass of a listed type matches none of these branches and produces no
						// method.
						if (type == typeof(ProcessSchemaDataObject)) {
							var schemaDataObject = flowNodeElement as ProcessSchemaDataObject;
							WriteSchemaDataObject(protectedMethods, schemaDataObject);
						}
						// Script tasks are matched with an "as" cast rather than an exact type
						// check, so any type derived from ProcessSchemaScriptTask is also written
						// here.
						var schemaScriptTask = flowElement as ProcessSchemaScriptTask;
						if (schemaScriptTask != null) {
							WriteSchemaScriptTask(protectedMethods, schemaScriptTask);
						}
						if (type == typeof(ProcessSchemaUserTask)) {
							var schemaUserTask = flowNodeElement as ProcessSchemaUserTask;
							WriteSchemaUserTask(protectedMethods, schemaUserTask);
						}
						if (type == typeof(ProcessSchemaWebService)) {
							var schemaWebService = flowNodeElement as ProcessSchemaWebService;
							WriteSchemaWebService(protectedMethods, schemaWebService);
						}
						// Subprocesses and event subprocesses are written as containers, but only
						// after the SerializeToDB check, which can throw and stop generation
						// partway through.
						if (type == typeof(ProcessSchemaSubProcess) || type == typeof(ProcessSchemaEventSubProcess)) {
							var schemaSubProcess = flowNodeElement as ProcessSchemaSubProcess;
							CheckSerializeToDbProperty(schemaSubProcess);
							WriteSchemaContainer(schemaSubProcess, protectedMethods);
						}
						if (type == typeof(ProcessSchemaStartEvent)) {
							var schemaStartEvent = flowNodeElement as ProcessSchemaStartEvent;
							WriteSchemaStartEvent(protectedMethods, schemaStartEvent);
						}
						if (type == typeof(ProcessSchemaStartMessageEvent)) {
							var schemaStartMessageEvent = flowNodeElement as ProcessSchemaStartMessageEvent;
							WriteSchemaStartMessageEvent(protectedMethods, schemaStartMessageEvent);
						}
						if (type == typeof(ProcessSchemaStartSignalEvent)) {
							var schemaStartSignalEvent = flowNodeElement as ProcessSchemaStartSignalEvent;
							WriteSchemaStartSignalEvent(protectedMethods, schemaStartSignalEvent);
						}
						if (type == typeof(ProcessSchemaStartTimerEvent)) {
							var schemaStartTimerEvent = flowNodeElement as ProcessSchemaStartTimerEvent;
							WriteSchemaStartTimerEvent(protectedMethods, schemaStartTimerEvent);
						}
						if (type == typeof(ProcessSchemaIntermediateThrowMessageEvent)) {
							var schemaIntermediateThrowMessageEvent = flowNodeElement as
								ProcessSchemaIntermediateThrowMessageEvent;
							WriteSchemaIntermediateThrowMessageEvent(protectedMethods, schemaIntermediateThrowMessageEvent);
						}
						if (type == typeof(ProcessSchemaIntermediateThrowSignalEvent)) {
							var schemaIntermediateThrowSignalEvent = flowNodeElement as
								ProcessSchemaIntermediateThrowSignalEvent;
							WriteSchemaIntermediateThrowSignalEvent(protectedMethods, schemaIntermediateThrowSignalEvent);
						}
						if (type == typeof(ProcessSchemaIntermediateCatchMessageEvent)) {
							var schemaIntermediateCatchMessageEvent = flowNodeElement as ProcessSchemaIntermediateCatchMessageEvent;
							WriteSchemaIntermediateCatchMessageEvent(protectedMethods, schemaIntermediateCatchMessageEvent);
						}
						if (type == typeof(ProcessSchemaIntermediateCatchSignalEvent)) {
							var schemaIntermediateCatchMessageEvent = flowNodeElement as ProcessSchemaIntermediateCatchSignalEvent;
							WriteSchemaIntermediateCatchSignalEvent(protectedMethods, schemaIntermediateCatchMessageEvent);
						}
						if (type == typeof(ProcessSchemaIntermediateCatchTimerEvent)) {
							var schemaIntermediateCatchMessageEvent = flowNodeElement as ProcessSchemaIntermediateCatchTimerEvent;
							WriteSchemaIntermediateCatchTimerEvent(protectedMethods, schemaIntermediateCatchMessageEvent);
						}
						if (type == typeof(ProcessSchemaEndEvent)) {
							var schemaEndEvent = flowNodeElement as ProcessSchemaEndEvent;
							WriteSchemaEndEvent(protectedMethods, schemaEndEvent);
						}
						if (type == typeof(ProcessSchemaTerminateEvent)) {
							var schemaTerminateEvent = flowNodeElement as ProcessSchemaTerminateEvent;
							WriteSchemaTerminateEvent(protectedMethods, schemaTerminateEvent);
						}
						if (type == typeof(ProcessSchemaParallelGateway)) {
							var gateway = flowNodeElement as ProcessSchemaParallelGateway;
							WriteSchemaParallelGateway(protectedMethods, gateway);
						}
						if (type == typeof(ProcessSchemaExclusiveGateway)) {
							var gateway = flowNodeElement as ProcessSchemaExclusiveGateway;
							WriteSchemaExclusiveGateway(protectedMethods, gateway);
						}
						if (type == typeof(ProcessSchemaInclusiveGateway)) {
							var gateway = flowNodeElement as ProcessSchemaInclusiveGateway;
							WriteSchemaInclusiveGateway(protectedMethods, gateway);
						}
						if (type == typeof(ProcessSchemaEventBasedGateway)) {
							var gateway = flowNodeElement as ProcessSchemaEventBasedGateway;
							WriteSchemaEventBasedGateway(protectedMethods, gateway);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes "Create{Name}ParallelGateway", which returns a ProcessSchemaParallelGateway built
		/// with this schema as its constructor argument. For a gateway named Gate1 the method is
		/// CreateGate1ParallelGateway. ManagerItem, Manager and ContainerType are left out of the
		/// generated property list.
		/// </summary>
		private void WriteSchemaParallelGateway(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaParallelGateway gateway) {
			var methodBody = new Collection<string> {
				"ProcessSchemaParallelGateway gateway = new ProcessSchemaParallelGateway(this) {",
				"\t" + GeneratorUtilities.GenerateProperties(gateway, 4, GenerateExtendedTypeValue, new[] {
					"ManagerItem",
					"Manager",
					"ContainerType"
				}),
				"};",
				"return gateway;"
			};
			protectedMethods.Add(new MethodCollectionItem(string.Format("Create{0}ParallelGateway", gateway.Name),
				"ProcessSchemaParallelGateway", string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// Same shape as the parallel gateway writer, but Default is also left out of the generated
		/// properties for exclusive gateways.
		/// </summary>
		private void WriteSchemaExclusiveGateway(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaExclusiveGateway gateway) {
			var methodBody = new Collection<string> {
				"ProcessSchemaExclusiveGateway gateway = new ProcessSchemaExclusiveGateway(this) {",
				"\t" + GeneratorUtilities.GenerateProperties(gateway, 4, GenerateExtendedTypeValue, new[] {
					"ManagerItem",
					"Manager",
					"ContainerType",
					"Default"
				}),
				"};",
				"return gateway;"
			};
			protectedMethods.Add(new MethodCollectionItem(string.Format("Create{0}ExclusiveGateway", gateway.Name),
				"ProcessSchemaExclusiveGateway", string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// Same as the exclusive gateway writer, including leaving out Default, but builds a
		/// ProcessSchemaInclusiveGateway and names the method Create{Name}InclusiveGateway.
		/// </summary>
		private void WriteSchemaInclusiveGateway(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaInclusiveGateway gateway) {
			var methodBody = new Collection<string> {
				"ProcessSchemaInclusiveGateway gateway = new ProcessSchemaInclusiveGateway(this) {",
				"\t" + GeneratorUtilities.GenerateProperties(gateway, 4, GenerateExtendedTypeValue, new[] {
					"ManagerItem",
					"Manager",
					"ContainerType",
					"Default"
				}),
				"};",
				"return gateway;"
			};
			protectedMethods.Add(new MethodCollectionItem(string.Format("Create{0}InclusiveGateway", gateway.Name),
				"ProcessSchemaInclusiveGateway", string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// Same as the parallel gateway writer, with the same skipped properties, but for
		/// event-based gateways.
		/// </summary>
		private void WriteSchemaEventBasedGateway(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaEventBasedGateway gateway) {
			var methodBody = new Collection<string> {
				"ProcessSchemaEventBasedGateway gateway = new ProcessSchemaEventBasedGateway(this) {",
				"\t" + GeneratorUtilities.GenerateProperties(gateway, 4, GenerateExtendedTypeValue, new[] {
					"ManagerItem",
					"Manager",
					"ContainerType"
				}),
				"};",
				"return gateway;"
			};
			protectedMethods.Add(new MethodCollectionItem(string.Format("Create{0}EventBasedGateway", gateway.Name),
				"ProcessSchemaEventBasedGateway", string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// Throws InvalidObjectStateException, with a localized message and the activity name, when
		/// the activity is marked for database serialization but its owning process schema is not.
		/// Since it runs while the methods are being written, any methods already added stay in the
		/// collection when it throws.
		/// </summary>
		private void CheckSerializeToDbProperty(ProcessSchemaActivity processActivity) {
			ProcessSchema processSchema = processActivity.ProcessSchema;
			if (processActivity.SerializeToDB && (!processSchema.SerializeToDB)) {
				throw new InvalidObjectStateException(
					(string)new LocalizableString("DorraVex.Core", "ProcessSchemaActivity.Exception.InvalidSerializeToDBPropertyValue"),
					processActivity.Name);
			}
		}

		/// <summary>
		/// The SerializeToDB check runs before any text is built, so an invalid user task adds
		/// nothing. The after-save script goes through GetByteArrayStringForCodeGeneration and is
		/// set as ZipAfterActivitySaveScript after the generated properties. Both script properties
		/// are on the skip list so they are not written twice. Parameters are set only through the
		/// Initialize{Name}Parameters call.
		/// </summary>
		private void WriteSchemaUserTask(Collection<MethodCollectionItem> protectedMethods, ProcessSchemaUserTask userTask) {
            CheckSerializeToDbProperty(userTask);
            string fileData = GeneratorUtilities.GetByteArrayStringForCodeGeneration
                .Invoke(userTask.AfterActivitySaveScript);
            // Starts with a comma so the assignment continues the property list from
            // GenerateProperties. The line break uses \r\n, unlike the \n used by the branching
            // decision builder.
            string afterActivitySaveScriptAssign = "," + "\r\n\t\t\t" +
                "ZipAfterActivitySaveScript = " + fileData;
            var methodBodyToSkip = new [] {
                    "ParameterExpressions",
                    "ManagerItem",
                    "Manager",
                    "ContainerType",
                    "Parameters",
                    "ImageList",
                    "ImageName",
                    "AfterActivitySaveScript",
                    "ZipAfterActivitySaveScript",
                    "TaskSchemaManagerName",
                    "PerformerAssignmentOptions"
				};
			// The skip list also leaves out the image, task manager name and performer assignment
			// options properties from the generated initializer.
			string metaBody = GeneratorUtilities.GenerateProperties(userTask, 4, GenerateExtendedTypeValue, methodBodyToSkip);
			var methodBody = new Collection<string> {
				"ProcessSchemaUserTask schemaTask = new ProcessSchemaUserTask(this) {",
				"\t" + metaBody + afterActivitySaveScriptAssign + "\r\n\t\t\t};",
                userTask.Parameters.Count > 0 ? "Initialize" + userTask.Name + "Parameters(schemaTask);" : string.Empty,
                "return schemaTask;"
			};
			var method = new MethodCollectionItem("Create" + userTask.Name + "UserTask", "ProcessSchemaUserTask",
				string.Empty, false, string.Empty, methodBody);
			protectedMethods.Add(method);
		}

		/// <summary>
		/// Uses the script task's runtime type name for the declared type, the return type and the
		/// method name. The variable name is that name with its first "ProcessSchema".Length
		/// characters removed, so ProcessSchemaScriptTask gives the variable ScriptTask. For a task
		/// named Task1 the method is CreateTask1ScriptTask. A type name shorter than that prefix
		/// makes Remove throw ArgumentOutOfRangeException.
		/// </summary>
		private void WriteSchemaScriptTask(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaScriptTask scriptTask) {
			string fileData = GeneratorUtilities.GetByteArrayStringForCodeGeneration.Invoke(scriptTask.Body);
			string typeName = scriptTask.GetType().Name;
			string varName = typeName.Remove(0, "ProcessSchema".Length);
			// Body is skipped in the generated properties and written instead as ZipBody from
			// GetByteArrayStringForCodeGeneration, after a comma that continues the property list.
			string zipBodyAssign = "," + "\r\n\t\t\t\t" + "ZipBody = " + fileData;
			string[] methodBodyToSkip = new[] { "ManagerItem", "Manager", "Body", "ContainerType", "Parameters", "ZipBody" };
			string metaBody = GeneratorUtilities.GenerateProperties(scriptTask, 4, GenerateExtendedTypeValue, methodBodyToSkip);
			// The doubled brace in the format string is an escape and yields one literal "{" at
			// the end of the declaration line.
			var methodBody = new Collection<string> {
				string.Format("{0} {1} = new {0}(this) {{", typeName, varName),
				"\t" + metaBody + zipBodyAssign + "\r\n\t\t\t};",
				scriptTask.Parameters.Count > 0 ? "Initialize" + scriptTask.Name + "Parameters(" + varName + ");" : string.Empty,
				"return " + varName + ";"
			};
			var method = new MethodCollectionItem("Create" + scriptTask.Name + varName, false, typeName,
				string.Empty, false, string.Empty, methodBody);
			protectedMethods.Add(method);
		}

		/// <summary>
		/// The generated web service is built with a parameterless constructor, unlike the other
		/// elements here, which receive this. Parameters go through Initialize{Name}Parameters only
		/// when there are any.
		/// </summary>
		private void WriteSchemaWebService(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaWebService serviceTask) {
			var methodBody = new Collection<string> {
				"var webService = new ProcessSchemaWebService() {",
				"\t" + GeneratorUtilities.GenerateProperties(serviceTask, 4, GenerateExtendedTypeValue, new[] {
					"ManagerItem",
					"Manager",
					"ContainerType",
					"Parameters"
				}),
				"};",
                serviceTask.Parameters.Count > 0 ? string.Format("Initialize{0}Parameters(webService);", serviceTask.Name) : string.Empty,
				"return webService;"
			};
			protectedMethods.Add(new MethodCollectionItem("Create" + serviceTask.Name + "WebService",
				"ProcessSchemaWebService", string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// The return type comes from the start event's runtime type name, while the body always
		/// builds a ProcessSchemaStartEvent. The caller reaches this writer only when the type is
		/// exactly ProcessSchemaStartEvent, so the two match. Image properties are left out of the
		/// initializer.
		/// </summary>
		private void WriteSchemaStartEvent(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaStartEvent startEvent) {
			var methodBody = new Collection<string> {
				"ProcessSchemaStartEvent schemaStartEvent = new ProcessSchemaStartEvent(this) {",
				"\t" + GeneratorUtilities.GenerateProperties(startEvent, 4, GenerateExtendedTypeValue, new[] {
					"ManagerItem",
					"Manager",
					"ContainerType",
					"Parameters",
					"ImageList",
					"ImageName"
				}),
				"};",
                startEvent.Parameters.Count > 0 ? string.Format("Initialize{0}Parameters(schemaStartEvent);", startEvent.Name) : string.Empty,
				"return schemaStartEvent;"
			};
			protectedMethods.Add(new MethodCollectionItem(string.Format("Create{0}{1}", startEvent.Name, "StartEvent"),
				startEvent.GetType().Name, string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// Writes Create{Name}StartMessageEvent with the standard pattern: initializer, optional
		/// parameter initialization, return.
		/// </summary>
		private void WriteSchemaStartMessageEvent(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaStartMessageEvent messageStartEvent) {
			var methodBody = new Collection<string> {
				"ProcessSchemaStartMessageEvent schemaStartMessageEvent = new ProcessSchemaStartMessageEvent(this) {",
				"\t" + GeneratorUtilities.GenerateProperties(messageStartEvent, 4, GenerateExtendedTypeValue, new[] {
					"ManagerItem",
					"Manager",
					"ContainerType",
					"Parameters"
				}),
				"};",
                messageStartEvent.Parameters.Count > 0 ? string.Format("Initialize{0}Parameters(schemaStartMessageEvent);", messageStartEvent.Name) : string.Empty,
				"return schemaStartMessageEvent;"
			};
			protectedMethods.Add(new MethodCollectionItem(
				string.Format("Create{0}StartMessageEvent", messageStartEvent.Name), "ProcessSchemaStartMessageEvent",
				string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// The constructor gets this, plus true when the event is interrupting. The declaration,
		/// the opening brace and the property list are built as one body entry rather than separate
		/// lines. EntityFilters and EntityChangedColumns are left out of the property list.
		/// </summary>
		private void WriteSchemaStartSignalEvent(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaStartSignalEvent signalStartEvent) {
			string argumentItem = "this";
			if (signalStartEvent.IsInterrupting) {
				argumentItem = "this, true";
			}
			var methodBody = new Collection<string> {
				"ProcessSchemaStartSignalEvent schemaStartSignalEvent =" +
					" new ProcessSchemaStartSignalEvent(" + argumentItem + ") {" +
					"\t" + GeneratorUtilities.GenerateProperties(signalStartEvent, 4, GenerateExtendedTypeValue,
						new[] {
							"ManagerItem",
							"Manager",
							"ContainerType",
							"Parameters",
							"EntityFilters",
							"EntityChangedColumns"
						})
			};
			methodBody.Add("};");
			// Each changed column becomes its own EntityChangedColumns.Add call after the
			// initializer closes, in the order the columns are listed, with the column name quoted
			// as given.
			foreach (string entityChangedColumn in signalStartEvent.EntityChangedColumns) {
				methodBody.Add("schemaStartSignalEvent.EntityChangedColumns.Add(\"" + entityChangedColumn + "\");");
			}
			methodBody.Add(signalStartEvent.Parameters.Count > 0
                ? string.Format("Initialize{0}Parameters(schemaStartSignalEvent);", signalStartEvent.Name) : string.Empty);
			methodBody.Add("return schemaStartSignalEvent;");
			protectedMethods.Add(new MethodCollectionItem(
				string.Format("Create{0}StartSignalEvent", signalStartEvent.Name), "ProcessSchemaStartSignalEvent",
				string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// Returns the declaration of schemaStartTimerEvent with the given constructor argument
		/// text and the generated properties. It leaves the initializer open, so the caller must
		/// add the closing "};".
		/// </summary>
		private string GetStartTimerEventMetaBodyInit(string arguments, ProcessSchemaStartTimerEvent startTimerEvent) {
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("ProcessSchemaStartTimerEvent schemaStartTimerEvent = new ProcessSchemaStartTimerEvent(");
			stringBuilder.Append(arguments);
			stringBuilder.Append(") {\t");
			string metaBody = GeneratorUtilities.GenerateProperties(startTimerEvent, 4, GenerateExtendedTypeValue,
				new[] {
					"ManagerItem",
					"Manager",
					"ContainerType",
					"Parameters",
					"EntityFilters",
					"EntityChangedColumns"
				});
			stringBuilder.Append(metaBody);
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Builds the constructor argument text "this, new &lt;full name of
		/// ProcessSchemaStartTimerEventParameters&gt; { ... }". The parameters object gets
		/// IsInterrupting as a literal, CronExpression and the start, end and time zone values
		/// quoted from their default string forms, and the misfire instruction and expression type
		/// as enum members. Those enum members are qualified only by their short type names, so the
		/// generated file needs their namespaces in scope.
		/// </summary>
		private void WriteSchemaStartTimerEvent(Collection<MethodCollectionItem> protectedMethods, ProcessSchemaStartTimerEvent startTimerEvent) {
			StringBuilder stringBuilder = new StringBuilder();
			string proc = ", ";
			stringBuilder.Append("this").Append(proc);
			stringBuilder.Append("new " + typeof(ProcessSchemaStartTimerEventParameters).FullName + " {");
			string isInterrupting = startTimerEvent.IsInterrupting ? "true" : "false";
			stringBuilder.Append("IsInterrupting = " + isInterrupting).Append(proc);
			stringBuilder.Append("CronExpression = \"" + startTimerEvent.CronExpression + "\"").Append(proc);
			string instructionType = string.Format("{0}.{1}", typeof(TimerMisfireInstructionType).Name, startTimerEvent.MisfireInstruction);
			stringBuilder.Append("MisfireInstruction = " + instructionType).Append(proc);
			string expressionType = string.Format("{0}.{1}", typeof(StartTimerEventExpresionType).Name, startTimerEvent.ExpressionType);
			stringBuilder.Append("ExpressionType = " + expressionType).Append(proc);
			stringBuilder.Append("StartDateTime = \"" + startTimerEvent.StartDateTime + "\"").Append(proc);
			stringBuilder.Append("EndDateTime = \"" + startTimerEvent.EndDateTime + "\"").Append(proc);
			stringBuilder.Append("TimeZoneOffset = \"" + startTimerEvent.TimeZoneOffset + "\"").Append("}");
			string metaBodyInit = GetStartTimerEventMetaBodyInit(stringBuilder.ToString(), startTimerEvent);
			// Unlike the other event writers, no Initialize{Name}Parameters call is emitted for
			// timer start events.
			var methodBody = new Collection<string> {
				metaBodyInit,
				"};"
			};
			methodBody.Add("return schemaStartTimerEvent;");
			protectedMethods.Add(new MethodCollectionItem(string.Format("Create{0}StartTimerEvent", startTimerEvent.Name), "ProcessSchemaStartTimerEvent", string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// Writes Create{Name}IntermediateThrowMessageEvent with the standard initializer, optional
		/// parameter initialization and return.
		/// </summary>
		private void WriteSchemaIntermediateThrowMessageEvent(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaIntermediateThrowMessageEvent throwMessageEvent) {
			var methodBody = new Collection<string> {
				"ProcessSchemaIntermediateThrowMessageEvent schemaThrowMessageEvent" +
					" = new ProcessSchemaIntermediateThrowMessageEvent(this) {",
				"\t" + GeneratorUtilities.GenerateProperties(throwMessageEvent, 4, GenerateExtendedTypeValue, new[] {
					"ManagerItem",
					"Manager",
					"ContainerType",
					"Parameters"
				}),
				"};",
                throwMessageEvent.Parameters.Count > 0 ? string.Format("Initialize{0}Parameters(schemaThrowMessageEvent);", throwMessageEvent.Name) : string.Empty,
				"return schemaThrowMessageEvent;"
			};
			protectedMethods.Add(new MethodCollectionItem(
				string.Format("Create{0}IntermediateThrowMessageEvent", throwMessageEvent.Name),
				"ProcessSchemaIntermediateThrowMessageEvent", string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// Writes Create{Name}IntermediateThrowSignalEvent in the same way as the throw message
		/// event writer.
		/// </summary>
		private void WriteSchemaIntermediateThrowSignalEvent(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaIntermediateThrowSignalEvent throwSignalEvent) {
			var methodBody = new Collection<string> {
				"ProcessSchemaIntermediateThrowSignalEvent schemaThrowSignalEvent" +
					" = new ProcessSchemaIntermediateThrowSignalEvent(this) {",
				"\t" + GeneratorUtilities.GenerateProperties(throwSignalEvent, 4, GenerateExtendedTypeValue, new[] {
					"ManagerItem",
					"Manager",
					"ContainerType",
					"Parameters"
				}),
				"};",
                throwSignalEvent.Parameters.Count > 0 ? string.Format("Initialize{0}Parameters(schemaThrowSignalEvent);", throwSignalEvent.Name) : string.Empty,
				"return schemaThrowSignalEvent;"
			};
			protectedMethods.Add(new MethodCollectionItem(
				string.Format("Create{0}IntermediateThrowSignalEvent", throwSignalEvent.Name),
				"ProcessSchemaIntermediateThrowSignalEvent", string.Empty, false, string.Empty, methodBody));
		}

		#endregion
	}
}
