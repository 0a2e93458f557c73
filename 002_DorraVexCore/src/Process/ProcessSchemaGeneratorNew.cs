/*
 * Turns a process schema's flow elements and parameters into C# source text. Callers pass in
 * collections, and the methods fill them with method bodies for formula and script tasks, lambda
 * initializers for activity parameters and entity column mappings, and lazily created properties
 * for user tasks, sub-processes, tokens and conditional flows. Formula and script values go
 * through ConvertFormulaTaskBodyToCode, which expands macros and casts the result to the target
 * parameter's type. ExecuteAndCatchEntityException wraps most value generation, so a missing
 * entity schema or column becomes generated code that throws at run time instead of stopping
 * generation.
 */
using DorraVex.Core.CodeGeneration;
using DorraVex.Core.Process;
using DorraVex.Common;
using DorraVex.Core.DB;
using DorraVex.Core.Packages;
using DorraVex.Core.Entities;
using DorraVex.Core.Configuration;
using CyviVan.Messaging.MessageBus;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Common.Logging;
using static DorraVex.Core.CodeGeneration.CodeGenerator;

namespace DorraVex.Core.Process
{
	public partial class ProcessSchemaGeneratorNew : SchemaCodeGenerator<ProcessSchema>
	{
		/// <summary>
		/// Logger used here for warnings about mapped entity columns that cannot be found.
		/// </summary>
		private static ILog ProcessDesignLog => CommonProcessUtilities.ProcessDesignLog;
		/// <summary>
		/// Generated source line for a Serialize override that starts from the dictionary returned
		/// by the base implementation.
		/// </summary>
		protected const string WriteSerializeMethodBodyCallBaseMethod =
			"Dictionary<string, object> processData = base.Serialize();";

		/// <summary>
		/// Generated source line for a Deserialize override that hands the data to the base
		/// implementation first.
		/// </summary>
		protected const string WriteDeserializeMethodBodyCallBaseMethod = "base.Deserialize(processData);";

		public ProcessSchemaGeneratorNew(UserConnection userConnection, string namespaceName)
			: base(userConnection, namespaceName) {
		}

		/// <summary>
		/// Defaults to false in this generator. Being private protected, it can only be overridden
		/// by derived generators in the same assembly.
		/// </summary>
		private protected virtual bool IsEmbeddedProcessSchemaGenerator => false;

		/// <summary>
		/// Produces C# expression text for Color, Point and Size values, and null for any other
		/// type so the caller can fall back to other formatting. Numbers use the invariant culture
		/// so the generated text does not depend on the thread culture; for example, Point(3, -5)
		/// gives "new Point(3, -5)". The value must not be null because GetType is called on it.
		/// </summary>
		private static string GenerateExtendedTypeValue(object value) {
			Type valueType = value.GetType();
			if (valueType == typeof(Color)) {
				string argbValue = ((Color)value).ToArgb().ToString(CultureInfo.InvariantCulture);
				return $"Color.FromArgb({argbValue})";
			}
			if (valueType == typeof(Point)) {
				Point point = (Point)value;
				return $"new Point({point.X.ToString(CultureInfo.InvariantCulture)}, {point.Y.ToString(CultureInfo.InvariantCulture)})";
			}
			if (valueType == typeof(Size)) {
				Size point = (Size)value;
				return $"new Size({point.Width.ToString(CultureInfo.InvariantCulture)}, {point.Height.ToString(CultureInfo.InvariantCulture)})";
			}
			return null;
		}

		/// <summary>
		/// Runs the code-producing function. If the function reports a missing entity schema or
		/// column, it returns an expression that throws at run time and is typed as propertyType,
		/// so it still fits where a value of that type is expected. Other exceptions propagate
		/// unchanged.
		/// </summary>
		private static string ExecuteAndCatchEntityException(Func<string> functionToExecute, Type propertyType)
		{
			try {
				return functionToExecute();
			} catch (EntitySchemaNotFoundException ex) {
				return GenerateEntityThrowInstruction(ex.EntitySchemaUId, propertyType);
			} catch (EntitySchemaColumnNotFoundException schemaColumnNotFoundException) {
				return GenerateEntityColumnThrowInstruction(schemaColumnNotFoundException.EntitySchemaUId,
					schemaColumnNotFoundException.EntitySchemaName, schemaColumnNotFoundException.EntityColumn,
					propertyType);
			}
		}

