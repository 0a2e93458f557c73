/*
 * Validates the parameter values of a process schema after generating its flow schema through a
 * wrapper. Checks run in stages: first any mapped parameter bound to its own path, then mapping
 * direction, type compatibility and script expressions of the mapped parameters, and last the
 * script values of the schema's own parameters and of each parametrized element. Results build up
 * in the linked list of the generation result; the first two stages end validation early and fold
 * the collected results into an error message. ValidateFormulaValue repeats the generation step
 * for a single formula and picks a type check or an expression check from the parameter's source.
 * Every check is static and takes the provider and the parameter map as arguments; the instance
 * keeps only the user connection.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Правило валидации значений параметров схемы процесса.
	/// </summary>
	internal class ParameterValuesValidationRule : ProcessSchemaValidationRule<BaseProcessSchema>
	{

		#region Constants: Private

		/// <summary>
		/// Joins element, parameter and column names in messages; for example, element "Task1" and
		/// parameter "Amount" give "Task1.Amount".
		/// </summary>
		private const string NameDelimiter = ".";

		/// <summary>
		/// Resource manager for most localizable messages here; the expression failure message in
		/// ValidateParameterValue reads from its own script engine resource manager instead.
		/// </summary>
		private const string ResourceManagerName = "DorraVex.Core";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Validate uses it to build the flow schema generator and to reach the data value type
		/// manager.
		/// </summary>
		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		public ParameterValuesValidationRule(BaseProcessSchema schema, UserConnection userConnection) : base(schema) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Creates a map info from the path. If the path carries no schema element UId, the message
		/// names only the parameter. Otherwise it names the element the generator returns for that
		/// UId, followed by the parameter.
		/// </summary>
		private static string GetCircularDependencyExceptionMessage(IFlowSchemaGenerator generator, string mapPath,
			ProcessParameterInfo parameterInfo) {
			var mapInfo = FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(mapPath);
			var schemaElementUId = mapInfo.SchemaElementUId;
			if (GuidUtilities.IsEmpty(schemaElementUId)) {
				return string.Format(new LocalizableString(ResourceManagerName,
					"FlowSchemaGenerator.Exception.ParameterValueHasCircularBinding"), parameterInfo.Name);
			}
			IProcessElementMetaInfo schemaElement =
				generator.GetParametrizedProcessSchemaElement(schemaElementUId);
			return string.Format(new LocalizableString(ResourceManagerName,
				"FlowSchemaGenerator.Exception.ElementParameterValueHasCircularBinding"), schemaElement.Name,
				parameterInfo.Name);
		}

		/// <summary>
		/// Resolves the entity schema behind a column mapping through a temporary parameter that is
		/// attached to the process schema and points at the mapping's schema UId, then reads its
		/// ReferenceSchema.
		/// </summary>
		private static EntitySchema GetEntitySchema(BaseProcessSchema baseProcessSchema,
			EntityColumnMappingItem columnMapping) {
			ProcessSchemaParameter parameter =
				new ProcessSchemaParameter(baseProcessSchema) {
					ParentMetaSchema = baseProcessSchema,
					ReferenceSchemaUId = columnMapping.SchemaUId
				};
			return parameter.ReferenceSchema;
		}

		/// <summary>
		/// Joins the collected messages with newlines into Message and marks the result as an
		/// error. The interpretable-only setting decides whether ErrorMessages or ValidatorInfo is
		/// joined. The same instance is returned.
		/// </summary>
		private static IProcessValidationResult GetErrorValidationResult(ProcessValidationResult validationResult) {
			IList<string> errorMessages =
				GlobalAppSettings.FeatureUseInterpretableProcessOnly
					? validationResult.ErrorMessages
					: validationResult.ValidatorInfo;
			validationResult.Message = string.Join(Environment.NewLine, errorMessages);
			validationResult.MessageType = MessageType.Error;
			return validationResult;
		}

		private static bool GetIsEntityCollectionDataValueType(Guid dataValueTypeUId) {
			return dataValueTypeUId == DataValueType.EntityCollectionDataValueTypeUId;
		}

		private static bool GetIsEntityColumnMappingCollectionDataValueType(Guid dataValueTypeUId) {
			return dataValueTypeUId == DataValueType.EntityColumnMappingCollectionDataValueTypeUId;
		}

		/// <summary>
		/// Returns true only when the map path names a schema element, the generator finds the
		/// parameter for it, and that parameter has the entity column mapping collection type.
		/// Paths with an empty element UId give false.
		/// </summary>
		private static bool GetIsEntityColumnMappingCollectionDataValueType(IFlowSchemaGenerator generator,
			string mapPath) {
			ProcessParameterMapInfo mapInfo = FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(mapPath);
			if (GuidUtilities.IsEmpty(mapInfo.SchemaElementUId)) {
				return false;
			}
			ProcessSchemaParameter schemaElementParameter = generator.FindProcessSchemaParameter(mapInfo);
			return schemaElementParameter != null &&
				GetIsEntityColumnMappingCollectionDataValueType(schemaElementParameter.DataValueTypeUId);
		}

		/// <summary>
		/// Accepts string and LocalizableString in either direction. Any other pair gives false,
		/// including two identical types, which callers check separately.
		/// </summary>
		private static bool GetIsImplicitlyCastCompatibleTypesForString(Type fromType, Type toType) {
			return fromType == typeof(string) && toType == typeof(LocalizableString) ||
				toType == typeof(string) && fromType == typeof(LocalizableString);
		}

		/// <summary>
		/// Parses the value into map data and asks the generator whether it is a direct binding to
		/// a parameter rather than an expression.
		/// </summary>
		private static bool GetIsProcessParameterBinding(ProcessSchemaParameterValue parameterValue) {
			LinkedList<ProcessParameterMapInfo> parameterMapData =
				BaseFlowSchemaGenerator<ProcessSchema>.GetParameterMapData(parameterValue.Value);
			return BaseFlowSchemaGenerator<ProcessSchema>.GetIsProcessParameterBinding(parameterMapData,
				parameterValue.Value);
		}

		private static bool GetIsScriptOrMappingParameterValueSource(ProcessSchemaParameterValueSource source) {
			return source == ProcessSchemaParameterValueSource.Script
				|| source == ProcessSchemaParameterValueSource.Mapping;
		}

		/// <summary>
		/// Finds the element from the map key. An empty element UId leaves the element null, so the
		/// parameter's own data value type decides.
		/// </summary>
		private static Type GetParameterValueType(KeyValuePair<string, ProcessParameterInfo> parameterData,
			IFlowSchemaGenerator generator, DataValueTypeManager dataValueTypeManager) {
			Guid schemaElementUId =
				FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(parameterData.Key).SchemaElementUId;
			IProcessElementMetaInfo schemaElement = GuidUtilities.IsNotEmpty(schemaElementUId)
				? generator.GetParametrizedProcessSchemaElement(schemaElementUId)
				: null;
			return GetParameterValueType(schemaElement, generator, dataValueTypeManager, parameterData.Value);
		}

		/// <summary>
		/// When the generator reports a result parameter value type for the element, that type
		/// takes priority over the parameter's declared data value type.
		/// </summary>
		private static Type GetParameterValueType(IProcessElementMetaInfo parametrizedSchemaElement,
			IFlowSchemaGenerator generator, DataValueTypeManager dataValueTypeManager,
			ProcessParameterInfo parameterInfo) {
			if (parametrizedSchemaElement != null &&
				TryGetResultParameterValueType(parametrizedSchemaElement, generator, out Type type)) {
				return type;
			}
			DataValueType dataValueType = dataValueTypeManager.GetInstanceByUId(parameterInfo.DataValueTypeUId);
			return dataValueType.ValueType;
		}

		private static bool TryGetResultParameterValueType(IProcessElementMetaInfo parametrizedSchemaElement,
			IFlowSchemaGenerator generator, out Type type) {
			return generator.TryGetResultParameterValueType(parametrizedSchemaElement.UId, out type);
		}

		/// <summary>
		/// Runs ValidateParameterValues for each parametrized element the generator lists, skipping
		/// those whose BpmnElementName is "ST", and joins the results in the generator's order.
		/// </summary>
		private static List<IProcessValidationResult> ValidateElementsParameterValues(
			ProcessParameterValueProvider provider, Dictionary<string, ProcessParameterInfo> parameterMappings) {
			var results = new List<IProcessValidationResult>();
			foreach (IProcessElementMetaInfo parametrizedSchemaElement in provider.FlowSchemaGenerator
				.GetParametrizedSchemaElements()) {
				if (parametrizedSchemaElement.BpmnElementName == "ST") {
					continue;
				}
				IEnumerable<IProcessValidationResult> elementValidationResults =
					ValidateParameterValues(provider, parameterMappings, parametrizedSchemaElement);
				results.AddRange(elementValidationResults);
			}
			return results;
		}

		/// <summary>
		/// An empty serialized source value gives an empty list. Otherwise the mappings are
		/// deserialized, and each mapping whose value is a script but not a plain parameter binding
		/// is checked against the value type of its column. Each such check is named
		/// "Parameter.Column" and prefixed with the element name.
		/// </summary>
		private static IEnumerable<IProcessValidationResult> ValidateEntityColumnMappings(
			ProcessParameterValueProvider provider, IProcessElementMetaInfo parametrizedSchemaElement,
			ProcessSchemaParameter schemaParameter) {
			var validationResultLinkedList = new LinkedList<IProcessValidationResult>();
			if (StringUtilities.IsNullOrEmpty(schemaParameter.SourceValue.Value)) {
				return validationResultLinkedList;
			}
			EntityColumnMappingCollection mappings =
				EntityColumnMappingCollection.DeserializeValue(schemaParameter.SourceValue);
			BaseProcessSchema baseProcessSchema = schemaParameter.BaseProcessSchema;
			foreach (EntityColumnMappingItem mappingItem in mappings) {
				ProcessSchemaParameterValue columnMappingValue = mappingItem.Value;
				if (columnMappingValue.Source == ProcessSchemaParameterValueSource.Script
					&& !GetIsProcessParameterBinding(columnMappingValue)) {
					EntitySchemaColumn entitySchemaColumn = GetEntitySchema(baseProcessSchema, mappingItem)
						.GetSchemaColumnByMetaPath(mappingItem.ColumnMetaPath);
					Type valueType = entitySchemaColumn.ValueType;
					string schemaParameterName = schemaParameter.Name + NameDelimiter + entitySchemaColumn.Name;
					IProcessValidationResult validationResult = ValidateParameterValue(provider,
						parametrizedSchemaElement.Name, schemaParameterName, valueType, columnMappingValue.Value);
					if (validationResult != null) {
						validationResultLinkedList.AddLast(validationResult);
					}
				}
			}
			return validationResultLinkedList;
		}

		/// <summary>
		/// Handles only Script and Mapping sources and skips entity column mapping collections,
		/// whether the parameter has that type itself or its path leads to an element parameter of
		/// that type. For each remaining parameter the steps are: a direction check, then a type
		/// check for mapped parameters, or for scripts an expression check followed by an entity
		/// collection check. Everything is added to the list owned by the returned result.
		/// </summary>
		private static ProcessValidationResult ValidateParametersMapping(ProcessParameterValueProvider provider,
			DataValueTypeManager typeManager, Dictionary<string, ProcessParameterInfo> parametersInfo) {
			var validationResultLinkedList = new LinkedList<IProcessValidationResult>();
			IFlowSchemaGenerator generator = provider.FlowSchemaGenerator;
			var result = new ProcessValidationResult {
				Results = validationResultLinkedList
			};
			foreach (var parameterData in parametersInfo) {
				ProcessParameterInfo parameterInfo = parameterData.Value;
				ProcessSchemaParameterValueSource source = parameterInfo.Source;
				if (!GetIsScriptOrMappingParameterValueSource(source)
					|| GetIsEntityColumnMappingCollectionDataValueType(parameterInfo.DataValueTypeUId)
					|| GetIsEntityColumnMappingCollectionDataValueType(generator, parameterData.Key)) {
					continue;
				}
				FillValidationResultParameterDirections(validationResultLinkedList, source, parameterData, generator);
				// Once the result reports errors the loop ends, and later parameters stay
				// unchecked.
				if (result.HasErrors) {
					break;
				}
				// Mapped parameters get only the type compatibility check; the expression
				// validation below is for script sources.
				if (source == ProcessSchemaParameterValueSource.Mapping) {
					FillValidationResultParameterMappingTypes(validationResultLinkedList, typeManager, parametersInfo,
						parameterData, generator);
					continue;
				}
				Type valueParameterType = GetParameterValueType(parameterData, generator, typeManager);
				IProcessValidationResult validationResult = ValidateParameterValue(provider, parameterData,
					valueParameterType);
				// A failed expression skips the entity collection check for that parameter.
				if (validationResult != null) {
					validationResultLinkedList.AddLast(validationResult);
					continue;
				}
				IEnumerable<IProcessValidationResult> sourceValidationResultList = ValidateParameterValueTypes(
					parametersInfo, parameterInfo);
				CollectionUtilities.AddRange(validationResultLinkedList, sourceValidationResultList);
			}
			return result;
		}

		/// <summary>
		/// Appends the type check result even when it carries no message.
		/// </summary>
		private static void FillValidationResultParameterMappingTypes(
			LinkedList<IProcessValidationResult> results, DataValueTypeManager typeManager,
			Dictionary<string, ProcessParameterInfo> parametersInfo, KeyValuePair<string, ProcessParameterInfo> parameterData,
			IFlowSchemaGenerator generator) {
			IProcessValidationResult validationTypesResult = ValidateParameterMappingTypes(
				typeManager, parameterData, generator, parametersInfo);
			results.AddLast(validationTypesResult);
		}

		/// <summary>
		/// An empty initial value gives an empty result. For a Mapping source the initial value is
		/// a single map path. For a Script source every map path referenced in the expression is
		/// checked in order, stopping at the first error. The result of the last path checked is
		/// returned.
		/// </summary>
		private static IProcessValidationResult ValidateParameterDirection(ProcessSchemaParameterValueSource source,
			KeyValuePair<string, ProcessParameterInfo> parameterData, IFlowSchemaGenerator generator) {
			ProcessParameterInfo parameterInfo = parameterData.Value;
			string parameterSource = parameterInfo.InitialValue;
			var result = new ProcessValidationResult();
			if (StringUtilities.IsNullOrEmpty(parameterSource)) {
				return result;
			}
			if (source == ProcessSchemaParameterValueSource.Mapping) {
				ProcessParameterMapInfo mapInfo = FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(parameterSource);
				result = GetParameterDirectionValidationResult(generator, parameterData, mapInfo);
				return result;
			}
			LinkedList<ProcessParameterMapInfo> mapData = BaseFlowSchemaGenerator<BaseProcessSchema>
				.GetParameterMapData(parameterSource);
			foreach (ProcessParameterMapInfo mapInfo in mapData) {
				result = GetParameterDirectionValidationResult(generator, parameterData, mapInfo);
				if (result.HasErrors) {
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Reports an error only when the target path belongs to a schema element and that element
		/// parameter's direction is In. Paths with an empty element UId return an empty result. The
		/// message arguments are the target parameter, the target element, the source parameter and
		/// the source element; the source element name stays empty for process-level keys.
		/// </summary>
		private static ProcessValidationResult GetParameterDirectionValidationResult(IFlowSchemaGenerator generator,
			KeyValuePair<string, ProcessParameterInfo> parameterData, ProcessParameterMapInfo targetMapInfo) {
			ProcessSchemaParameter schemaElementParameter = generator.FindProcessSchemaParameter(targetMapInfo);
			var result = new ProcessValidationResult();
			if (GuidUtilities.IsEmpty(targetMapInfo.SchemaElementUId)) {
				return result;
			}
			if (schemaElementParameter.Direction == ProcessSchemaParameterDirection.In) {
				string targetName =
					generator.GetParametrizedProcessSchemaElement(targetMapInfo.SchemaElementUId).Name;
				ProcessParameterMapInfo mapInfo =
					FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(parameterData.Key);
				var sourceName = string.Empty;
				if (GuidUtilities.IsNotEmpty(mapInfo.SchemaElementUId)) {
					sourceName = generator.GetParametrizedProcessSchemaElement(mapInfo.SchemaElementUId).Name;
				}
				string message = string.Format(new LocalizableString(ResourceManagerName,
					"ParameterValuesValidationRule.Exception.InvalidParameterMappingDirection"),
					schemaElementParameter.Name, targetName, parameterData.Value.Name, sourceName);
				result.Message = message;
				// The direction error is always marked Interpretable, whatever the
				// interpretable-only setting.
				result.ExecutionMode = ExecutionMode.Interpretable;
				result.MessageType = MessageType.Error;
			}
			return result;
		}

		/// <summary>
		/// The direction check runs only when direction verification is enabled in the global
		/// settings; its result is then always appended, even when it is empty.
		/// </summary>
		private static void FillValidationResultParameterDirections(LinkedList<IProcessValidationResult> results,
			ProcessSchemaParameterValueSource source, KeyValuePair<string, ProcessParameterInfo> parameterData,
			IFlowSchemaGenerator generator) {
			if (GlobalAppSettings.FeatureUseVerificationOfProcessParameterDirection) {
				IProcessValidationResult result = ValidateParameterDirection(source, parameterData, generator);
				results.AddLast(result);
			}
		}

		/// <summary>
		/// The source parameter's InitialValue must be a key in parametersInfo, because the
		/// dictionary indexer throws otherwise. The bound parameter's value type is fromType.
		/// Identical types, the string/LocalizableString pair and the int and list rules of
		/// ProcessExpressionHelper all pass with an empty result. Any other pair gets an error
		/// message built by getMessage from the two type names.
		/// </summary>
		private static IProcessValidationResult ValidateParameterBindingValueTypes(DataValueTypeManager typeManager,
			Dictionary<string, ProcessParameterInfo> parametersInfo, ProcessParameterInfo sourceParameterInfo,
			Type toType, Func<string, string, string> getMessage) {
			string parameterBindingInitialValue = sourceParameterInfo.InitialValue;
			ProcessParameterInfo targetParameterInfo = parametersInfo[parameterBindingInitialValue];
			Type fromType = typeManager.GetInstanceByUId(targetParameterInfo.DataValueTypeUId).ValueType;
			var result = new ProcessValidationResult();
			if (fromType == toType
				|| GetIsImplicitlyCastCompatibleTypesForString(fromType, toType)
				|| ProcessExpressionHelper.GetIsImplicitlyCastCompatibleTypesForInt(fromType, toType)
				|| ProcessExpressionHelper.GetIsImplicitlyCastCompatibleTypesForList(fromType, toType)) {
				return result;
			}
			result.Message = getMessage(fromType.Name, toType.Name);
			result.ExecutionMode = GlobalAppSettings.FeatureUseInterpretableProcessOnly
				? ExecutionMode.Interpretable
				: ExecutionMode.Compile;
			result.MessageType = MessageType.Error;
			return result;
		}

		/// <summary>
		/// toType is the value type of the mapped parameter. The message names the process item the
		/// generator finds for the key, or else the parameter's name.
		/// </summary>
		private static IProcessValidationResult ValidateParameterMappingTypes(DataValueTypeManager typeManager,
			KeyValuePair<string, ProcessParameterInfo> parameterData, IFlowSchemaGenerator generator,
			Dictionary<string, ProcessParameterInfo> parametersInfo) {
			ProcessParameterInfo parameterInfo = parameterData.Value;
			Type toType = GetParameterValueType(parameterData, generator, typeManager);
			return ValidateParameterBindingValueTypes(typeManager, parametersInfo, parameterInfo, toType,
				(fromTypeName, toTypeName) => {
				const string localizableStringName = "FlowSchemaGenerator.Exception.CannotImplicitlyConvertTypeForItem";
				bool parameterInfoFound =
					generator.TryGetProcessItemName(parameterData.Key, out string itemName);
				if (!parameterInfoFound) {
					itemName = parameterInfo.Name;
				}
				return string.Format(
				new LocalizableString(ResourceManagerName, localizableStringName), fromTypeName, toTypeName, itemName);
			});
		}

		/// <summary>
		/// Returns null when the expression validates against the type. On failure the message is
		/// "Element.Parameter [reason]", or "Parameter [reason]" when there is no element name. A
		/// ValidateExpressionException builds the reason from the expression and its message; any
		/// other exception supplies its own message.
		/// </summary>
		private static IProcessValidationResult ValidateParameterValue(ProcessParameterValueProvider provider,
			string schemaElementName, string schemaParameterName, Type type, string value) {
			string validationMessage;
			try {
				provider.ValidateExpression(value, type);
				return null;
			} catch (ValidateExpressionException e) {
				validationMessage = string.Format(new LocalizableString("DorraVex.Core.ScriptEngine",
					"ScriptEngine.Exception.ExecutingExpression"), e.Expression, e.Message);
			} catch (Exception e) {
				validationMessage = e.Message;
			}
			string parameterNames = StringUtilities.IsNullOrEmpty(schemaElementName)
				? schemaParameterName
				: string.Join(NameDelimiter, schemaElementName, schemaParameterName);
			// With an empty reason the message is just the names, without brackets.
			if (StringUtilities.IsNotNullOrEmpty(validationMessage)) {
				parameterNames = $"{parameterNames} [{validationMessage}]";
			}
			var result = new ProcessValidationResult {
				Message = parameterNames,
				MessageType = MessageType.Error,
				ExecutionMode = GlobalAppSettings.FeatureUseInterpretableProcessOnly
					? ExecutionMode.Interpretable
					: ExecutionMode.Compile
			};
			return result;
		}

		/// <summary>
		/// Process-level keys have an empty element UId, so the element name stays null and the
		/// message carries only the parameter name.
		/// </summary>
		private static IProcessValidationResult ValidateParameterValue(ProcessParameterValueProvider provider,
			KeyValuePair<string, ProcessParameterInfo> parameterData, Type type) {
			Guid schemaElementUId =
				FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(parameterData.Key).SchemaElementUId;
			IFlowSchemaGenerator generator = provider.FlowSchemaGenerator;
			string schemaElementName = null;
			if (GuidUtilities.IsNotEmpty(schemaElementUId)) {
				schemaElementName = generator.GetParametrizedProcessSchemaElement(schemaElementUId).Name;
			}
			ProcessParameterInfo parameterInfo = parameterData.Value;
			return ValidateParameterValue(provider, schemaElementName, parameterInfo.Name, type, parameterInfo.Value);
		}

		/// <summary>
		/// For elements other than "CB", paths include the element UId and messages are prefixed
		/// with the element name; "CB" elements use plain parameter paths and no prefix. Script
		/// parameters absent from the map are checked against the generator's result type when one
		/// exists, and otherwise against the declared type. Non-script parameters of the entity
		/// column mapping collection type are sent to ValidateEntityColumnMappings.
		/// </summary>
		private static List<IProcessValidationResult> ValidateParameterValues(
			ProcessParameterValueProvider provider, Dictionary<string, ProcessParameterInfo> parameterMappings,
			IProcessElementMetaInfo parametrizedElement) {
			Func<Guid, string> getParameterPath = FlowSchemaGeneratorUtilities.GetProcessParameterPath;
			string parameterName = null;
			if (parametrizedElement.BpmnElementName != "CB") {
				parameterName = parametrizedElement.Name;
				Guid schemaElementUId = parametrizedElement.UId;
				getParameterPath = parameterUId =>
					FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameterUId, schemaElementUId);
			}
			var results = new List<IProcessValidationResult>();
			foreach (ProcessSchemaParameter parameter in parametrizedElement.ForceGetParameters()) {
				ProcessSchemaParameterValue parameterValue = parameter.SourceValue;
				if (parameterValue.Source == ProcessSchemaParameterValueSource.Script) {
					string parameterPath = getParameterPath(parameter.UId);
					// Parameters present in the map are handled by ValidateParametersMapping,
					// which Validate runs first.
					if (!parameterMappings.ContainsKey(parameterPath)) {
						Type parameterType;
						if (!TryGetResultParameterValueType(parametrizedElement, provider.FlowSchemaGenerator,
							out parameterType)) {
							parameterType = parameter.DataValueType.ValueType;
						}
						IProcessValidationResult result = ValidateParameterValue(provider, parameterName,
							parameter.Name, parameterType, parameterValue.Value);
						if (result != null) {
							results.Add(result);
						}
					}
				} else {
					if (GetIsEntityColumnMappingCollectionDataValueType(parameter.DataValueTypeUId)) {
						IEnumerable<IProcessValidationResult> entityColumnMappingValidationResults =
							ValidateEntityColumnMappings(provider, parametrizedElement, parameter);
						results.AddRange(entityColumnMappingValidationResults);
					}
				}
			}
			return results;
		}

		/// <summary>
		/// Flags every mapped parameter whose value equals its own key, meaning a parameter bound
		/// directly to itself. A null value is compared as an empty string. An empty or null map
		/// gives no results.
		/// </summary>
		private static List<IProcessValidationResult> ValidateParameterValuesCircularDependency(
			IFlowSchemaGenerator generator, Dictionary<string, ProcessParameterInfo> parametersInfo) {
			var results = new List<IProcessValidationResult>();
			if (CollectionUtilities.IsNullOrEmpty(parametersInfo)) {
				return results;
			}
			foreach (var parameterData in parametersInfo) {
				ProcessParameterInfo parameterInfo = parameterData.Value;
				string sourceValue = parameterInfo.Value ?? string.Empty;
				if (parameterInfo.Source == ProcessSchemaParameterValueSource.Mapping
					&& parameterData.Key == sourceValue) {
					string validationMessage = GetCircularDependencyExceptionMessage(generator, parameterData.Key,
						parameterInfo);
					var calculatedParameterValidationResult = new ProcessValidationResult {
						Message = validationMessage,
						MessageType = MessageType.Error,
						ExecutionMode = GlobalAppSettings.FeatureUseInterpretableProcessOnly
							? ExecutionMode.Interpretable
							: ExecutionMode.Compile
					};
					results.Add(calculatedParameterValidationResult);
				}
			}
			return results;
		}

		/// <summary>
		/// Each path in the parameter's ProcessParameterInfoPathes must be a key in parametersInfo.
		/// A referenced entity collection parameter that has no paths of its own adds a
		/// Compile-mode result carrying the parameter's name. No paths means no results.
		/// </summary>
		private static IEnumerable<IProcessValidationResult> ValidateParameterValueTypes(
			Dictionary<string, ProcessParameterInfo> parametersInfo, ProcessParameterInfo parameterInfo) {
			Dictionary<string, string> parameterPathes = parameterInfo.ProcessParameterInfoPathes;
			var validationResultLinkedList = new LinkedList<IProcessValidationResult>();
			if (CollectionUtilities.IsNullOrEmpty(parameterPathes)) {
				return validationResultLinkedList;
			}
			foreach (string parameterPath in parameterPathes.Keys) {
				ProcessParameterInfo info = parametersInfo[parameterPath];
				if (CollectionUtilities.IsNullOrEmpty(info.ProcessParameterInfoPathes)
					&& GetIsEntityCollectionDataValueType(info.DataValueTypeUId)) {
					var result = new ProcessValidationResult {
						Message = parameterInfo.Name,
						ExecutionMode = ExecutionMode.Compile
					};
					validationResultLinkedList.AddLast(result);
				}
			}
			return validationResultLinkedList;
		}

		private static string GetMessageCannotImplicitlyConvertType(string fromTypeName, string toTypeName) {
			const string localizableStringName = "FlowSchemaGenerator.Exception.CannotImplicitlyConvertType";
			return string.Format(new LocalizableString(ResourceManagerName,
				localizableStringName), fromTypeName, toTypeName);
		}

		/// <summary>
		/// Returns an empty result when the expression validates. Any exception becomes an error
		/// that carries the exception's message.
		/// </summary>
		private static IProcessValidationResult ValidateScriptFormulaValue(ProcessParameterValueProvider provider,
			string formulaValue, Type resultParameterValueType) {
			var result = new ProcessValidationResult();
			try {
				provider.ValidateExpression(formulaValue, resultParameterValueType);
			} catch (Exception e) {
				result = new ProcessValidationResult {
					Message = e.Message,
					MessageType = MessageType.Error
				};
			}
			return result;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// If generation fails, its result is returned. A parameter that is not found in the store
		/// is treated as a script, so the Mapping branch always has a non-null parameterInfo.
		/// Mapping checks the bound type against resultParameterValueType; Script validates
		/// formulaValue as an expression. Any other source returns the generation result unchanged.
		/// </summary>
		internal static IProcessValidationResult ValidateFormulaValue(UserConnection userConnection,
			BaseProcessSchema processSchema, string formulaValue, string parameterPath,
			Type resultParameterValueType) {
			var flowSchemaGenerator = new FlowSchemaGeneratorWrapper(userConnection, processSchema);
			if (!flowSchemaGenerator.TryGenerate(out ProcessValidationResult validationResult)) {
				return validationResult;
			}
			ProcessParameterValueProvider parameterValueProvider = flowSchemaGenerator.ParameterValueProvider;
			ProcessParameterInfo parameterInfo =
				parameterValueProvider.ProcessParameterStore.FindParameterInfo(processSchema.UId, parameterPath);
			ProcessSchemaParameterValueSource source = parameterInfo?.Source
				?? ProcessSchemaParameterValueSource.Script;
			switch (source) {
				case ProcessSchemaParameterValueSource.Mapping:
					return ValidateParameterBindingValueTypes(userConnection.DataValueTypeManager,
						flowSchemaGenerator.ParametersMapInfo, parameterInfo, resultParameterValueType,
						GetMessageCannotImplicitlyConvertType);
				case ProcessSchemaParameterValueSource.Script:
					return ValidateScriptFormulaValue(parameterValueProvider, formulaValue, resultParameterValueType);
			}
			return validationResult;
		}

		#endregion

		#region Methods: Public

		public override IProcessValidationResult Validate() {
			var flowSchemaGenerator = new FlowSchemaGeneratorWrapper(_userConnection, Schema);
			// A failed generation ends validation with the generator's own result.
			if (!flowSchemaGenerator.TryGenerate(out ProcessValidationResult validationResult)) {
				return validationResult;
			}
			ProcessParameterValueProvider provider = flowSchemaGenerator.ParameterValueProvider;
			Dictionary<string, ProcessParameterInfo> parametersInfo = flowSchemaGenerator.ParametersMapInfo;
			LinkedList<IProcessValidationResult> results = validationResult.Results;
			List<IProcessValidationResult> preprocessingResults = ValidateParameterValuesCircularDependency(
				provider.FlowSchemaGenerator, parametersInfo);
			// Self-bindings stop validation before any mapping checks run.
			if (CollectionUtilities.IsNotEmpty(preprocessingResults)) {
				CollectionUtilities.AddRange(results, preprocessingResults);
				return GetErrorValidationResult(validationResult);
			}
			DataValueTypeManager typeManager = _userConnection.DataValueTypeManager;
			ProcessValidationResult parameterMappingValidationResult = ValidateParametersMapping(
				provider, typeManager, parametersInfo);
			// The mapping stage is appended as one nested entry that holds its own list of
			// results.
			results.AddLast(parameterMappingValidationResult);
			if (parameterMappingValidationResult.HasErrors) {
				return GetErrorValidationResult(validationResult);
			}
			// The schema itself is validated as a parametrized element, then each of its elements.
			preprocessingResults = ValidateParameterValues(provider, parametersInfo, Schema);
			CollectionUtilities.AddRange(results, preprocessingResults);
			preprocessingResults = ValidateElementsParameterValues(provider, parametersInfo);
			CollectionUtilities.AddRange(results, preprocessingResults);
			return validationResult;
		}

		#endregion

	}
	
}
