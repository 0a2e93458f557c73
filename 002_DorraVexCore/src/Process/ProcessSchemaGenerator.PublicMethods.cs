/*
 * Generates C# source for a process schema class and turns process metadata paths into C# property
 * access paths. WriteProcessCode fills string collections with the lines of each generated method
 * body, passing them to helper writers that add per-element code. It then wraps switch blocks
 * around the collected cases and writes the members into the context in a fixed order: private
 * properties, public properties, then private, protected and public methods. InsertProcessTokens
 * and RemoveProcessTokens bracket this work on the schema item. GetPropertyPathByMetaPath walks a
 * dot-separated metapath and carries the current element, parameter and owner type from segment to
 * segment.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Collections.ObjectModel;
	using System.Text.RegularExpressions;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Entities;
	using Ninject;

    /// <summary>
	/// Generator of managed source code of the process schema.
	/// </summary>
	public partial class ProcessSchemaGenerator : ProcessSchemaGeneratorNew
	{
	#region Fields: Private

		/// <summary>
		/// Matches a segment that ends in "[Name:Item]", where Name is word characters and Item is
		/// optional and has no colon; for "[Element:abc]" PropertyName is "Element" and Item is
		/// "abc".
		/// </summary>
		private static readonly Regex _regexPropertyNameParser = new Regex(@"\[(?<PropertyName>[\w]+):(?<Item>[^\:]+)?\]$");
        /// <summary>
        /// Lazily captures the text between "[#" and "#]", so "[#A#] and [#B#]" yields two matches,
        /// "A" and "B".
        /// </summary>
        private static readonly Regex _regexParameterMacros = new Regex(@"\[#(.+?)#]");
        private static readonly Regex _regexSysVariableMacros = new Regex(@"\[#SysVariable\.(.+?)#]");
        private static readonly Regex _regexSysSettingsMacros = new Regex(@"\[#SysSettings\.(.+?)#]");
        /// <summary>
        /// Both groups are lazy, so "[#Lookup.A.B.C#]" gives "A" as the first group and "B.C" as
        /// the second.
        /// </summary>
        private static readonly Regex _regexLookupValueMacros = new Regex(@"\[#Lookup\.(.+?)\.(.+?)#]");
        /// <summary>
        /// Matches a double-quoted literal with optional leading '@' characters, ending at the
        /// first quote not preceded by a backslash; at least one character must come before the
        /// closing quote.
        /// </summary>
        private static readonly Regex _regexConstString = new Regex("(@*\".*?[^\\\\]\")");

	#endregion

	#region Methods: Public

		/// <summary>
		/// Writes the source code for the process schema.
		/// </summary>
		/// <param name="context">Processing context.</param>
		/// <param name="resource">
		/// Process schema resource. Contains the process schema instance itself,
		/// that has yet to be generated and its parent schema class name.
		/// </param>
		/// <param name="sourceVisibility">Visibility of generated tokens.</param>
		public virtual void WriteProcessCode(GeneratorContext context,
				SchemaCodeGeneratorResource<ProcessSchema> resource, GeneratorTokenVisibility sourceVisibility) {
			var item = resource.Item;
			var initializeMetaPathParameterValues = new Collection<string>();
			// Each generated PrepareStart body begins by pointing the executing context at this
			// process.
			var prepareStartMethodBody = new Collection<string>{
				"context.Process = this;"
			};
			var processQueueMethodBody = new Collection<string>();
			var onExecutedMethodBody = new Collection<string>();
			// The generated ProcessQueue runs the base queue first and returns at once when no
			// tasks remain; per-task cases and the retry tail are appended further down.
			var processQueueMethodExpectedBody = new Collection<string>{
				"bool result = base.ProcessQueue(context);",
				"if (context.QueueTasks.Count == 0) {",
				"\treturn result;",
				"}"
			};
			var throwEventMethodBody = new Collection<string>();
			var initializeFlowElementsMethodBody = new Collection<string>();
			// Closes any open flow element information tokens before the class region and header
			// are written for public output.
			if(sourceVisibility == GeneratorTokenVisibility.Public) {
				context.CloseOpenedTokens(GeneratorTokenVisibility.ProcessSchemaFlowElementInformation);
			}
			WriteClassRegion(context, resource.Name, sourceVisibility);
			WriteClassName(context, resource.Name, resource.ParentFullName, resource.IsPartial, resource.IsGeneric, resource.GenericTypeParameter, resource.GenericConstraint,
				sourceVisibility, GetExcludeDocumentationSection());
			// The constructor body calls InitializeMetaPathParameterValues; the method itself is
			// added to processMethods later by AddInitializeMetaPathParameterValuesMethod.
			initializeMetaPathParameterValues.Add("InitializeMetaPathParameterValues();");
			var processProperties = new Collection<PropertyCollectionItem>();
			var processUserDefinedMethods = new Collection<MethodCollectionItem>();
			var flowElementsProcessCode = new Collection<string>();
			var processMethods = new Collection<MethodCollectionItem>();
			var privateMethods = new Collection<MethodCollectionItem>();
			// The generated InternalSchemaUId returns the owner schema UId as a literal; the
			// generated CompleteApplyingFlowElementsPropertiesData compares element origins
			// against it.
			var privateProperties = new Collection<PropertyCollectionItem>{
				new PropertyCollectionItem("InternalSchemaUId", "Guid", new Collection<string>{$"return {GeneratorUtilities.GenerateValue(GetOwnerSchemaUId(item))};" })
			};
			// Paired with RemoveProcessTokens at the end of the method.
			InsertProcessTokens(item);
			WriteProcessProperties(context, item, processProperties);
			// Runs before WriteConstructor, so any lines it adds to
			// initializeMetaPathParameterValues end up in the constructor body.
			PrepareStartMethodBody(resource, initializeMetaPathParameterValues, prepareStartMethodBody, processProperties);
			WriteConstructor(context, resource.Name, GeneratorTokenVisibility.Public, "UserConnection userConnection", true, "userConnection", initializeMetaPathParameterValues);
			WriteProcessUserDefinedMethods(item, processUserDefinedMethods);
			var switchCodePart = new Collection<string>();
			// One pass over the elements fills the queue cases, the OnExecuted cases, the
			// ThrowEvent cases and extra PrepareStart lines.
			WriteElementsProcessCode(item, switchCodePart, onExecutedMethodBody, throwEventMethodBody, prepareStartMethodBody);
			// The switch on message is emitted only when some element supplied cases; the base
			// ThrowEvent call is appended either way, after the switch.
			if(throwEventMethodBody.Count > 0) {
				throwEventMethodBody.Insert(0, "switch(message) {");
				throwEventMethodBody.Add("}");
			}
			throwEventMethodBody.Add("base.ThrowEvent(context, message);");
			if (IsEmbeddedProcessSchemaGenerator) {
				throwEventMethodBody.Add("ProcessQueue(context);");	
			} 
			// Cases are keyed by the sender name of the executed activity; with no cases the body
			// is empty unless the embedded generator adds the ProcessQueue call.
			if(onExecutedMethodBody.Count > 0) {
				onExecutedMethodBody.Insert(0, "switch (e.Context.SenderName) {");
				onExecutedMethodBody.Add("}");
			}
			if (IsEmbeddedProcessSchemaGenerator) { 
				onExecutedMethodBody.Add("ProcessQueue(e.Context);");
			}
			// Cases are chosen by the task at the head of the queue, peeked and not removed.
			if(switchCodePart.Count > 0) {
				processQueueMethodExpectedBody.Add("switch (context.QueueTasks.Peek()) {");
				processQueueMethodExpectedBody.AddRange(switchCodePart);
				processQueueMethodExpectedBody.Add("}");
			}
			// When the base call returns false and tasks are still queued, the generated method
			// calls itself again.
			processQueueMethodExpectedBody.Add("if (!result && context.QueueTasks.Count > 0) {");
			processQueueMethodExpectedBody.Add("\tProcessQueue(context);");
			processQueueMethodExpectedBody.Add("}");
			processQueueMethodExpectedBody.Add("return result;");
			// Schema methods are added only for a non-partial resource.
			if(!resource.IsPartial) {
				AddSchemaMethods(item, item.ParentSchema, processMethods, processUserDefinedMethods);
			}
			processMethods.Add(new MethodCollectionItem("PrepareStart", true, String.Empty, "ProcessExecutingContext context", true, "context", prepareStartMethodBody));
			if (IsEmbeddedProcessSchemaGenerator) { 
				processMethods.Add(new MethodCollectionItem("ProcessQueue", true, "bool", "ProcessExecutingContext context", false, String.Empty, processQueueMethodExpectedBody));
			}
			// The generated override assigns OnExecuted as the ExecutedEventHandler of every flow
			// element item whose CreatedInSchemaUId equals this schema's InternalSchemaUId.
			if (GlobalAppSettings.FeatureGenerateEmbeddedProcessSerializationCode) { 
				var completeApplyingFlowElementsPropertiesDataMethodBody = new Collection<string> {
					"base.CompleteApplyingFlowElementsPropertiesData();",
					"foreach (var item in FlowElements) {",
					"\tforeach (var itemValue in item.Value) {",
					"\t\tif (Guid.Equals(itemValue.CreatedInSchemaUId, InternalSchemaUId)) {",
					"\t\t\titemValue.ExecutedEventHandler = OnExecuted;",
					"\t\t}",
					"\t}",
					"}"
				};
				processMethods.Add(new MethodCollectionItem("CompleteApplyingFlowElementsPropertiesData", true, String.Empty, String.Empty, false, String.Empty,
					completeApplyingFlowElementsPropertiesDataMethodBody));
			}
			// Localizable strings join processProperties before that collection is written on the
			// following lines.
			AddSchemaLocalizableStringsAsProperties(item, processProperties);
			WritePropertyCollection(context, GeneratorTokenVisibility.Private, privateProperties);
			WritePropertyCollection(context, GeneratorTokenVisibility.Public, processProperties);
			AddInitializeMetaPathParameterValuesMethod(item, processMethods);
			// Only non-inherited flow nodes are registered; a node named UserTask1 produces
			// "FlowElements[UserTask1.SchemaElementUId] = new Collection<ProcessFlowElement> {
			// UserTask1 };", where the doubled braces in the interpolated string become single
			// braces.
			foreach (var flowElement in item.GetFlowElements()) {
				var flowNode = flowElement as ProcessSchemaFlowNode;
				if (flowNode == null || flowNode.IsInherited) {
					continue;
				}
				initializeFlowElementsMethodBody.Add($"FlowElements[{flowNode.Name}.SchemaElementUId] = new Collection<ProcessFlowElement> {{ {flowNode.Name} }};");
			}
			privateMethods.Add(new MethodCollectionItem("InitializeFlowElements", 
				false, 
				String.Empty,
				false,
				String.Empty,
				initializeFlowElementsMethodBody
			));
			// Gets the event-handler signature that CompleteApplyingFlowElementsPropertiesData
			// relies on when it assigns OnExecuted.
			privateMethods.Add(new MethodCollectionItem("OnExecuted", 
				false, 
				String.Empty, 
				"object sender, ProcessActivityAfterEventArgs e", 
				false, 
				String.Empty,
				onExecutedMethodBody
			));
			WriteConditionalFlowExpressionExecuteMethods(item, privateMethods);
			WriteProcessExecutionContextItemMethods(item, privateMethods);
			// ThrowEvent is added only after its body has been wrapped and completed above.
			processUserDefinedMethods.Add(new MethodCollectionItem("ThrowEvent", 
				true, 
				String.Empty, 
				"ProcessExecutingContext context, string message", 
				false, 
				String.Empty,
				throwEventMethodBody
			));
			// The three bodies are assigned and used only inside the feature block below.
			Collection<string> writePropertiesDataValuesMethodBody, applyPropertiesDataValuesMethodBody, cloneShallowMethodBody;
			if (GlobalAppSettings.FeatureGenerateEmbeddedProcessSerializationCode) { 
				writePropertiesDataValuesMethodBody = new Collection<string>();
				applyPropertiesDataValuesMethodBody = new Collection<string>();
				cloneShallowMethodBody = new Collection<string>();
				WriteReadAndWritePropertiesDataMethodBodies(applyPropertiesDataValuesMethodBody,
					writePropertiesDataValuesMethodBody, item);
				WriteCloneShallowMethodBody(item, cloneShallowMethodBody);
				processUserDefinedMethods.Add(new MethodCollectionItem("WritePropertiesData", 
					true, 
					String.Empty, 
					"DataWriter writer, bool writeFlowElements = true",
					false, 
					String.Empty,
					writePropertiesDataValuesMethodBody
				));
				// ApplyPropertiesDataValues is emitted only when it has lines, whereas
				// WritePropertiesData and CloneShallow are emitted whenever the feature is on.
				if(applyPropertiesDataValuesMethodBody.Count > 0) {
					processMethods.Add(new MethodCollectionItem("ApplyPropertiesDataValues", 
						true, 
						String.Empty, 
						"DataReader reader",
						false, 
						String.Empty,
						applyPropertiesDataValuesMethodBody
					));
				}
				processUserDefinedMethods.Add(new MethodCollectionItem("CloneShallow",
					true,
					"object",
					String.Empty,
					false,
					String.Empty,
					cloneShallowMethodBody
				));
			}
			// Members are written in this order: private, then protected, then public.
			WriteMethodCollection(context, GeneratorTokenVisibility.Private, privateMethods);
			WriteMethodCollection(context, GeneratorTokenVisibility.Protected, processMethods);
			WriteMethodCollection(context, GeneratorTokenVisibility.Public, processUserDefinedMethods);
			RemoveProcessTokens(item);
		}

		/// <summary>
		/// Returns a property path based on the meta path of the property.
		/// </summary>
		/// <param name="parameter">The parameter in whose context the path is generated.</param>
		/// <param name="propertyMetaPath">The metadata path to the property.</param>
		/// <param name="getDisplayPropertyPath">
		/// A value that determines whether to construct a path based on the name of the parameter.
		/// This can be the Caption or the Name.
		/// </param>
		/// <param name="addProcessPropertyPath">A flag that determines whether
		/// to add a prefix with the name of the process (Process) in the path to the property.</param>
		/// <exception cref="MetaPathNullOrEmptyException">
		/// The meta path to the property is not set. You need to set it for this parameter.
		/// </exception>
		/// <exception cref="InvalidTypeCastException">
		/// Failed to convert object value of type type to target type typeTo.
		/// </exception>
		public virtual string GetPropertyPathByMetaPath(ProcessSchemaParameter parameter, string propertyMetaPath, bool getDisplayPropertyPath = false, bool addProcessPropertyPath = true) {
			// The exception carries the parameter caption and the name of the flow element that
			// contains the parameter.
			if (string.IsNullOrEmpty(propertyMetaPath)) {
				throw new MetaPathNullOrEmptyException(parameter.Caption.ToString(), parameter.ProcessSchema.FlowElements.GetByUId(parameter.ContainerUId).Name);
			}
			char[] delimiters = new char[] { '.' };
			ProcessSchema ownerSchema = parameter.ProcessSchema;
			// Each part is either a bracketed token such as "[Element:uid]" or a plain meta
			// property name of the current owner type.
			string[] metaPathByParts = propertyMetaPath.Split(delimiters);
			ProcessSchemaBaseElement processSchemaBaseElement = null;
			ProcessSchemaParameter processSchemaParameter = null;
			Type propertyOwnerType = null;
			StringBuilder propertyPath = new StringBuilder();
			for (int j = 0; j < metaPathByParts.Length; j++) {
				string pathPart = metaPathByParts[j];
				var match = RegexPropertyNameParser.Match(pathPart);
				if (match.Success) {
					string propertyName = match.Groups["PropertyName"].Value;
					string itemPart = match.Groups["Item"].Value;
					// Every bracketed part resets the owner type to the schema's type; only an
					// Element part replaces it with the element's type.
					propertyOwnerType = ownerSchema.GetType();
					if (string.Equals(propertyName, "IsSchema")) {
						// When we build a metapath, we don't put a "[IsSchema:False]" in it. 
						// For example "[Element:529ad5e0-a95d-490d-b9c1-ecf4437d6c24]Parameter:[Parameter:c9ada592-89b8-7328-99ed-a62d929fc603]UserTask12_Comment".
						// We set "[IsSchema:True]" if the value is True - "[Element:aed68ff5-218b-4089-bba6-5f5c7a71c3c3].Schema[Parameter:7ebbf30d-9084-47e7-abac-4fe0c90c6007]Name" 
						// This is done because the property may be called IsSchema			
						if (bool.Parse(itemPart).Equals(true)) {
							// "[IsSchema:True]" appends ".Schema". The later checks do not match
							// IsSchema, so nothing else is added, and bool.Parse throws if Item is
							// not a boolean.
							propertyPath.Append(".Schema");
						}
					}
					if (string.Equals(propertyName, "Element")) {
						// For "[Element:uid].[Parameter:uid]" with element UserTask1 and parameter
						// Comment, the result is "UserTask1.Comment", or the captions when
						// getDisplayPropertyPath is set.
						if (Guid.TryParse(itemPart, out Guid elementUId)) {
							processSchemaBaseElement = ownerSchema.GetBaseElementByUId(elementUId);
							propertyOwnerType = processSchemaBaseElement.GetType();
							if (getDisplayPropertyPath) {
								propertyPath.Append((string)processSchemaBaseElement.Caption);
							} else {
								propertyPath.Append(processSchemaBaseElement.Name);
							} 
						} else {
							throw new InvalidTypeCastException(itemPart.GetType(), typeof(Guid));
						} 
					} else if(string.Equals(propertyName, "Parameter")) {
						if (Guid.TryParse(itemPart, out Guid parameterId)) {
							if (processSchemaBaseElement == null) {
								// Without a preceding Element part, the parameter is looked up
								// among the schema parameters first and then among the execution
								// contexts.
								processSchemaParameter = ownerSchema.Parameters.FindByUId(parameterId) ?? ownerSchema.ExecutionContexts.GetByUId(parameterId);
							} else {
								// The element found earlier must implement
								// IParametrizedProcessSchemaElement, or the cast throws.
								processSchemaParameter = ((IParametrizedProcessSchemaElement)processSchemaBaseElement).Parameters.GetByUId(parameterId);
							}
							if (getDisplayPropertyPath) {
								propertyPath.Append("." + (string)processSchemaParameter.Caption);
							} else {
								propertyPath.Append("." + processSchemaParameter.Name);
							}
						} else {
							throw new InvalidTypeCastException(itemPart.GetType(), typeof(Guid));
						}
					} else if(string.Equals(propertyName, "EntityColumn")) {
						// The item has to parse as a Guid but is then passed as a metapath to the
						// reference schema; nothing is appended unless the current parameter is
						// entity-typed and has a reference schema.
						if (Guid.TryParse(itemPart, out _)) {
							if(processSchemaParameter?.DataValueType is 
								EntityDataValueType && processSchemaParameter.ReferenceSchema != null) {
								var entitySchemaColumn = processSchemaParameter.ReferenceSchema.GetSchemaColumnByMetaPath(itemPart);
								if(entitySchemaColumn != null) {
									// Takes the path built so far without its leading dot, to be
									// used as the entity expression.
									var parameterPath = propertyPath.ToString().TrimStart('.');
									if(getDisplayPropertyPath) {
										propertyPath.Append("." + (string)entitySchemaColumn.Caption);
									} else {
										// The "process." prefix is added only when the parameter
										// is not one of the process schema's own parameters and
										// addProcessPropertyPath is true.
										if (parameter.ProcessSchema.Parameters.FindByUId(parameter.UId) == null && addProcessPropertyPath) {
											parameterPath = "process." + parameterPath;
										}
										// With parameterPath "process.Task1.Contact", this appends
										// ".IsColumnValueLoaded(process.Task1.Contact.Schema.PrimaryColumn.Name)
										// ? process.Task1.Contact.GetTypedColumnValue<T>(\"col\")
										// : default" after the existing "Task1.Contact" text.
										propertyPath.AppendFormat(".IsColumnValueLoaded({0}.Schema.PrimaryColumn.Name) ? ",
										parameterPath);
										propertyPath.AppendFormat("{0}.GetTypedColumnValue<{1}>(\"{2}\") : {3}",
											parameterPath, GeneratorUtilities.GenerateTypeAlias(entitySchemaColumn.ValueType),
											entitySchemaColumn.ColumnValueName, GeneratorUtilities.GenerateDefValue(entitySchemaColumn.ValueType));
									}
								}
							}
						} else {
							throw new InvalidTypeCastException(itemPart.GetType(), typeof(Guid));
						}
					}
				} else {
					// The first design-mode property whose MetaPropertyName equals the part is
					// appended; if none matches, the part adds nothing.
					foreach (var propertyDescriptor in GetDesignModeClassDescriptor(propertyOwnerType).Properties) {
						if (string.Equals(propertyDescriptor.MetaPropertyName, pathPart)) {
							if (getDisplayPropertyPath) {
								propertyPath.Append("." + (string)propertyDescriptor.Caption);
							} else {
								propertyPath.Append("." + propertyDescriptor.Name);
							}
							break;
						}
					}
				}
			}
			// A path that starts with a Parameter part, or with a plain property, begins with a
			// dot, so ".Name" becomes "Name".
			if (propertyPath.Length > 0 && propertyPath[0] == '.') {
				propertyPath.Remove(0, 1);
			}
			return propertyPath.ToString();
		}

		/// <summary>
		/// Delegates to GetSchemaMetaPath, the inverse direction of GetPropertyPathByMetaPath.
		/// </summary>
		public virtual string GetMetaPath(ProcessSchema schema, string path) {
			return GetSchemaMetaPath(schema, path);
		}
		
		#endregion
	}
}