		private static string GenerateEntityThrowInstruction(Guid entitySchemaUId, Type returnType) {
			// The generic argument uses Type.ToString, so the generated call names the full type,
			// such as System.Int32.
			return $"ExceptionHelper.ThrowSchemaNotFoundException<{returnType}>(Guid.Parse(\"{entitySchemaUId}\"))";
		}

		private static string GenerateEntityColumnThrowInstruction(Guid entitySchemaUId, string entitySchemaName,
			string schemaColumn, Type returnType) {
			return $"ExceptionHelper.ThrowSchemaColumnNotFoundException<{returnType}>(Guid" +
			       $".Parse(\"{entitySchemaUId}\"), \"{entitySchemaName}\", \"{schemaColumn}\")";
		}

		/// <summary>
		/// Resolves the entity schema in the owner schema's package when one exists, otherwise in
		/// the process schema's own package, and passes an empty name so only the UId is used. With
		/// the safe-generation flag on, a missing column yields null and the method returns false,
		/// and the caller logs and skips the mapping.
		/// </summary>
		private bool TryFindSchemaColumn(ProcessSchemaParameter parameter, EntityColumnMappingItem columnMapping,
			out EntitySchemaColumn schemaColumn) {
			var entitySchema = GeneratorUtilities.FindEntitySchemaByUIdOrName(
				parameter.ProcessSchema.OwnerSchema?.PackageUId ?? parameter.ProcessSchema.PackageUId,
				columnMapping.SchemaUId, string.Empty, UserConnection);
			schemaColumn = GlobalAppSettings.FeatureUseSafeProcessSourceGeneration
				? entitySchema.FindSchemaColumnByMetaPath(columnMapping.ColumnMetaPath)
				: entitySchema.GetSchemaColumnByMetaPath(columnMapping.ColumnMetaPath);
			return schemaColumn != null;
		}

		/// <summary>
		/// With the safe-generation flag on, a missing column is logged and turned into
		/// EntitySchemaColumnNotFoundException. ExecuteAndCatchEntityException converts that
		/// exception into a throwing expression.
		/// </summary>
		private EntitySchemaColumn GetSchemaColumnByMetaPath(EntitySchema entitySchema, string item) {
			if (GlobalAppSettings.FeatureUseSafeProcessSourceGeneration) {
				var schemaColumn = entitySchema.FindSchemaColumnByMetaPath(item);
				if (schemaColumn != null) {
					return schemaColumn;
				}

				ProcessDesignLog.Warn($"Can't find column '{item}' in Entity schema '{entitySchema.Name}' " +
				                      $"(UId '{entitySchema.UId}').");
				throw new EntitySchemaColumnNotFoundException(entitySchema.UId, entitySchema.Name,
					item);

			}
			return entitySchema.GetSchemaColumnByMetaPath(item);
		}

		/// <summary>
		/// Returns an empty string when the parameter does not exist at the requested level. The
		/// templates must contain both the "Parameter" and "Element" keys, and parameterId (and
		/// elementId, when given) must be valid GUID text, or the Guid constructor throws.
		/// </summary>
		private string GetParameterMetaPath(ProcessSchema schema, string parameterId, string elementId,
			Dictionary<string, string> metaPathTemplates) {
			var uid = new Guid(parameterId);
			if (string.IsNullOrEmpty(elementId)) {
				// With no element, this is a process-level parameter, and the template is
				// formatted with the parsed Guid in its default text form.
				return ProcessGenerator.FindParameter(uid, schema) != null
					? string.Format(metaPathTemplates["Parameter"], uid)
					: string.Empty;
			}

			var processElementUid = new Guid(elementId);
			var parametrizedElement = schema.FindBaseElementByUId(processElementUid) as IParametrizedProcessSchemaElement;
			if (parametrizedElement?.Parameters.FindByUId(uid) == null) {
				return string.Empty;
			}

			// An element parameter path is the formatted element segment, then ".", then the
			// formatted parameter segment, both built from the raw id strings.
			return StringUtilities.ConcatIfNotEmpty(new [] {
				string.Format(metaPathTemplates["Element"], elementId),
				string.Format(metaPathTemplates["Parameter"], parameterId)
			}, ".");
		}

