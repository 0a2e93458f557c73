/*
 * Turns a process schema model into C# source lines for the protected factory and initializer
 * methods of a generated schema class. Each Write method builds the body of one factory as
 * strings: a local created with new Type(this) { ... }, whose members come from
 * GeneratorUtilities.GenerateProperties minus a list of property names, then any follow-up
 * statements, then a return. It appends the result as a MethodCollectionItem to the shared
 * protectedMethods collection. WriteSchemaInitializeMethods adds InitializeProperties, the
 * parameter factories with InitializeParameters, and InitializeBaseElements, whose generated body
 * calls factories by names rebuilt with the same Create{Name}{type suffix} rules. The walks over
 * flow elements, lane sets and artifacts skip elements marked IsInherited.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;

	/// <summary>
	/// Generator for <see cref="ProcessSchema"/> storage.
	/// </summary>
	public partial class ProcessSchemaGeneratorNew : SchemaCodeGenerator<ProcessSchema>
	{
		/// <summary>
		/// Generate catch message event schema.
		/// </summary>
		/// <param name="protectedMethods">Constructor method collection.</param>
		/// <param name="catchMessageEvent">Catch message event schema.</param>
		private void WriteSchemaIntermediateCatchMessageEvent(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaIntermediateCatchMessageEvent catchMessageEvent) {
			// The generated body opens an object initializer on a local named
			// schemaCatchMessageEvent, and the lines added below must close it with "};" before
			// any statement that uses the local. For an event named "Wait1" the finished item
			// becomes a method CreateWait1IntermediateCatchMessageEvent returning
			// ProcessSchemaIntermediateCatchMessageEvent.
			var constructorBody = new Collection<string> {
				"ProcessSchemaIntermediateCatchMessageEvent schemaCatchMessageEvent = new " +
					"ProcessSchemaIntermediateCatchMessageEvent(this) {"
			};
			// Properties are emitted indented, with ManagerItem, Manager, ContainerType and
			// Parameters kept out of the initializer. Parameters are attached afterwards through a
			// separate Initialize{Name}Parameters call rather than inline.
			constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
				catchMessageEvent, 4, GenerateExtendedTypeValue, "ManagerItem", "Manager", "ContainerType", "Parameters"));
			constructorBody.Add("};");
			// When the event has no parameters an empty string is still added, so the body gets a
			// blank line in place of the call. The call name is built from the element Name and
			// must match the parameter initializer generated for that element.
			constructorBody.Add(catchMessageEvent.Parameters.Count > 0
				? $"Initialize{catchMessageEvent.Name}Parameters(schemaCatchMessageEvent);" : string.Empty);
			constructorBody.Add("return schemaCatchMessageEvent;");
			protectedMethods.Add(new MethodCollectionItem(
				$"Create{catchMessageEvent.Name}IntermediateCatchMessageEvent", "ProcessSchemaIntermediateCatchMessageEvent", string.Empty,
				false, string.Empty, constructorBody));
		}

		/// <summary>
		/// Generate catch signal event schema.
		/// </summary>
		/// <param name="protectedMethods">Constructor method collection.</param>
		/// <param name="catchSignalEvent">Catch signal event schema.</param>
		private void WriteSchemaIntermediateCatchSignalEvent(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaIntermediateCatchSignalEvent catchSignalEvent) {
			var constructorBody = new Collection<string> {
				"ProcessSchemaIntermediateCatchSignalEvent schemaCatchSignalEvent = new " +
					"ProcessSchemaIntermediateCatchSignalEvent(this) {"
			};
			// Same shape as the message event, but Entity, EntityFilters and EntityChangedColumns
			// are also kept out of the initializer. The changed columns are written as separate
			// Add calls after it.
			constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
				catchSignalEvent, 4, GenerateExtendedTypeValue, "ManagerItem", "Manager", "ContainerType", "Parameters", "Entity",
				"EntityFilters", "EntityChangedColumns"));
			constructorBody.Add("};");
			// Writes one statement per column after the initializer closes. For example, column
			// "Status" gives schemaCatchSignalEvent.EntityChangedColumns.Add("Status"); and the
			// column text is placed inside the quotes unchanged.
			foreach (string column in catchSignalEvent.EntityChangedColumns) {
				constructorBody.Add("schemaCatchSignalEvent.EntityChangedColumns.Add(\"" + column + "\");");
			}
			constructorBody.Add(catchSignalEvent.Parameters.Count > 0
				? $"Initialize{catchSignalEvent.Name}Parameters(schemaCatchSignalEvent);" : string.Empty);
			constructorBody.Add("return schemaCatchSignalEvent;");
			protectedMethods.Add(new MethodCollectionItem(
				$"Create{catchSignalEvent.Name}IntermediateCatchSignalEvent", "ProcessSchemaIntermediateCatchSignalEvent", string.Empty,
				false, string.Empty, constructorBody));
		}

		/// <summary>
		/// Generate catch timer event schema.
		/// </summary>
		/// <param name="protectedMethods">Constructor method collection.</param>
		/// <param name="catchTimerEvent">Catch timer event schema.</param>
		private void WriteSchemaIntermediateCatchTimerEvent(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaIntermediateCatchTimerEvent catchTimerEvent) {
			var constructorBody = new Collection<string> {
				"ProcessSchemaIntermediateCatchTimerEvent schemaCatchTimerEvent = new " +
					"ProcessSchemaIntermediateCatchTimerEvent(this) {"
			};
			// The timer event excludes the same entity-related names as the signal event but
			// writes no column Add calls.
			constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
				catchTimerEvent, 4, GenerateExtendedTypeValue, "ManagerItem", "Manager", "ContainerType", "Parameters", "Entity",
				"EntityFilters", "EntityChangedColumns"));
			constructorBody.Add("};");
			constructorBody.Add(catchTimerEvent.Parameters.Count > 0
				? $"Initialize{catchTimerEvent.Name}Parameters(schemaCatchTimerEvent);" : string.Empty);
			constructorBody.Add("return schemaCatchTimerEvent;");
			protectedMethods.Add(new MethodCollectionItem(
				$"Create{catchTimerEvent.Name}IntermediateCatchTimerEvent", "ProcessSchemaIntermediateCatchTimerEvent", string.Empty,
				false, string.Empty, constructorBody));
		}

		/// <summary>
		/// Generate end event schema.
		/// </summary>
		/// <param name="protectedMethods">Constructor method collection.</param>
		/// <param name="endEvent">End event schema.</param>
		private void WriteSchemaEndEvent(Collection<MethodCollectionItem> protectedMethods, ProcessSchemaEndEvent endEvent) {
			var constructorBody = new Collection<string> {
				"ProcessSchemaEndEvent schemaEndEvent = new ProcessSchemaEndEvent(this) {"
			};
			// End events additionally leave ImageList and ImageName out of the initializer; the
			// method is named Create{Name}EndEvent.
			constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
				endEvent, 4, GenerateExtendedTypeValue, "ManagerItem", "Manager", "ContainerType", "Parameters", "ImageList",
				"ImageName"));
			constructorBody.Add("};");
			constructorBody.Add(endEvent.Parameters.Count > 0
				? $"Initialize{endEvent.Name}Parameters(schemaEndEvent);" : string.Empty);
			constructorBody.Add("return schemaEndEvent;");
			protectedMethods.Add(new MethodCollectionItem(
				$"Create{endEvent.Name}EndEvent", "ProcessSchemaEndEvent", string.Empty, false, string.Empty, constructorBody));
		}

		/// <summary>
		/// Generate terminate event schema.
		/// </summary>
		/// <param name="protectedMethods">Constructor method collection.</param>
		/// <param name="terminateEvent">Terminate event schema.</param>
		private void WriteSchemaTerminateEvent(Collection<MethodCollectionItem> protectedMethods,
			ProcessSchemaTerminateEvent terminateEvent) {
			var constructorBody = new Collection<string> {
				"ProcessSchemaTerminateEvent schemaTerminateEvent = new ProcessSchemaTerminateEvent(this) {"
			};
			// Mirrors the end event: the same exclusions, and the method is named
			// Create{Name}TerminateEvent.
			constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
				terminateEvent, 4, GenerateExtendedTypeValue, "ManagerItem", "Manager", "ContainerType", "Parameters",
				"ImageList", "ImageName"));
			constructorBody.Add("};");
			constructorBody.Add(terminateEvent.Parameters.Count > 0
				? $"Initialize{terminateEvent.Name}Parameters(schemaTerminateEvent);" : string.Empty);
			constructorBody.Add("return schemaTerminateEvent;");
			protectedMethods.Add(new MethodCollectionItem(
				$"Create{terminateEvent.Name}TerminateEvent", "ProcessSchemaTerminateEvent", string.Empty, false, string.Empty, constructorBody));
		}

		/// <summary>
		/// Generate data object schema.
		/// </summary>
		/// <param name="protectedMethods">Constructor method collection.</param>
		/// <param name="dataObject">Data object schema.</param>
		private void WriteSchemaDataObject(Collection<MethodCollectionItem> protectedMethods, ProcessSchemaDataObject dataObject) {
			var constructorBody = new Collection<string> {
				"ProcessSchemaDataObject schemaDataObject = new ProcessSchemaDataObject(this) {"
			};
			// Data objects use the message-event exclusion set, and the method is named
			// Create{Name}DataObject.
			constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
				dataObject, 4, GenerateExtendedTypeValue, "ManagerItem", "Manager", "ContainerType", "Parameters"));
			constructorBody.Add("};");
			constructorBody.Add(dataObject.Parameters.Count > 0
				? $"Initialize{dataObject.Name}Parameters(schemaDataObject);" : string.Empty);
			constructorBody.Add("return schemaDataObject;");
			protectedMethods.Add(new MethodCollectionItem(
				$"Create{dataObject.Name}DataObject", "ProcessSchemaDataObject", string.Empty, false, string.Empty, constructorBody));
		}

		/// <summary>
		/// Generates process activities selected results initializer.
		/// </summary>
		/// <param name="conditionalFlow">Conditional flow.</param>
		private IEnumerable<string> GenerateProcessActivitiesSelectedResultsInitializer(ProcessSchemaConditionalFlow conditionalFlow) {
			// Process activity not selected.
			if (conditionalFlow.ProcessActivitiesSelectedResults.Count == 0) {
				// An empty collection means the caller appends nothing. This leaves the trailing
				// comma written after the properties directly before "};", which C# accepts in
				// object initializers.
				return new Collection<string>();
			}

			// Produces a dictionary member inside the flow's object initializer. For one key with
			// one result the lines are "ProcessActivitiesSelectedResults = new Dictionary<Guid,
			// Collection<Guid>>() {", "{key, new Collection<Guid>() {", "result,", "}}," and "}",
			// each with its own leading tabs.
			var initializeProcessActivitiesSelectedResultsConstructorBody = new Collection<string> {
				"\tProcessActivitiesSelectedResults = new Dictionary<Guid, Collection<Guid>>() {"
			};
			foreach (var processActivity in conditionalFlow.ProcessActivitiesSelectedResults) {
				initializeProcessActivitiesSelectedResultsConstructorBody.Add(
					$"\t\t{{{GeneratorUtilities.GenerateValue(processActivity.Key)}, new Collection<Guid>() {{");
				// A null or empty result list still emits the key with an empty Collection<Guid>,
				// so every activity in the dictionary is reproduced.
				if (processActivity.Value != null && processActivity.Value.Count > 0) {
					foreach (var processActivityResult in processActivity.Value) {
						initializeProcessActivitiesSelectedResultsConstructorBody.Add(
							$"\t\t\t{GeneratorUtilities.GenerateValue(processActivityResult)},");
					}
				}
				initializeProcessActivitiesSelectedResultsConstructorBody.Add("\t\t}},");
			}
			// Closes the dictionary without a comma or semicolon because it is the last member
			// before the "};" added by WriteSchemaSequenceFlows.
			initializeProcessActivitiesSelectedResultsConstructorBody.Add("\t}");
			return initializeProcessActivitiesSelectedResultsConstructorBody;
		}

		/// <summary>
		/// Generate sequence flow schema.
		/// </summary>
		/// <param name="processSchema">Process schema.</param>
		/// <param name="protectedMethods">Constructor method collection.</param>
		private void WriteSchemaSequenceFlows(ProcessSchema processSchema, Collection<MethodCollectionItem> protectedMethods) {
			// Walks all flow elements, skipping inherited ones and data associations, which
			// WriteSchemaDataAssociations handles, and anything that is not a sequence flow.
			foreach (ProcessSchemaFlowElement flowElement in processSchema.GetFlowElements()) {
				if (flowElement.IsInherited || (flowElement is ProcessSchemaDataAssociation)) {
					continue;
				}
				var sequenceFlow = flowElement as ProcessSchemaSequenceFlow;
				if (sequenceFlow == null) {
					continue;
				}
				// Assigns the schema's parent to the flow on the source model itself, so this
				// generator changes its input as it runs.
				sequenceFlow.ParentSchema = processSchema.ParentSchema;
				string type = sequenceFlow.GetType().Name;
				Collection<string> constructorBody;
				var conditionalFlow = sequenceFlow as ProcessSchemaConditionalFlow;
				// An element enters this branch either by being a ProcessSchemaConditionalFlow or
				// by having FlowType Conditional. In both cases the generated local is declared
				// and constructed as ProcessSchemaConditionalFlow with the one-argument
				// constructor.
				if (conditionalFlow != null || sequenceFlow.FlowType == ProcessSchemaEditSequenceFlowType.Conditional) {
					constructorBody = new Collection<string>();
					constructorBody.Add($"{nameof(ProcessSchemaConditionalFlow)} schemaFlow = new " +
						$"{nameof(ProcessSchemaConditionalFlow)}(this)" + " {");
					// Name is written explicitly and excluded from GenerateProperties; Condition,
					// Caption and the selected results are excluded as well.
					constructorBody.Add($"\tName = \"{sequenceFlow.Name}\",");
					constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
						sequenceFlow, 4, GenerateExtendedTypeValue, "PolylinePointPositions", "Position", "ManagerItem", "Manager",
						"Condition", "Name", "Caption", "ProcessActivitiesSelectedResults", "ImageList", "ImageName")
						+ ",");
					// Only real ProcessSchemaConditionalFlow instances have selected results to
					// write; a plain flow whose FlowType is Conditional gets none.
					if (conditionalFlow != null) {
						constructorBody.AddRange(GenerateProcessActivitiesSelectedResultsInitializer(conditionalFlow));
					}
					constructorBody.Add("};");
				} else {
					constructorBody = new Collection<string>();
					// Non-conditional flows are built by their runtime type name, with FlowType
					// passed as an enum literal written as EnumTypeName.Member, taken from the
					// value's own type and its string form.
					constructorBody.Add($"{type} schemaFlow = new {type}(this, " +
						$"{sequenceFlow.FlowType.GetType().Name}.{sequenceFlow.FlowType})" + " {");
					constructorBody.Add($"\tName = \"{sequenceFlow.Name}\",");
					constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
						sequenceFlow, 4, GenerateExtendedTypeValue, "PolylinePointPositions", "Position", "ManagerItem", "Manager", "Name",
						"Caption", "ImageList", "ImageName"));
					constructorBody.Add("};");
				}
				// Polyline points are added after the initializer, one Add statement per point in
				// source order, so the generated flow keeps the same bend sequence.
				foreach (var polylinePointPosition in sequenceFlow.PolylinePointPositions) {
					constructorBody.Add("schemaFlow.PolylinePointPositions.Add(" +
						$"{GeneratorUtilities.GenerateValue(polylinePointPosition, GenerateExtendedTypeValue)});");
				}
				constructorBody.Add("return schemaFlow;");
				string methodPrefix = sequenceFlow.GetType().Name;
				// Cuts the type name through the first "ProcessSchema":
				// "ProcessSchemaConditionalFlow" becomes "ConditionalFlow", which gives
				// CreateFlow1ConditionalFlow for a flow named "Flow1". InitializeBaseElements
				// builds its FlowElements.Add calls with the same cut, so both names must stay in
				// step.
				methodPrefix = methodPrefix.Substring(methodPrefix.IndexOf(nameof(ProcessSchema), StringComparison.Ordinal) + nameof(ProcessSchema).Length);
				protectedMethods.Add(new MethodCollectionItem(
					"Create" + sequenceFlow.Name + methodPrefix, type, string.Empty, false, string.Empty, constructorBody));
			}
		}
		
		/// <summary>
		/// Emits one factory per own data association, named Create{Name}DataAssociation and
		/// returning the runtime type; the generated local is declared with var.
		/// </summary>
		private void WriteSchemaDataAssociations(ProcessSchema processSchema, Collection<MethodCollectionItem> protectedMethods) {
			foreach (ProcessSchemaFlowElement flowElement in processSchema.GetFlowElements()) {
				if (flowElement.IsInherited) {
					continue;
				}
				var dataAssociation = flowElement as ProcessSchemaDataAssociation;
				if (dataAssociation == null) {
					continue;
				}
				string type = dataAssociation.GetType().Name;
				var constructorBody = new Collection<string> {
					"var schemaDataAssociation = new " + type + "(this) {"
				};
				constructorBody.Add($"\tName = \"{dataAssociation.Name}\",");
				// Caption is always set to a new empty LocalizableString and excluded from
				// GenerateProperties, so no caption text from the source association is written.
				constructorBody.Add("\tCaption = new LocalizableString(),");
				constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
					dataAssociation, 4, GenerateExtendedTypeValue,
					"PolylinePointPositions", "Position", "ManagerItem", "Manager", "Name", "Caption"));
				constructorBody.Add("};");
				foreach (var polylinePointPosition in dataAssociation.PolylinePointPositions) {
					constructorBody.Add("schemaDataAssociation.PolylinePointPositions.Add(" +
						$"{GeneratorUtilities.GenerateValue(polylinePointPosition, GenerateExtendedTypeValue)});");
				}
				constructorBody.Add("return schemaDataAssociation;");
				protectedMethods.Add(new MethodCollectionItem(
					$"Create{dataAssociation.Name}DataAssociation", type, string.Empty, false, string.Empty, constructorBody));
			}
		}

		/// <summary>
		/// Generic factory for container-like elements: the local is named schema{Name}, and the
		/// method is Create{Name} followed by the type name with every "ProcessSchema" removed. For
		/// example, type ProcessSchemaLane with name "Lane1" would give CreateLane1Lane returning
		/// ProcessSchemaLane.
		/// </summary>
		private void WriteSchemaContainer(ProcessSchemaBaseElement container, Collection<MethodCollectionItem> protectedMethods) {
			var constructorBody = new Collection<string> {
				$"{container.GetType().Name} schema{container.Name} = new {container.GetType().Name}(this) {{"
			};
			constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
				container, 4, GenerateExtendedTypeValue, "ManagerItem", "Manager", "Parameters", "ImageList", "ImageName"));
			constructorBody.Add("};");			
			// The Initialize{Name}Parameters call is considered only when the element implements
			// IParametrizedProcessSchemaElement; otherwise nothing is added, and with zero
			// parameters a blank line is added.
			if (container is IParametrizedProcessSchemaElement) {
				var parametrizedContainer = container as IParametrizedProcessSchemaElement;
				constructorBody.Add(parametrizedContainer.Parameters.Count > 0
					? $"Initialize{container.Name}Parameters(schema{container.Name});" : string.Empty);
			}
			constructorBody.Add($"return schema{container.Name};");
			protectedMethods.Add(
				new MethodCollectionItem($"Create{container.Name}{container.GetType().Name.Replace("ProcessSchema", string.Empty)}",
					container.GetType().Name, string.Empty, false, string.Empty, constructorBody));
		}

		/// <summary>
		/// Groups keep their members by identifier only: after the initializer, the generated code
		/// sets CategorizedFlowElementsUIds to a list of GUID literals, one per categorized
		/// element, using the default hyphenated string form of each UId.
		/// </summary>
		private void WriteSchemaGroup(ProcessSchemaGroup container, Collection<MethodCollectionItem> protectedMethods) {
			Collection<string> constructorBody = new Collection<string> {
				$"{container.GetType().Name} schema{container.Name} = new {container.GetType().Name}(this) {{"
			};
			constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
				container, 4, GenerateExtendedTypeValue, "ManagerItem", "Manager", "Parameters"));
			constructorBody.Add("};");
			constructorBody.Add($"schema{container.Name}.CategorizedFlowElementsUIds = new Collection<Guid>() {{");
			foreach (ProcessSchemaBaseElement categorizedFlowElements in container.CategorizedFlowElements) {
				constructorBody.Add($"\tnew Guid(\"{categorizedFlowElements.UId.ToString()}\"),");
			}
			constructorBody.Add("};");
			constructorBody.Add($"return schema{container.Name};");
			protectedMethods.Add(
				new MethodCollectionItem($"Create{container.Name}{container.GetType().Name.Replace("ProcessSchema", string.Empty)}",
				container.GetType().Name, string.Empty, false, string.Empty, constructorBody));
		}

		/// <summary>
		/// Generate text annotation schema.
		/// </summary>
		/// <param name="textAnnotation">Text annotation schema.</param>
		/// <param name="protectedMethods">Constructor method collection.</param>
		private void WriteSchemaTextAnnotation(ProcessSchemaBaseElement textAnnotation, Collection<MethodCollectionItem> protectedMethods) {
			// The suffix after "ProcessSchema" names both the type and the local, so the generated
			// code reads ProcessSchema{suffix} schema{suffix} = new ProcessSchema{suffix}(this) {
			// ... } and the method is Create{Name}{suffix}. Only ManagerItem and Manager are
			// excluded, so Name and Caption come from GenerateProperties here.
			string containerType = textAnnotation.GetType().Name;
			containerType = containerType.Substring(containerType.IndexOf(nameof(ProcessSchema), StringComparison.Ordinal) + nameof(ProcessSchema).Length);
			var constructorBody = new Collection<string> {
				$"ProcessSchema{containerType} schema{containerType} = new ProcessSchema{containerType}(this) {{"
			};
			constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
				textAnnotation, 4, GenerateExtendedTypeValue, "ManagerItem", "Manager"));
			constructorBody.Add("};");
			constructorBody.Add($"return schema{containerType};");
			protectedMethods.Add(
				new MethodCollectionItem($"Create{textAnnotation.Name}{containerType}",
					$"ProcessSchema{containerType}", string.Empty, false, string.Empty, constructorBody));
		}

		/// <summary>
		/// Generate association schema.
		/// </summary>
		/// <param name="association">Association schema.</param>
		/// <param name="protectedMethods">Constructor method collection.</param>
		private void WriteSchemaAssociation(ProcessSchemaBaseElement association, Collection<MethodCollectionItem> protectedMethods) {
			// Associations reuse that naming but write Name explicitly and exclude SourceRef,
			// TargetRef, Position and PolylinePointPositions, so the association generated by this
			// method carries none of them.
			string containerType = association.GetType().Name;
			containerType = containerType.Substring(containerType.IndexOf(nameof(ProcessSchema), StringComparison.Ordinal) + nameof(ProcessSchema).Length);
			var constructorBody = new Collection<string> {
				$"ProcessSchema{containerType} schema{containerType} = new ProcessSchema{containerType}(this) {{"
			};
			constructorBody.Add($"\tName = \"{association.Name}\",");
			constructorBody.Add("\t" + GeneratorUtilities.GenerateProperties(
				association, 4, GenerateExtendedTypeValue, "ManagerItem", "Manager", "SourceRef", "TargetRef", "PolylinePointPositions",
				"Position", "Name", "Caption"));
			constructorBody.Add("};");
			constructorBody.Add($"return schema{containerType};");
			protectedMethods.Add(
				new MethodCollectionItem($"Create{association.Name}{containerType}", $"ProcessSchema{containerType}",
					string.Empty, false, string.Empty, constructorBody));
		}

		/// <summary>
		/// Builds one Create{Name}Parameter factory for a parameter. Own parameters also get a line
		/// in the shared initializeParametersBody. Inherited ones get a factory only when a base
		/// parameter with the same UId exists and differs from this one, and they never add to the
		/// initializer list.
		/// </summary>
		private void WriteSchemaParameterCreateMethod(ProcessSchema processSchema, ProcessSchemaParameter parameter,
			 Collection<string> initializeParametersBody, string[] excludingPropertyNames, string initializeParameterMethodBodyPattern,
			 string constructorBody, Collection<MethodCollectionItem> protectedMethods) {
			bool isInherited = parameter.IsInherited;
			if (parameter.IsInherited) {
				ProcessSchemaParameter parameterBase = FindInheritanceSchemaParameter(processSchema, parameter.UId);
				if ((parameterBase == null) || (parameter.Equals(parameterBase))) {
					return;
				}
			} else {
				// The pattern "Parameters.Add(Create{0}Parameter());" and a parameter named
				// "Amount" give "Parameters.Add(CreateAmountParameter());".
				initializeParametersBody.Add(string.Format(initializeParameterMethodBodyPattern, parameter.Name));
			}
			// Starts with the constructor opening from
			// GetInitializeParameterConstructorBodyPattern, so the factory is a single return
			// statement whose initializer is closed by the "};" added below.
			var createParameterMethodBody = new Collection<string> {
				constructorBody,
				GeneratorUtilities.GenerateProperties(parameter, 4, GenerateExtendedTypeValue, excludingPropertyNames)
			};
			// The comma is appended to the properties text because DataValueType always follows as
			// another initializer member.
			createParameterMethodBody[createParameterMethodBody.Count - 1] = createParameterMethodBody[createParameterMethodBody.Count - 1]
				+ ",";
			// The data value type is written as a lookup by name at run time rather than as a
			// serialized object.
			createParameterMethodBody.Add($"\tDataValueType = DataValueTypeManager.GetInstanceByName(\"{parameter.DataValueType.Name}\"),");
			var value = parameter.SourceValue;
			// SourceValue is written only when its Source is not None; otherwise the member is
			// omitted from the initializer.
			if (value.Source != ProcessSchemaParameterValueSource.None) {
				createParameterMethodBody.Add("\tSourceValue = " + GeneratorUtilities.GenerateValue(value, null, value.GetType(), 4) + ",");
			}
			createParameterMethodBody.Add("};");
			// The factory's declared return type is ProcessSchemaParameter for both parameters and
			// execution contexts, and isInherited is handed to the method item.
			protectedMethods.Add(new MethodCollectionItem($"Create{parameter.Name}Parameter", isInherited,
				"ProcessSchemaParameter", string.Empty, false, string.Empty, createParameterMethodBody));
		}

		private string GetInitializeParameterMethodBodyPattern(bool isExecutionContexts) {
			string parameterCollectionName = isExecutionContexts ? "ExecutionContexts" : "Parameters";
			// Doubled braces survive interpolation as a literal {0}, later filled by string.Format
			// with the parameter name. With isExecutionContexts true the result is
			// "ExecutionContexts.Add(Create{0}Parameter());".
			return $"{parameterCollectionName}.Add(Create{{0}}Parameter());";
		}

		private string GetInitializeParameterConstructorBodyPattern(bool isExecutionContexts) {
			string parameterType = isExecutionContexts ? "ExecutionContextItem" : "ProcessSchemaParameter";
			// Gives, for example, "return new ExecutionContextItem(this) {"; the doubled brace
			// becomes one literal brace that opens the initializer.
			return $"return new {parameterType}(this) {{";
		}

		private void WriteSchemaParametersCreateMethods(ProcessSchema processSchema, Collection<MethodCollectionItem> protectedMethods) {
			// One body collects the Add lines for both loops, so the single InitializeParameters
			// method fills Parameters first and ExecutionContexts second.
			var initializeParametersBody = new Collection<string>();
			string[] excludingPropertyNames = new[] {
				"DataValueType", "Manager", "Caption", "Position", "ContainerItemIndex", "ManagerItemUId", "SourceValue",
				"ItemProperties"
			};
			
			// parameters
			string initializeParameterMethodBodyPattern = GetInitializeParameterMethodBodyPattern(false);
			string initializeParameterConstructorBodyPattern = GetInitializeParameterConstructorBodyPattern(false);
			// Parameters are processed before execution contexts, and both share
			// excludingPropertyNames.
			foreach (ProcessSchemaParameter parameter in processSchema.Parameters) {
				WriteSchemaParameterCreateMethod(processSchema, parameter, initializeParametersBody, excludingPropertyNames,
					initializeParameterMethodBodyPattern, initializeParameterConstructorBodyPattern, protectedMethods);
			}

			// execution contexts
			initializeParameterMethodBodyPattern = GetInitializeParameterMethodBodyPattern(true);
			initializeParameterConstructorBodyPattern = GetInitializeParameterConstructorBodyPattern(true);
			foreach (ProcessSchemaParameter parameter in processSchema.ExecutionContexts) {
				WriteSchemaParameterCreateMethod(processSchema, parameter, initializeParametersBody, excludingPropertyNames,
					initializeParameterMethodBodyPattern, initializeParameterConstructorBodyPattern, protectedMethods);
			}
			// InitializeParameters is added even when there are no own parameters, producing an
			// empty method body.
			protectedMethods.Add(new MethodCollectionItem("InitializeParameters", true, string.Empty, true, string.Empty, initializeParametersBody));
		}

		/// <summary>
		/// Generates initialize element schema methods.
		/// </summary>
		/// <param name="resource">Code generator resource.</param>
		/// <param name="processSchema">Process schema.</param>
		/// <param name="protectedMethods">Constructor method collection.</param>
		private void WriteSchemaInitializeMethods(SchemaCodeGeneratorResource<ProcessSchema> resource,
				ProcessSchema processSchema, Collection<MethodCollectionItem> protectedMethods) {
			// The engine limit is read from the current UserConnection's process engine at
			// generation time.
			int engineMaxLoopCount = UserConnection.ProcessEngine.MaxLoopCount;
			bool differsFromEngineMaxLoopCount = (processSchema.MaxLoopCount != engineMaxLoopCount);

			// Both method bodies are converted to code-ready byte array strings and assigned to
			// ZipMethodsBody and ZipCompiledMethodsBody below, which is why those four body
			// properties are excluded from GenerateProperties.
			string methodsBodyZipString = GeneratorUtilities.GetByteArrayStringForCodeGeneration(processSchema.MethodsBody);
			string compiledMethodsBodyZipString = GeneratorUtilities.GetByteArrayStringForCodeGeneration(processSchema.CompiledMethodsBody);

			// properties
			var initializePropertiesConstructorBody = new Collection<string> {
				$"Name = \"{resource.Name}\";",
				GeneratorUtilities.GenerateProperties(processSchema, 3, ";" , GenerateExtendedTypeValue, "Name", "Caption", "Parameters", "ExecutionContexts",
					"Mappings", "ResultParameter", "Methods", "LaneSets", "LocalizableStrings", "Usings", "Enabled", "IsDelivered", "IsSealed",
					// Note: The procedure that generates the code from the ProcessSchema does not consider
					// the relationship between the engine's MaxLoopCount and the schema's MaxLoopCount. Therefore,
					// we generate a schema that can work on any engine, we only save the value in
					// the schema's MaxLoopCount property is set differently from the engine.
					// During initialization, the value of the MaxLoopCount property of the schema is
					// is recalculated, starting from the value of the MaxLoopCount property.
					!differsFromEngineMaxLoopCount ? "MaxLoopCount" : null,
					"MethodsBody", "CompiledMethodsBody", "ZipMethodsBody", "ZipCompiledMethodsBody"
				)
			};
			// The last entry of the property text gets a closing semicolon so the assignments that
			// follow start as new statements.
			initializePropertiesConstructorBody[initializePropertiesConstructorBody.Count - 1] =
				initializePropertiesConstructorBody[initializePropertiesConstructorBody.Count - 1] + ";";
			initializePropertiesConstructorBody.Add("ZipMethodsBody = " + methodsBodyZipString + ";");
			initializePropertiesConstructorBody.Add("ZipCompiledMethodsBody = " + compiledMethodsBodyZipString + ";");
			// Identity, version, package and security-context values come from resource.Item
			// rather than processSchema, and they are written only for non-embedded generation.
			if (!IsEmbeddedProcessSchemaGenerator) {
				ProcessSchema item = resource.Item;
				initializePropertiesConstructorBody.Add("RealUId = " + GeneratorUtilities.GenerateValue(item.RealUId) + ";");
				initializePropertiesConstructorBody.Add("Version = " + GeneratorUtilities.GenerateValue(item.Version) + ";");
				initializePropertiesConstructorBody.Add("PackageUId = " + GeneratorUtilities.GenerateValue(item.PackageUId) + ";");
				string useSystemSecurityContext = GeneratorUtilities.GenerateValue(item.UseSystemSecurityContext);
				initializePropertiesConstructorBody.Add("UseSystemSecurityContext = " + useSystemSecurityContext + ";");
			}
			var initializePropertiesMethod = new MethodCollectionItem("InitializeProperties", true, string.Empty, true, string.Empty,
				initializePropertiesConstructorBody);
			protectedMethods.Add(initializePropertiesMethod);

			// parameters
			WriteSchemaParametersCreateMethods(processSchema, protectedMethods);

			// initialize
			var constructorBody = new Collection<string>();
			// Lane sets and lanes are declared first as locals named schema{Name}, because the
			// ParentLane and ChildLaneSet assignments later in the same body refer to those
			// locals. For example: ProcessSchemaLaneSet schemaLaneSet1 = CreateLaneSet1LaneSet();
			// followed by LaneSets.Add(schemaLaneSet1);.
			foreach (ProcessSchemaLaneSet laneSet in processSchema.LaneSets) {
				if (laneSet.IsInherited) {
					continue;
				}
				string containerType = laneSet.GetType().Name;
				containerType = containerType.Substring(containerType.IndexOf(nameof(ProcessSchema), StringComparison.Ordinal) + nameof(ProcessSchema).Length);
				constructorBody.Add($"ProcessSchemaLaneSet schema{laneSet.Name} = Create{laneSet.Name}{containerType}();");
				constructorBody.Add($"LaneSets.Add(schema{laneSet.Name});");
				// Each lane of an own lane set is created and added to that set's generated local
				// in source order.
				foreach (ProcessSchemaLane lane in laneSet.Lanes) {
					containerType = lane.GetType().Name;
					containerType = containerType.Substring(containerType.IndexOf(nameof(ProcessSchema), StringComparison.Ordinal) + nameof(ProcessSchema).Length);
					constructorBody.Add($"ProcessSchemaLane schema{lane.Name} = Create{lane.Name}{containerType}();");
					constructorBody.Add($"schema{laneSet.Name}.Lanes.Add(schema{lane.Name});");
				}
			}
			// Flow elements implementing IProcessSchemaFlowElementsContainer are handled in this
			// first pass and all other non-sequence-flow elements in the next, so the calls for
			// containers are made before those for ordinary elements.
			foreach (ProcessSchemaFlowElement flowElement in processSchema.GetFlowElements()) {
				if (flowElement.IsInherited || (flowElement is ProcessSchemaSequenceFlow) ||
					!(flowElement is IProcessSchemaFlowElementsContainer)) {
					continue;
				}
				WrtiteInitializeFlowElementParametersMethodsBody(protectedMethods, flowElement);
				WriteInitializeBaseElementsMethodBody(processSchema, flowElement, nameof(ProcessSchema), constructorBody);
			}
			foreach (ProcessSchemaFlowElement flowElement in processSchema.GetFlowElements()) {
				if (flowElement.IsInherited || (flowElement is ProcessSchemaSequenceFlow) ||
					(flowElement is IProcessSchemaFlowElementsContainer)) {
					continue;
				}
				WrtiteInitializeFlowElementParametersMethodsBody(protectedMethods, flowElement);
				WriteInitializeBaseElementsMethodBody(processSchema, flowElement, nameof(ProcessSchema), constructorBody);
			}
			// Artifacts other than associations are added here; associations wait until after the
			// sequence flows.
			foreach (ProcessSchemaArtifact artifact in processSchema.Artifacts) {
				if (artifact.IsInherited || (artifact is ProcessSchemaAssociation)) {
					continue;
				}
				string containerType = artifact.GetType().Name;
				containerType = containerType.Substring(containerType.IndexOf(nameof(ProcessSchema), StringComparison.Ordinal) + nameof(ProcessSchema).Length);
				constructorBody.Add($"Artifacts.Add(Create{artifact.Name}{containerType}());");
			}
			// ParentLane links are written after all lane sets and lanes have their locals; a lane
			// set with no parent lane is skipped.
			foreach (ProcessSchemaLaneSet laneSet in processSchema.LaneSets) {
				if (laneSet.IsInherited || laneSet.ParentLane == null) {
					continue;
				}
				constructorBody.Add($"schema{laneSet.Name}.ParentLane = schema{laneSet.ParentLane.Name};");
			}
			// ChildLaneSet links likewise reference locals declared above; lanes without a child
			// set add nothing.
			foreach (ProcessSchemaLaneSet laneSet in processSchema.LaneSets) {
				if (laneSet.IsInherited) {
					continue;
				}
				foreach (ProcessSchemaLane lane in laneSet.Lanes) {
					if (lane.ChildLaneSet != null) {
						constructorBody.Add($"schema{lane.Name}.ChildLaneSet = schema{lane.ChildLaneSet.Name};");
					}
				}
			}
			// Sequence flows are added after every other flow element, using the same suffix cut
			// as WriteSchemaSequenceFlows so names like CreateFlow1ConditionalFlow match the
			// generated factories.
			foreach (ProcessSchemaFlowElement flowElement in processSchema.GetFlowElements()) {
				if (flowElement.IsInherited || !(flowElement is ProcessSchemaSequenceFlow)) {
					continue;
				}
				string containerType = flowElement.GetType().Name;
				containerType = containerType.Substring(containerType.IndexOf(nameof(ProcessSchema), StringComparison.Ordinal) + nameof(ProcessSchema).Length);
				constructorBody.Add($"FlowElements.Add(Create{flowElement.Name}{containerType}());");
			}
			// Associations are added last of all elements, after the sequence flows.
			foreach (ProcessSchemaArtifact artifact in processSchema.Artifacts) {
				if (artifact.IsInherited || !(artifact is ProcessSchemaAssociation)) {
					continue;
				}
				string containerType = artifact.GetType().Name;
				containerType = containerType.Substring(containerType.IndexOf(nameof(ProcessSchema), StringComparison.Ordinal) + nameof(ProcessSchema).Length);
				constructorBody.Add($"Artifacts.Add(Create{artifact.Name}{containerType}());");
			}
			var initializeBaseElementsMethod = new MethodCollectionItem("InitializeBaseElements", true, string.Empty, true, string.Empty,
				constructorBody);
			protectedMethods.Add(initializeBaseElementsMethod);
			// The localizable-string methods are appended after InitializeBaseElements.
			AddInitializeSchemaLocalizableStringsMethods(processSchema, protectedMethods);
		}
	}
}
