/*
 * Static helpers for flow schema generation. They chain converters that turn expression text into
 * code, build macro and code-template strings, and build and split dot-separated parameter paths.
 * They also attach a formula to a process parameter, creating the parameter when it is missing.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Text;
	using DorraVex.Common;

	#endregion
	
	internal static class FlowSchemaGeneratorUtilities
	{
		#region Constants: Internal

		/// <summary>
		/// ConvertExpressionTextToCode runs these in list order on one shared StringBuilder. The
		/// final entry rewrites the whole buffer as a code constant string, so any entry added
		/// after it would see that converted text.
		/// </summary>
		internal static readonly IReadOnlyList<ExpressionConverter> ExpressionConvertors = new List<ExpressionConverter> {
			(connection, sb) => GeneratorUtilities.ConvertToCodeBooleanMacros(sb),
			GeneratorUtilities.ConvertToCodeSysVariableMacros,
			(connection, sb) => GeneratorUtilities.ConvertToCodeSysSettingsMacros(
				connection,
				sb,
				GetCodeConversionTemplateSysSettings),
			(connection, sb) => GeneratorUtilities.ConvertToCodeLookupValueMacros(sb),
			(connection, sb) => GeneratorUtilities.ConvertToCodeAllDateTimeValuesMacros(sb),
			(connection, sb) => ConvertToCodeConstString(sb)
		};

		/// <summary>
		/// Joins the segments of parameter paths; CreateProcessParameterMapInfo splits on it and
		/// accepts one to three segments.
		/// </summary>
		internal const char PropertyDelimiter = '.';

		#endregion

		#region Methods: Private

		/// <summary>
		/// Reads the whole buffer, empties it, then writes the converted form back into the same
		/// builder, so the caller's StringBuilder holds the result.
		/// </summary>
		private static void ConvertToCodeConstString(StringBuilder sb) {
			string value = sb.ToString();
			sb.Length = 0;
			GeneratorUtilities.ConvertToCodeConstString(value, sb);
		}

		private static ProcessSchemaParameter CreateProcessSchemaParameter(string name, Guid dataValueTypeUId) {
			var processSchemaParameter = new ProcessSchemaParameter(dataValueTypeUId) {
				UId = Guid.NewGuid(),
				Name = name
			};
			return processSchemaParameter;
		}
		
		/// <summary>
		/// Finds the parameter by name or creates it with CreatedInSchemaUId set to the owner's
		/// UId. It then overwrites the source value with the formula. A non-empty formula gets
		/// Constant as its source; null or empty gets None.
		/// </summary>
		private static ProcessSchemaParameter ForceGetProcessParameter(IProcessElementMetaInfo parametrizedElement,
				string parameterName, string formulaValue, Guid dataValueTypeUId) {
			var processParameter = parametrizedElement.ForceGetParameters().FindByName(parameterName);
			if (processParameter == null) {
				processParameter = CreateProcessSchemaParameter(parameterName, dataValueTypeUId);
				processParameter.CreatedInSchemaUId = parametrizedElement.UId;
				parametrizedElement.Parameters.Add(processParameter);
			}
			var parameterValue = processParameter.SourceValue;
			parameterValue.Value = formulaValue;
			parameterValue.Source = formulaValue.IsNotNullOrEmpty() ? ProcessSchemaParameterValueSource.Constant
				: ProcessSchemaParameterValueSource.None;
			return processParameter;
		}

		/// <summary>
		/// Only conditional flows, which receive a condition, and script tasks, which receive a
		/// body, are changed; any other element type is left as it is.
		/// </summary>
		private static void UpdateProcessSchemaElement(BaseProcessSchemaElement processSchemaElement, string formulaValue) {
			switch (processSchemaElement) {
				case ProcessSchemaConditionalFlow processSchemaConditionalFlow:
					processSchemaConditionalFlow.ConditionExpression = formulaValue;
					break;
				case ProcessSchemaScriptTask processSchemaScriptTask:
					processSchemaScriptTask.Body = formulaValue;
					break;
			}
		}

		#endregion

		#region Methods: Internal

		internal static string GetSchemaParameterValueMacros(Guid schemaElementUId, Guid schemaParameterUId) {
			return "[#[IsOwnerSchema:false].[IsSchema:false].[Element:{" + schemaElementUId +
				"}].[Parameter:{" + schemaParameterUId + "}]#]";
		}

		internal static string GetSchemaParameterValueMacros(Guid schemaParameterUId) {
			return "[#[IsOwnerSchema:false].[IsSchema:false].[Parameter:{" + schemaParameterUId + "}]#]";
		}

		/// <summary>
		/// Produces C# source text. For example, "int" and "Code1" give
		/// ((int)ValueProvider.GetNoneEmptySysSettingsValue("Code1", typeof(int))).
		/// </summary>
		internal static string GetCodeConversionTemplateSysSettings(string valueTypeName, string sysSettingsCode) {
			return "((" + valueTypeName + ")" +
				"ValueProvider.GetNoneEmptySysSettingsValue(\"" + sysSettingsCode + "\"" +
				", typeof(" + valueTypeName + ")))";
		}

		internal static string GetPropertyValueMacros(string propertyName) {
			return $"[#[PropertyValue:{propertyName}]#]";
		}

		/// <summary>
		/// The initial value and source are copies of the current ones, so the info starts out
		/// unchanged.
		/// </summary>
		internal static ProcessParameterInfo CreateProcessParameterInfo(ProcessSchemaParameter schemaParameter) {
			var schemaParameterValue = schemaParameter.SourceValue;
			return new ProcessParameterInfo {
				Name = schemaParameter.Name,
				Source = schemaParameterValue.Source,
				Value = schemaParameterValue.Value,
				DataValueTypeUId = schemaParameter.DataValueTypeUId,
				MustReadFromParameterStore = schemaParameter.IsCopyValue,
				InitialValue = schemaParameterValue.Value,
				InitialSource = schemaParameterValue.Source
			};
		}

		/// <summary>
		/// Each converter edits the builder in place, so later converters see the output of earlier
		/// ones.
		/// </summary>
		internal static string ConvertExpressionTextToCode(UserConnection userConnection, string expressionText,
				IEnumerable<ExpressionConverter> expressionConvertors) {		
			var sb = new StringBuilder(expressionText);
			foreach (var expressionConvertor in expressionConvertors) {
				expressionConvertor.Invoke(userConnection, sb);
			}
			return sb.ToString();
		}

		internal static string GetProcessParameterPath(string rootParameterPath, string parameterUId) {
			return rootParameterPath + PropertyDelimiter + parameterUId;
		}

		/// <summary>
		/// Gives "elementUId.parameterUId" with both Guids in default format; each Guid is first
		/// checked by ValidateUtilities.CheckArgumentEmpty.
		/// </summary>
		internal static string GetProcessParameterPath(Guid parameterUId, Guid schemaElementUId) {
			ValidateUtilities.CheckArgumentEmpty(schemaElementUId, nameof(schemaElementUId));
			string schemaElementUIdText = schemaElementUId.ToString();
			string parameterUIdText = GetProcessParameterPath(parameterUId);
			return schemaElementUIdText + PropertyDelimiter + parameterUIdText;
		}

		internal static string GetProcessParameterPath(Guid parameterUId) {
			ValidateUtilities.CheckArgumentEmpty(parameterUId, nameof(parameterUId));
			return parameterUId.ToString();
		}

		/// <summary>
		/// For example, schema name "Approval" gives "ApprovalMethodsWrapper".
		/// </summary>
		internal static string GetClassNameProcessMethodsWrapper(Schema schema) {
			return schema.Name + "MethodsWrapper"; 
		}

		internal static string GetScriptMethodName(string schemaElementName) {
			return schemaElementName + "Execute";
		}

		/// <summary>
		/// Writes a formula into the named element and attaches it to a parameter, then returns the
		/// value type and the parameter's meta path. With no element name, or with a conditional
		/// flow, the parameter lives on the schema and the path is just the parameter UId.
		/// Otherwise the parameter lives on the element and the path is "elementUId.parameterUId".
		/// </summary>
		internal static ActualizeFormulaResultInfo ActualizeFormulaParameter(BaseProcessSchema processSchema,
				string formulaValue, Guid resultDataValueTypeUId, string parameterName, string elementName) {
			var valueTypeUId = resultDataValueTypeUId;
			IProcessElementMetaInfo parametrizedElement = null;
			if (elementName.IsNotNullOrEmpty()) {
				BaseProcessSchemaElement processSchemaElement = processSchema.BaseElements.GetByName(elementName);
				UpdateProcessSchemaElement(processSchemaElement, formulaValue);
				// A conditional flow stores the formula as its condition and reports a Boolean
				// type. The parameter is then kept on the schema, created with the Boolean
				// type.
				if (processSchemaElement is ProcessSchemaConditionalFlow) {
					valueTypeUId = DataValueType.BooleanDataValueTypeUId;
				} else {
					// An element that does not implement IProcessElementMetaInfo becomes null
					// here, so the parameter falls back to the schema.
					parametrizedElement = processSchemaElement as IProcessElementMetaInfo;
				}
			}
			var processParameter = ForceGetProcessParameter(parametrizedElement ?? (IProcessElementMetaInfo)processSchema, parameterName,
				formulaValue, valueTypeUId);
			string metaPath = parametrizedElement == null
				? GetProcessParameterPath(processParameter.UId)
				: GetProcessParameterPath(processParameter.UId, parametrizedElement.UId);
			return new ActualizeFormulaResultInfo(valueTypeUId, metaPath);
		}

		/// <summary>
		/// Splits on the delimiter: "p" gives one segment, "e.p" gives two and "e.p.s" also sets
		/// SubParameterMetaPath. Four or more segments throw InvalidOperationException with a
		/// localized message.
		/// </summary>
		internal static ProcessParameterMapInfo CreateProcessParameterMapInfo(string parameterMapPath) {
			ValidateUtilities.CheckArgumentNullOrEmpty(parameterMapPath, nameof(parameterMapPath));
			string[] namesOfProcessParametrizedElements = parameterMapPath.Split(PropertyDelimiter);
			if (namesOfProcessParametrizedElements.Length == 1) {
				return new ProcessParameterMapInfo(namesOfProcessParametrizedElements[0]);
			}
			if (namesOfProcessParametrizedElements.Length == 2) {
				return new ProcessParameterMapInfo(namesOfProcessParametrizedElements[0], namesOfProcessParametrizedElements[1]);
			}
			if (namesOfProcessParametrizedElements.Length == 3) {
				return new ProcessParameterMapInfo(namesOfProcessParametrizedElements[0], namesOfProcessParametrizedElements[1]) {
					SubParameterMetaPath = namesOfProcessParametrizedElements[2]
				};
			}
			throw new InvalidOperationException(string.Format(new LocalizableString("DorraVex.Core",
				"FlowSchemaGenerator.Exception.IncorrectParameterMapPath"), parameterMapPath));
		}

		/// <summary>
		/// Only "FT" elements qualify. Their result type is the data value type of the parameter
		/// that the element's ResultParameterMetaPath value points to.
		/// </summary>
		internal static bool TryGetResultParameterValueType(IProcessElementMetaInfo element, IFlowSchemaGenerator generator,
				out Type type) {
			if (element.BpmnElementName != "FT") {
				type = null;
				return false;
			}
			var resultParameterMetaPath =
				element.ForceGetParameters().GetByName("ResultParameterMetaPath").SourceValue;
			var valueType = generator.GetProcessSchemaParameter(resultParameterMetaPath.Value).DataValueType;
			type = valueType.ValueType;
			return true;
		}

		/// <summary>
		/// The "N" format writes each Guid as 32 hex digits without hyphens or braces, so the name
		/// holds only letters, digits and underscores.
		/// </summary>
		internal static string GetDcmChangeStageUserTaskName(Guid elementUId, Guid nextStageId) {
			return "DcmChangeStageUserTask_" + elementUId.ToString("N") + "_" + nextStageId.ToString("N");
		}

		#endregion
	}
}