		/// <summary>
		/// Emits one "&lt;Name&gt;Execute(ProcessExecutingContext context)" method returning bool
		/// for each formula task that has a result path. It also emits one for each script task
		/// defined in this schema (not inherited) that does not use the flow-engine script version.
		/// Other flow elements produce nothing.
		/// </summary>
		private void WriteProcessUserDefinedMethods(ProcessSchema processSchema,
			Collection<MethodCollectionItem> methodCollection) {
			foreach (ProcessSchemaFlowElement process in processSchema.GetFlowElements()) {
				if (process is ProcessSchemaFormulaTask processFormulaTask &&
				    !string.IsNullOrEmpty(processFormulaTask.ResultParameterMetaPath)) {
					string resultParameterMetaPath =
						GetSchemaMetaPath(processSchema, processFormulaTask.ResultParameterMetaPath);
					string resultParameterReferencePath = GetPropertyPathByMetaPath(
						new ProcessSchemaParameter(processSchema), resultParameterMetaPath, false, true);
					// Dots are not allowed in identifiers, so a reference path of "A.B" becomes
					// the local "localA_B".
					string localVariableName = "local" + resultParameterReferencePath.Replace('.', '_');
					Type resultParameterType = GetPropertyTypeByMetaPath(processSchema, resultParameterMetaPath);
					// The formula is compiled separately from the assignment, so a missing schema
					// only replaces the right-hand side with a throwing expression of the result
					// type.
					string formulaItemBody = ExecuteAndCatchEntityException(functionToExecute: () =>
						ConvertFormulaTaskBodyToCode(processSchema, processFormulaTask.Body), resultParameterType);
					var formulaTaskBody = new Collection<string> {
						$"var {localVariableName} = {formulaItemBody};",
						$"{resultParameterReferencePath} = ({resultParameterType.ToString()}){localVariableName};",
						"return true;"
					};
					methodCollection.Add(new MethodCollectionItem(processFormulaTask.Name + "Execute", false,
						"bool", "ProcessExecutingContext context", false, string.Empty, formulaTaskBody));
				} else if (process is ProcessSchemaScriptTask scriptTask && !scriptTask.IsInherited
						   && !scriptTask.UseFlowEngineScriptVersion) {
					// An empty script body still yields a valid method that returns true.
					Collection<string> scriptTaskBody = new Collection<string> {string.IsNullOrEmpty(scriptTask.Body)
						? "return true;" : scriptTask.Body};
					methodCollection.Add(new MethodCollectionItem(scriptTask.Name + "Execute", false, "bool",
						"ProcessExecutingContext context", false, string.Empty, scriptTaskBody));
				}
			}
		}

		/// <summary>
		/// Expands macros in a fixed sequence on one builder: booleans, lookups, system variables,
		/// system settings, dates, sampling columns, property values, then parameters. The sampling
		/// step receives mappingParameter, so it can resolve against that parameter's reference
		/// schema.
		/// </summary>
		private string ConvertFormulaTaskBodyToCode(ProcessSchema schema, string formulaTaskBody,
			ProcessSchemaParameter mappingParameter = null) {
			StringBuilder sb = new StringBuilder(formulaTaskBody);
			GeneratorUtilities.ConvertToCodeBooleanMacros(sb);
			GeneratorUtilities.ConvertToCodeLookupValueMacros(sb);
			GeneratorUtilities.ConvertToCodeSysVariableMacros(UserConnection, sb);
			GeneratorUtilities.ConvertToCodeSysSettingsMacros(UserConnection, sb, null);
			GeneratorUtilities.ConvertToCodeAllDateTimeValuesMacros(sb);
			GeneratorUtilities.ConvertToCodeSamplingColumnValueMacros(UserConnection, sb, schema.PackageUId,
				mappingParameter);
			GeneratorUtilities.ConvertToCodePropertyValueMacros(sb, ConvertToCodeCaptionPropertyValueMacros);
			ConvertToCodeParameterMacros(sb, schema, mappingParameter);
			string result = sb.ToString();
			// Constant-string conversion runs on the fully expanded text into a new builder, sized
			// with 64 extra characters of headroom.
			StringBuilder replacedResultSb = new StringBuilder(result.Length + 64);
			GeneratorUtilities.ConvertToCodeConstString(result, replacedResultSb);
			// When a target parameter is given, text and localizable-string targets are wrapped in
			// new LocalizableString(...). Non-class targets, such as value types, get a cast of
			// the form (alias)(expr). Other class types and object are returned as they are.
			if (mappingParameter != null) {
				DataValueType mappingDataValueType = mappingParameter.DataValueType;
				Type valueType = mappingDataValueType.ValueType;
				if (valueType.IsClass && valueType != typeof(object)) {
					if (mappingDataValueType is TextDataValueType || mappingDataValueType is LocalizableStringDataValueType) {
						return $"new LocalizableString({replacedResultSb.ToString()})";
					}
				} else {
					return $"({GeneratorUtilities.GenerateTypeAlias(mappingDataValueType.ValueType)})({replacedResultSb.ToString()})";
				}
			}
			return replacedResultSb.ToString();
		}

		/// <summary>
		/// Matches come from a snapshot of the text taken before any replacement.
		/// StringBuilder.Replace replaces every occurrence, so a macro that appears twice is fully
		/// replaced on its first match and the later match changes nothing.
		/// </summary>
		private void ConvertToCodeParameterMacros(StringBuilder code, ProcessSchema processSchema,
			ProcessSchemaParameter mappingParameter) {
			MatchCollection matches = GeneratorUtilities.GetRegexParameterMacros().Matches(code.ToString());
			foreach (Match currentMatch in matches) {
				// Exactly two groups means the whole match plus the single captured meta path; any
				// other shape is left untouched.
				if (currentMatch.Groups.Count != 2) {
					continue;
				}
				var parameter = mappingParameter ?? new ProcessSchemaParameter(processSchema);
				var assignPropertyValue = GetPropertyPathByMetaPath(parameter, currentMatch.Groups[1].Value, false, true);
				// Parentheses keep operator precedence when the property path is inserted into a
				// larger expression.
				code.Replace(currentMatch.Value, "(" + assignPropertyValue + ")");
			}
		}

		/// <summary>
		/// Return type, which has been used in the metaPath.
		/// </summary>
		
		private Type GetPropertyTypeByMetaPath(ProcessSchema currentSchema, string propertyMetaPath) {
			// An empty path has no type, so null is returned.
			if (string.IsNullOrEmpty(propertyMetaPath)) {
				return null;
			}

			// Scans every segment. A later segment of the same kind overwrites an earlier one, and
			// a failed Guid.TryParse sets that id back to Guid.Empty.
			string[] chainedItems = propertyMetaPath.Split('.');
			Type valueType = null;
			var schemaElementUid = Guid.Empty;
			var parameterUid = Guid.Empty;
			ProcessSchemaParameter processSchemaParameter = null;
			var schemaColumnUId = Guid.Empty;
			BaseProcessSchemaElement baseProcessSchemaElement = null;
			ProcessSchemaParameterCollection parameters = currentSchema.Parameters;
			foreach (var item in chainedItems) {
				Match nameMatch = GeneratorUtilities.GetRegexPropertyNameParser().Match(item);
				if (nameMatch.Success) {
					string propertyName = nameMatch.Groups["PropertyName"].Value;
					string metaItem = nameMatch.Groups["Item"].Value;
					if (string.Equals(propertyName, "Element")) {
						Guid.TryParse(metaItem, out schemaElementUid);
					} else if (string.Equals(propertyName, "Parameter")) {
						Guid.TryParse(metaItem, out parameterUid);
					} else if (string.Equals(propertyName, "EntityColumn")) {
						Guid.TryParse(metaItem, out schemaColumnUId);
					}
				}
			}

			// An element id moves the parameter lookup to that element's parameters, but only when
			// the element is parametrized. Otherwise the process-level parameters are still used.
			if (schemaElementUid.IsNotEmpty()) {
				baseProcessSchemaElement = currentSchema.GetBaseElementByUId(schemaElementUid);
				if (baseProcessSchemaElement is IParametrizedProcessSchemaElement parametrizedSchemaElement) {
					parameters = parametrizedSchemaElement.Parameters;
				}
			}

			if (parameterUid.IsNotEmpty()) {
				processSchemaParameter = parameters.GetByUId(parameterUid);
				valueType = processSchemaParameter.DataValueType.ValueType;
			}

			// A column segment overrides the parameter's type only for entity-typed parameters
			// that have a reference schema and a column with that UId. Otherwise the parameter's
			// own value type is returned.
			if ((schemaColumnUId.IsNotEmpty()) && (processSchemaParameter != null)
				&& (processSchemaParameter.DataValueType is EntityDataValueType)
				&& (processSchemaParameter.ReferenceSchema != null)) {
				var entitySchemaColumn = processSchemaParameter.ReferenceSchema.Columns.GetByUId(schemaColumnUId);
				if (entitySchemaColumn != null) {
					valueType = entitySchemaColumn.ValueType;
				}
			}
			return valueType;
		}

		/// <summary>
		/// Builds a parameter's value as a lambda string, so "x" becomes "() =&gt; { return x; }".
		/// An empty value stays empty and gets no lambda.
		/// </summary>
		private string GenerateParameterFieldValue(BaseProcessSchema baseProcessSchema, ProcessSchemaParameter parameter) {
			ProcessSchema processSchema = (ProcessSchema)baseProcessSchema;
			string value;

			// Mapped values are adapted to the target: text parameters call ToString, and
			// localizable-string parameters wrap that in new LocalizableString(...).
			if (parameter.SourceValue.Source == ProcessSchemaParameterValueSource.Mapping) {
				value = GetPropertyPathByMetaPath(parameter, GetMetaPath(processSchema, parameter.SourceValue.Value), false, true);
				if (string.IsNullOrEmpty(value)) {
					return string.Empty;
				}
				if (parameter.DataValueType is TextDataValueType) {
					value = $"({value}).ToString()";
				} else if (parameter.DataValueType is LocalizableStringDataValueType) {
					value = $"new LocalizableString(({value}).ToString())";
				}
			} else {
				// Any source other than Mapping is treated as a formula and typed to the parameter
				// through ConvertFormulaTaskBodyToCode.
				value = ExecuteAndCatchEntityException(functionToExecute: () =>
					ConvertFormulaTaskBodyToCode(parameter.ProcessSchema, parameter.SourceValue.Value, parameter),
					parameter.DataValueType.ValueType);
			}

			if (!string.IsNullOrEmpty(value)) {
				value = $"() => {{ return {value}; }}";
			}
			return value;
		}

		private void GenerateProcessActivityParameterInitializer(ProcessSchema processSchema,
			ProcessSchemaParameterCollection parameters,
			Collection<string> advancedProperties) {
			for (int i = 0; i < parameters.Count; i++) {
				ProcessSchemaParameter parameter = parameters[i];
				string parameterFieldValue = string.Empty;
				// Only values set in this schema are emitted, and values inherited from another
				// schema are skipped.
				if (parameter.SourceValue.ModifiedInSchemaUId != processSchema.UId) {
					continue;
				}

				if (parameter.SourceValue.Source == ProcessSchemaParameterValueSource.Mapping) {
					parameterFieldValue = ExecuteAndCatchEntityException(functionToExecute: () =>
						GetPropertyPathByMetaPath(parameter, GetMetaPath(processSchema,
							parameter.SourceValue.Value), false, true), parameter.DataValueType.ValueType);
					// The field name is an underscore followed by the lower-camel-case parameter
					// name, and the field is assigned a parameterless lambda.
					advancedProperties.Add($"_{StringUtilities.ToLowerCamelCase(parameter.Name)} = () => " +
					                       $"{parameterFieldValue}");
				} else if (parameter.SourceValue.Source == ProcessSchemaParameterValueSource.Script) {
					parameterFieldValue = ExecuteAndCatchEntityException(functionToExecute: () =>
						ConvertFormulaTaskBodyToCode(processSchema, parameter.SourceValue.Value, parameter),
						parameter.DataValueType.ValueType);
					advancedProperties.Add($"_{StringUtilities.ToLowerCamelCase(parameter.Name)} = () => " +
					                       $"{parameterFieldValue}");
				} else if ((parameter.SourceValue.Source == ProcessSchemaParameterValueSource.ConstValue) &&
				           (parameter.DataValueType is EntityColumnMappingCollectionDataValueType)) {
					// Constant column-mapping parameters contribute one initializer per resolvable
					// column. If nothing can be deserialized, the whole parameter is skipped.
					EntityColumnMappingCollection columnMappings =
						EntityColumnMappingCollection.DeserializeValue(parameter.SourceValue);
					if (columnMappings == null) {
						continue;
					}

					foreach (EntityColumnMappingItem columnMapping in columnMappings) {
						ProcessSchemaParameterValue parameterValue = columnMapping.Value;
						// A missing column skips only that mapping, and the remaining columns are
						// still generated.
						if (!TryFindSchemaColumn(parameter, columnMapping, out EntitySchemaColumn column)) {
							ProcessDesignLog.Warn($"Can't find schema column '{columnMapping.ColumnMetaPath}' " +
							                      $"in schema '{columnMapping.SchemaUId}'. " +
							                      "Skipping mapping generation.");
							continue;
						}

						string columnValueTypeAlias = GeneratorUtilities.GenerateTypeAlias(column.DataValueType.ValueType);
						string columnPropertyName = GenerateEntityColumnMappingFieldName(parameter.Name, column.Name);
						// Mapping and Script give parameterless lambdas, SamplingEntityMapping
						// gives a lambda taking an Entity, and the system value and system setting
						// sources give cast lookups. Any other source adds nothing.
						switch (parameterValue.Source) {
							case ProcessSchemaParameterValueSource.Mapping:
								string mappingValue = ExecuteAndCatchEntityException(functionToExecute: () =>
									GetPropertyPathByMetaPath(parameter, GetMetaPath(processSchema,
										parameterValue.MetaPath), false, true), column.DataValueType.ValueType);
								advancedProperties.Add($"{columnPropertyName} = () => {mappingValue}");
								break;
							case ProcessSchemaParameterValueSource.Script:
								// A throwaway parameter with a fresh UId carries the column's
								// type, so ConvertFormulaTaskBodyToCode casts or wraps the script
								// result to match the column.
								var mappingParameterScript = new ProcessSchemaParameter(parameter.ProcessSchema) {
									UId = Guid.NewGuid(),
									DataValueType = column.DataValueType
								};
								string scriptValue = ExecuteAndCatchEntityException(functionToExecute: () =>
										ConvertFormulaTaskBodyToCode(parameter.ProcessSchema, parameterValue.Value,
											mappingParameterScript),
									column.DataValueType.ValueType);
								advancedProperties.Add($"{columnPropertyName} = () => {scriptValue}");
								break;
							case ProcessSchemaParameterValueSource.SamplingEntityMapping:
								// This temporary parameter also carries the reference schema, so
								// the sampling-column macros resolve against the sampled entity's
								// schema.
								var mappingParameter = new ProcessSchemaParameter(parameter.ProcessSchema) {
									UId = Guid.NewGuid(),
									DataValueType = column.DataValueType,
									ReferenceSchemaUId = parameterValue.ReferenceSchemaUId
								};
								string samplingEntityValue = ExecuteAndCatchEntityException(functionToExecute: () =>
									ConvertFormulaTaskBodyToCode(parameter.ProcessSchema, parameterValue.Value,
												mappingParameter),
										column.DataValueType.ValueType);
								advancedProperties.Add($"{columnPropertyName} = (Entity entity) => " +
														 $"{samplingEntityValue}");
								break;
							case ProcessSchemaParameterValueSource.SystemValue:
								// The system value identifier is emitted as a Guid literal, and
								// the result is cast to the column's type alias.
								advancedProperties.Add($"{columnPropertyName} = () => " +
													 $"({columnValueTypeAlias})" +
													 $"UserConnection.SystemValueManager.GetValue(UserConnection, " +
													 $"{GeneratorUtilities.GenerateValue(columnMapping.Value.Value, null, typeof(Guid))})");
								break;
							case ProcessSchemaParameterValueSource.SystemSetting:
								// The setting code is emitted as a string literal, and the result
								// is cast to the column's type alias.
								advancedProperties.Add($"{columnPropertyName} = () => " +
													 $"({columnValueTypeAlias})" +
													 $"DorraVex.Core.Configuration.SysSettings.GetValue(UserConnection, " +
													 $"{GeneratorUtilities.GenerateValue(columnMapping.Value.Value, null, typeof(string))})");
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a user task property whose type comes from the task's schema, falling back to
		/// ProcessUserTask. Parameter initializers and any allowed-results method are included in
		/// the generated type.
		/// </summary>
		private void WriteProcessUserTaskProperties(GeneratorContext context,
			Collection<PropertyCollectionItem> publicProperties, ProcessSchemaUserTask task) {
			string taskName = task.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(taskName);
			string baseClassName = "ProcessUserTask";
			if (task.Schema != null) {
				baseClassName = task.Schema.Name;
			}
			Collection<MethodCollectionItem> methodCollection = new Collection<MethodCollectionItem>();

			// Allowed results are collected only when the task has no default outgoing flow. They
			// are the distinct result ids that any outgoing conditional flow selects for this
			// task, so a result used by two flows appears once.
			if (!task.GetOutgoingsDefaultFlows().GetEnumerator().MoveNext()) {
				Collection<Guid> selectedValuesList = new Collection<Guid>();
				foreach (ProcessSchemaConditionalFlow outgoingsConditionalFlow in task.GetOutgoingsConditionalFlows()) {
					if (outgoingsConditionalFlow.ProcessActivitiesSelectedResults.ContainsKey(task.UId)) {
						foreach (Guid resultValue in outgoingsConditionalFlow.ProcessActivitiesSelectedResults[task.UId])
						{
							if (!selectedValuesList.Contains(resultValue)) {
								selectedValuesList.Add(resultValue);
							}
						}
					}
				}

				if (selectedValuesList.Count > 0) {
					var methodBody = new Collection<string> {
						$"return \"{ServiceStackTextHelper.Serialize(selectedValuesList).Replace("\"", "\\\"")}\";"
					};
					methodCollection.Add(new MethodCollectionItem("GetResultAllowedValues", true, "string",
						string.Empty, false, string.Empty, methodBody));
				}
			}

			Collection<string> advancedProperties = new Collection<string>();
			ProcessSchema processSchema = task.ProcessSchema;
			GenerateProcessActivityParameterInitializer(processSchema, task.Parameters, advancedProperties);
			string taskReferencedClass = null;
			// For user-task schemas, the referenced class is the name of the lane that contains
			// the task, if one is found.
			if (task.Schema != null && task.Schema.IsUserTask) {
				var lane = ProcessGenerator.FindProcessSchemaLane(processSchema, task.ContainerUId);
				if (lane != null) {
					taskReferencedClass = lane.Name;
				}
			}
			Collection<string> fieldPropertyInitializer = GenerateProcessActivityConstructorBody(task, fieldName,
				advancedProperties, null, null, taskReferencedClass);
			string propertyType = WriteFlowNodePropertyType(context, task, fieldPropertyInitializer, baseClassName,
				methodCollection);

			// A lazy getter: the instance is created on first access and stored in the field, and
			// its ExecutedEventHandler is wired to OnExecuted.
			Collection<string> body = new Collection<string> {
				$"return {fieldName} ?? ({fieldName} = new {propertyType}(UserConnection, this) " +
				$"{{ ExecutedEventHandler = OnExecuted }});"
			};
			publicProperties.Add(new PropertyCollectionItem(taskName, propertyType, body,
				new FieldToken(fieldName, propertyType, GeneratorTokenVisibility.Private)));
		}

		/// <summary>
		/// Tokens always use the ProcessToken type, with an initializer built from the token and
		/// UserConnection.
		/// </summary>
		private void WriteProcessToken(Collection<PropertyCollectionItem> publicProperties, ProcessSchemaToken token) {
			string tokenName = token.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(tokenName);
			publicProperties.Add(new PropertyCollectionItem(tokenName, "ProcessToken",
				GenerateFlowElementObjectInitializer(token, fieldName, "ProcessToken", null, null, null,
					"UserConnection"), new FieldToken(fieldName, "ProcessToken")));
		}

		/// <summary>
		/// Hands the parameter to ProcessPropertyGenerator, passing GenerateParameterFieldValue as
		/// its value callback. The tuple keeps a descriptor and no expression.
		/// </summary>
		private void FillPropertiesInitialData(Collection<Tuple<string, string, PropertyCollectionItem>> initialData,
			ProcessSchemaSubProcess subProcess, ProcessSchemaParameter parameter) {
			var generator = new ProcessPropertyGenerator(UserConnection, parameter, subProcess, GenerateParameterFieldValue);
			generator.Generate();
			Tuple<string, string, PropertyCollectionItem> tupleProperty = new Tuple<string, string, PropertyCollectionItem>(
				parameter.Name, null, generator.PropertyDescriptor);
			initialData.Add(tupleProperty);
		}

		/// <summary>
		/// Each tuple is (parameter name, value expression, property descriptor). Mapping and
		/// Script produce an expression with a null descriptor; ConstValue, SystemSetting and
		/// SystemValue produce a descriptor with a null expression. Any other source is dropped, as
		/// are values set in another schema.
		/// </summary>
		private Collection<Tuple<string, string, PropertyCollectionItem>> GetSubProcessInitialData(
			ProcessSchemaSubProcess subProcess) {
			Collection<Tuple<string, string, PropertyCollectionItem>> initialData =
				new Collection<Tuple<string, string, PropertyCollectionItem>>();
			HashSet<ProcessSchemaParameterValueSource> propertyTypesList = new HashSet<ProcessSchemaParameterValueSource>()
			{
				ProcessSchemaParameterValueSource.ConstValue,
				ProcessSchemaParameterValueSource.SystemSetting,
				ProcessSchemaParameterValueSource.SystemValue
			};
			ProcessSchema processSchema = subProcess.ProcessSchema;
			foreach (ProcessSchemaParameter parameter in subProcess.Parameters) {
				ProcessSchemaParameterValue parameterValue = parameter.SourceValue;
				if (parameterValue.ModifiedInSchemaUId != processSchema.UId) {
					continue;
				}

				switch (parameterValue.Source) {
					case ProcessSchemaParameterValueSource.Mapping:
						string metaPath = GetMetaPath(processSchema, parameterValue.Value);
						string propertyValue = ExecuteAndCatchEntityException(functionToExecute: () =>
							GetPropertyPathByMetaPath(parameter, metaPath, false, true), parameter.DataValueType.ValueType);
						Tuple<string, string, PropertyCollectionItem> tupleProperty = new Tuple<string, string,
							PropertyCollectionItem>(parameter.Name, propertyValue, null);
						initialData.Add(tupleProperty);
						break;
					case ProcessSchemaParameterValueSource.Script:
						string formulaItemBody = ExecuteAndCatchEntityException(functionToExecute: () =>
								ConvertFormulaTaskBodyToCode(parameter.ProcessSchema, parameterValue.Value, parameter),
								parameter.DataValueType.ValueType);
						Tuple<string, string, PropertyCollectionItem> tupleScriptProperty = new Tuple<string, string,
							PropertyCollectionItem>(parameter.Name, formulaItemBody, null);
						initialData.Add(tupleScriptProperty);
						break;
					default:
						if (propertyTypesList.Contains(parameterValue.Source)) {
							FillPropertiesInitialData(initialData, subProcess, parameter);
						}
						break;
				}
			}
			return initialData;
		}

		/// <summary>
		/// Without a sub-process schema, the property is typed ProcessFlowElement and has an empty
		/// body. With one, a dedicated class is generated first, and its name becomes the type of a
		/// lazily created, OnExecuted-wired instance.
		/// </summary>
		private void WriteProcessSubProcessProperties(GeneratorContext context,
			Collection<PropertyCollectionItem> publicProperties, ProcessSchemaSubProcess subProcess) {
			Collection<string> fieldPropertyInitializer = new Collection<string>();
			string subProcessName = subProcess.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(subProcessName);
			string propertyType = "ProcessFlowElement";
			if (subProcess.Schema != null) {
				var initialData = GetSubProcessInitialData(subProcess);
				var generator = new SubProcessClassGenerator(context, subProcess, initialData);
				generator.WriteClass();
				propertyType = generator.ClassName;
				fieldPropertyInitializer.Add($"return {fieldName} ?? (({fieldName}) = new {propertyType}(UserConnection, this) " +
				                             $"{{ ExecutedEventHandler = OnExecuted }});");
			}
			publicProperties.Add(new PropertyCollectionItem(subProcessName, propertyType, fieldPropertyInitializer,
				new FieldToken(fieldName, propertyType)));
		}

		/// <summary>
		/// The initializer always sets MatchBranchingDecisions, and adds the selected-results
		/// initializer only when that text is non-empty.
		/// </summary>
		private void WriteProcessConditionalFlowProperties(GeneratorContext context,
			Collection<PropertyCollectionItem> publicProperties, ProcessSchemaConditionalFlow conditionalFlow) {
			string conditionalFlowName = conditionalFlow.Name;
			string fieldName = $"_{StringUtilities.ToLowerCamelCase(conditionalFlowName)}";
			string propertyType = nameof(ProcessConditionalFlow);
			var fieldPropertyInitializer = new Collection<string>() {
				CreateBranchingDecisionPropertyInitializer(conditionalFlow.MatchBranchingDecisions,
					"MatchBranchingDecisions", context.LevelTabs) };
			string selectedValuesInit = CreateSelectedResultsPropertyInitializer(conditionalFlow, context.LevelTabs);
			if (!string.IsNullOrEmpty(selectedValuesInit)) {
				fieldPropertyInitializer.Add(selectedValuesInit);
			}
			publicProperties.Add(new PropertyCollectionItem(conditionalFlowName, propertyType,
				GenerateFlowElementObjectInitializer(conditionalFlow, fieldName, propertyType,
					fieldPropertyInitializer),
				new FieldToken(fieldName, propertyType)));
		}
	}
}
