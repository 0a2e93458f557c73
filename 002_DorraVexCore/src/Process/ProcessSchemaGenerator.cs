/*
 * Turns a process schema into C# source text for the generated process class. Formula and script
 * tasks become "<Name>Execute" methods. Formula bodies are rewritten macro by macro into C#
 * (booleans, dates, lookup GUIDs, system variables, system settings, parameter paths, decimal
 * arithmetic). User tasks, sub-processes, tokens and conditional flows become lazily created
 * properties. Parameter mappings become lambdas that read values from the owning process at run
 * time. Several helpers must agree on generated field names, most notably
 * GenerateEntityColumnMappingFieldName, which both declares and assigns the per-column Func
 * fields.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using System.Globalization;
	using System.Text;
	using System.Text.RegularExpressions;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;
	using DorraVex.Common;

	#region Class: ProcessSchemaGenerator

	public partial class ProcessSchemaGenerator : ProcessSchemaGeneratorNew
	{
		/// <summary>
		/// Source lines emitted into the generated Serialize and Deserialize overrides, so the base
		/// class data is written and read before the generated code touches processData.
		/// </summary>
		protected const string WriteSerializeMethodBodyCallBaseMethod = "Dictionary<string, object> processData = base.Serialize();";
		protected const string WriteDeserializeMethodBodyCallBaseMethod = "base.Deserialize(processData);";

		/// <summary>
		/// Lazily created by Compressor on first access and reused after that.
		/// </summary>
		private CompressionUtilities _compressor;

		public ProcessSchemaGenerator(UserConnection userConnection, string namespaceName)
			: base(userConnection, namespaceName) { }

		/// <summary>
		/// Always true for this generator, which the base generator can use to choose the embedded
		/// variant of its output.
		/// </summary>
		private protected override bool IsEmbeddedProcessSchemaGenerator {
			get {
				return true;
			}
		}

		#region Properties: Private

		public static Regex RegexPropertyNameParser {
			get {
				return _regexPropertyNameParser;
			}
		}

		#endregion

		#region Properties: Macros

		public static Regex RegexParameterMacros {
			get {
				return _regexParameterMacros;
			}
		}

		public static Regex RegexSysVariableMacros {
			get {
				return _regexSysVariableMacros;
			}
		}

		public static Regex RegexSysSettingsMacros {
			get {
				return _regexSysSettingsMacros;
			}
		}

		public static Regex RegexLookupValueMacros {
			get {
				return _regexLookupValueMacros;
			}
		}

		public static Regex RegexConstString {
			get {
				return _regexConstString;
			}
		}

		#endregion

		public bool WithoutProcessCode { get; set;}

		public CompressionUtilities Compressor => _compressor ?? (_compressor = new CompressionUtilities());

		/// <summary>
		/// Renders a drawing value as a C# construction expression, using invariant culture so the
		/// digits never depend on the machine's locale; for example Point(3, -4) becomes "new
		/// Point(3, -4)". Any type other than Color, Point or Size yields null, leaving the caller
		/// to handle it.
		/// </summary>
		private static string GenerateExtendedTypeValue(object value) {
			var valueType = value.GetType();
			if (valueType == typeof(Color)) {
				var argb = ((Color)value).ToArgb().ToString(CultureInfo.InvariantCulture);
				return "Color.FromArgb(" + argb + ")";
			}
			if (valueType == typeof(Point)) {
				var point = (Point)value;
				return "new Point(" + point.X.ToString(CultureInfo.InvariantCulture) + ", " +
					point.Y.ToString(CultureInfo.InvariantCulture) + ")";
			}
			if (valueType == typeof(Size)) {
				var point = (Size)value;
				return "new Size(" + point.Width.ToString(CultureInfo.InvariantCulture) + ", " +
					point.Height.ToString(CultureInfo.InvariantCulture) + ")";
			}
			return null;
		}

		#region Methods: Private

		/// <summary>
		/// Builds a meta path only when the referenced parameter really exists, and returns an
		/// empty string otherwise. Without an element id, the parameter is looked up among the
		/// schema's own parameters and execution contexts. With an element id, the element must be
		/// parametrized and own the parameter; the element and parameter parts are then joined with
		/// a dot. The templates dictionary must provide both "Element" and "Parameter" keys.
		/// </summary>
		private string GetParameterMetaPath(ProcessSchema schema, string parameterId, string elementId,
			IDictionary<string, string> metaPathTemplates) {
			// new Guid throws FormatException for text that is not a GUID, so callers must pass
			// well-formed ids.
			var parameterGuid = new Guid(parameterId);
			if (string.IsNullOrEmpty(elementId)) {
				var currentSchemaParameter = FindParameter(parameterGuid, schema);
				return currentSchemaParameter != null ?
					String.Format(metaPathTemplates["Parameter"], parameterGuid) :
					string.Empty;
			}
			var elementGuid = new Guid(elementId);
			var currentSchemaElement = schema.FindBaseElementByUId(elementGuid) as IParametrizedProcessSchemaElement;
			if (currentSchemaElement == null) {
				return string.Empty;
			}
			if (currentSchemaElement.Parameters.FindByUId(parameterGuid) == null) {
				return string.Empty;
			}
			return StringUtilities.ConcatIfNotEmpty(new[] {
				string.Format(metaPathTemplates["Element"], elementId),
				string.Format(metaPathTemplates["Parameter"], parameterId)
			}, ".");
		}

		/// <summary>
		/// Emits one bool method per formula task and per non-inherited script task, each named
		/// "&lt;TaskName&gt;Execute" and taking the executing context. Formula tasks are emitted
		/// even when inherited.
		/// </summary>
		private void WriteProcessUserDefinedMethods(ProcessSchema processSchema,
				Collection<CodeGenerator.MethodCollectionItem> methodCollection) {
			foreach (ProcessSchemaFlowElement schemaFlowElement in processSchema.GetFlowElements()) {
				var schemaFormulaTask = schemaFlowElement as ProcessSchemaFormulaTask;
				if (schemaFormulaTask != null) {
					string resultParameterMetaPath = GetSchemaMetaPath(processSchema, schemaFormulaTask.ResultParameterMetaPath);
					var parameterPath = GetPropertyPathByMetaPath(new ProcessSchemaParameter(processSchema), resultParameterMetaPath, false, true);
					// Dots are replaced so that a nested path becomes a valid identifier; a path
					// "A.B" gives the local "localA_B".
					var localVariableName = "local" + parameterPath.Replace('.', '_');
					string convertTypeName = GetPropertyTypeByMetaPath(processSchema, resultParameterMetaPath).ToString();
					// The generated body evaluates the converted formula into the local, casts it
					// to the result parameter's CLR type, assigns it, and returns true. For
					// example: "var localAmount = <expr>; Amount = (System.Decimal)localAmount;
					// return true;".
					Collection<string> bodyLines = new Collection<string> { "var " + localVariableName + " = " + ConvertFormulaTaskBodyToCode(processSchema, schemaFormulaTask.Body) + ";", parameterPath + " = (" + convertTypeName + ")" + localVariableName + ";", "return true;" };
					string methodName = schemaFormulaTask.Name + "Execute";
					Collection<string> wrappedInNetStandardCompatibleCodeLine =
						WrapInNetStandardCompatibleCode(methodName, bodyLines, processSchema.Name);
					methodCollection.Add(new CodeGenerator.MethodCollectionItem(methodName, false, "bool", "ProcessExecutingContext context",
						false, string.Empty, wrappedInNetStandardCompatibleCodeLine));
				} else {
					var schemaScriptTask = schemaFlowElement as ProcessSchemaScriptTask;
					if (schemaScriptTask != null && !schemaScriptTask.IsInherited) {
						var methodBodyLines = new Collection<string> {
							string.IsNullOrEmpty(schemaScriptTask.Body) ? "return true;" : schemaScriptTask.Body
						};
						string methodName = schemaScriptTask.Name + "Execute";
						var wrappedInNetStandardCompatibleCodeLine = WrapInNetStandardCompatibleCode(methodName, methodBodyLines,
							processSchema.Name);
						methodCollection.Add(new CodeGenerator.MethodCollectionItem(methodName, false, "bool", "ProcessExecutingContext context",
							false, string.Empty, wrappedInNetStandardCompatibleCodeLine));
					}
				}
			}
		}

		/// <summary>
		/// Rewrites designer formula text into C#. Each macro kind is handled in a fixed order on a
		/// shared StringBuilder. Each loop takes its matches from a snapshot of the text, and
		/// StringBuilder.Replace swaps every occurrence of the matched text. A macro that repeats
		/// is therefore fully replaced at its first match, and later identical matches change
		/// nothing.
		/// </summary>
		private string ConvertFormulaTaskBodyToCode(ProcessSchema processSchema, string formulaTaskBody) {
			var code = new StringBuilder(formulaTaskBody);
			GeneratorUtilities.ConvertToCodeBooleanMacros(code);
			GeneratorUtilities.ConvertToCodeAllDateTimeValuesMacros(code);
			foreach (Match match in RegexLookupValueMacros.Matches(code.ToString())) {
				// Matches are used only when the pattern yields exactly two capture groups, and
				// the second must parse as a GUID. Other lookup macros are left untouched.
				if (match.Groups.Count == 3) {
					string value = match.Groups[2].Value;
					if (Guid.TryParse(value, out Guid guidResult)) {
						code.Replace(match.Value, "new Guid(\"" + value + "\")");
					}
				}
			}
			foreach (Match match in RegexSysVariableMacros.Matches(code.ToString())) {
				if (match.Groups.Count == 2) {
					// The generated expression casts the system value to its declared value type,
					// so the formula receives a typed value rather than an object.
					var sysValue = UserConnection.SystemValueManager.GetInstanceByName(match.Groups[1].Value);
					code.Replace(match.Value, "(" + sysValue.ValueType.ValueType + ")" +
						"UserConnection.SystemValueManager.GetValue(UserConnection, \"" + sysValue.Name + "\")");
				}
			}
			foreach (Match match in RegexSysSettingsMacros.Matches(code.ToString())) {
				if (match.Groups.Count == 2) {
					string sysSettingCode = match.Groups[1].Value;
					string sysSettingType;
					// The feature flag chooses where the setting's value type name comes from: the
					// settings engine, or a direct query for ValueTypeName in the SysSettings
					// table by Code. Either way, an unknown code stops generation with
					// ItemNotFoundException.
					if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
						sysSettingType = DorraVex.Core.Configuration.SysSettings.Fetch(UserConnection, sysSettingCode)?.ValueTypeName;
						if (string.IsNullOrEmpty(sysSettingType)) {
							throw new ItemNotFoundException(string.Format(new LocalizableString(@"DorraVex.Core", "SysSettings.Exception.Settings.ByCodeNotFound"), sysSettingCode));
						}
					} else {
						var sysSettingTypeSelect = new Core.DB.Select(UserConnection)
								.Distinct()
								.Column("ValueTypeName")
							.From("SysSettings")
								.Where("Code")
								.IsEqual(new Core.DB.QueryParameter("Code", sysSettingCode));
						using (Core.DB.DBExecutor executor = UserConnection.EnsureDBConnection()) {
							sysSettingType = sysSettingTypeSelect.ExecuteScalar<string>(executor);
							if (string.IsNullOrEmpty(sysSettingType)) {
								throw new ItemNotFoundException(string.Format(new LocalizableString(@"DorraVex.Core", "SysSettings.Exception.Settings.ByCodeNotFound"), sysSettingCode));
							}
						}
					}
					// The type name is mapped to a data value type, whose CLR type becomes the
					// cast in front of the run-time SysSettings.GetValue call.
					var dataValueType = UserConnection.DataValueTypeManager.GetInstanceByName(sysSettingType);
					code.Replace(match.Value, "(" + dataValueType.ValueType + ")" +
						"SysSettings.GetValue(UserConnection, \"" + sysSettingCode + "\")");
				}
			}
			foreach (Match match in RegexParameterMacros.Matches(code.ToString())) {
				if (match.Groups.Count == 2) {
					// Each parameter macro becomes the parenthesised property path of the
					// parameter, so operators in the formula bind to the whole path.
					var path = GetPropertyPathByMetaPath(new ProcessSchemaParameter(processSchema),
						match.Groups[1].Value, false, false);
					code.Replace(match.Value, "(" + path + ")");
				}
			}
			// The text is split around string literals captured by group 1 of RegexConstString.
			// Only the code between literals goes through decimal conversion, and the literals are
			// copied verbatim. pos marks the end of the last literal copied. For example, [x]/2 +
			// "a/b" becomes (path)/(decimal)2 + "a/b".
			var codeWithDecimals = new StringBuilder();
			var s = code.ToString();
			var pos = 0;
			foreach (Match match in RegexConstString.Matches(s)) {
				if (match.Groups.Count == 2) {
					var nonStringCode = s.Substring(pos, match.Groups[1].Index - pos);
					if (nonStringCode.Length > 0) {
						codeWithDecimals.Append(ConvertToDecimalsInCode(nonStringCode));
					}
					codeWithDecimals.Append(match.Groups[1].Value);
					pos = match.Groups[1].Index + match.Groups[1].Length;
				}
			}
			// The code after the last literal, or the whole text when there are no literals, still
			// needs conversion.
			if (pos < s.Length) {
				codeWithDecimals.Append(ConvertToDecimalsInCode(s.Substring(pos)));
			}
			return codeWithDecimals.ToString();
		}

		/// <summary>
		/// Casts the right operand of each single slash to decimal and adds the m suffix to
		/// fractional literals. For example, "a/b + 1.5" becomes "a/(decimal)b + 1.5m". Integer
		/// division is avoided, and double literals become decimal literals.
		/// </summary>
		private string ConvertToDecimalsInCode(string code) {
			return Regex.Replace(Regex.Replace(code, "/([^/])", "/(decimal)$1"), @"(\d\.\d+)", "$1m");
		}

		/// <summary>
		/// Works out the CLR type a meta path points to. Every dot-separated part is parsed, and
		/// later Element, Parameter or EntityColumn parts overwrite earlier ones. TryParse leaves
		/// Guid.Empty on bad text, so a malformed id is treated as absent. An empty path, or a path
		/// with no parameter part, yields null.
		/// </summary>
		private Type GetPropertyTypeByMetaPath(ProcessSchema currentSchema, string propertyMetaPath) {
			if (string.IsNullOrEmpty(propertyMetaPath)) {
				return null;
			}
			var propertyMetaPathParts = propertyMetaPath.Split('.');
			Type resultType = null;
			var elementUId = Guid.Empty;
			var parameterUId = Guid.Empty;
			ProcessSchemaParameter processSchemaParameter = null;
			var processEntityColumnUId = Guid.Empty;
			var currentSchemaParameters = currentSchema.Parameters;
			for (var i = 0; i < propertyMetaPathParts.Length; i++) {
				var metaPathPart = propertyMetaPathParts[i];
				var match = RegexPropertyNameParser.Match(metaPathPart);
				if (match.Success) {
					var propertyName = match.Groups["PropertyName"].Value;
					var item = match.Groups["Item"].Value;
					if (string.Equals(propertyName, "Element")) {
						Guid.TryParse(item, out elementUId);
					} else if (string.Equals(propertyName, "Parameter")) {
						Guid.TryParse(item, out parameterUId);
					} else if (string.Equals(propertyName, "EntityColumn")) {
						Guid.TryParse(item, out processEntityColumnUId);
					}
				}
			}
			// When the path names an activity, its own parameters are searched instead of the
			// schema's.
			if (!elementUId.IsEmpty()) {
				var processActivity = currentSchema.GetBaseElementByUId(elementUId) as ProcessSchemaActivity;
				if (processActivity != null) {
					currentSchemaParameters = processActivity.Parameters;
				}
			}
			if (!parameterUId.IsEmpty()) {
				processSchemaParameter = currentSchemaParameters.GetByUId(parameterUId);
				resultType = processSchemaParameter.DataValueType.ValueType;
			}
			// An entity column narrows the result to that column's value type. This only happens
			// when the parameter is entity-typed and has a reference schema, and the column is
			// found; otherwise the parameter's own type stands.
			if (!processEntityColumnUId.IsEmpty() && processSchemaParameter != null &&
				processSchemaParameter.DataValueType is EntityDataValueType && processSchemaParameter.ReferenceSchema != null) {
				EntitySchemaColumn processEntitySchemaColumn = processSchemaParameter.ReferenceSchema.Columns.GetByUId(processEntityColumnUId);
				if (processEntitySchemaColumn != null) {
					resultType = processEntitySchemaColumn.ValueType;
				}
			}
			return resultType;
		}

		/// <summary>
		/// Produces the C# expression for a mapped parameter value. Text parameters get ToString,
		/// and localizable strings are wrapped in LocalizableString, so the source value's type
		/// does not have to match. An empty path is returned unchanged.
		/// </summary>
		private string GenerateParameterValue(ProcessSchema processSchema, ProcessSchemaParameter parameter) {
			string valueLiteral = GetPropertyPathByMetaPath(
				parameter, GetMetaPath(processSchema, parameter.SourceValue.Value), false, true);
			if (!string.IsNullOrEmpty(valueLiteral)) {
				if (parameter.DataValueType is TextDataValueType) {
					valueLiteral = "(" + valueLiteral + ").ToString()";
				} else if (parameter.DataValueType is LocalizableStringDataValueType) {
					valueLiteral = "new LocalizableString((" + valueLiteral + ").ToString())";
				}
			}
			return valueLiteral;
		}

		/// <summary>
		/// Adds initializer lines for parameters whose source value was changed in this schema.
		/// Values set by a base schema are left to that schema's code. Mapped parameters become
		/// lambdas reading from the process at call time, not copies taken at construction.
		/// </summary>
		private void GenerateProcessActivityParameterInitializer(ProcessSchema processSchema,
			IParametrizedProcessSchemaElement parametrizedProcessSchemaElement, Collection<string> advancedProperties) {
			for (var i = 0; i < parametrizedProcessSchemaElement.Parameters.Count; i++) {
				var parameter = parametrizedProcessSchemaElement.Parameters[i];
				if (parameter.SourceValue.ModifiedInSchemaUId != processSchema.UId) {
					continue;
				}
				if (parameter.SourceValue.Source == ProcessSchemaParameterValueSource.Mapping) {
					advancedProperties.Add("_" + StringUtilities.ToLowerCamelCase(parameter.Name) + " = () => process." +
						GetPropertyPathByMetaPath(parameter, GetMetaPath(processSchema, parameter.SourceValue.Value), false, true));
					continue;
				}
				// For a constant column mapping collection, only items that are themselves
				// mappings get a lambda. The field names come from
				// GenerateEntityColumnMappingFieldName, so they match the Func fields declared in
				// WriteProcessParameterFields.
				if ((parameter.SourceValue.Source == ProcessSchemaParameterValueSource.ConstValue) &&
					(parameter.DataValueType is EntityColumnMappingCollectionDataValueType)) {
					var entityColumnMappingCollection = EntityColumnMappingCollection.DeserializeValue(parameter.SourceValue);
					if (entityColumnMappingCollection != null) {
						foreach (EntityColumnMappingItem entityColumnMapping in entityColumnMappingCollection) {
							var entityMappingValue = entityColumnMapping.Value;
							var entitySchemaColumn = entityColumnMapping.GetSchemaColumnByMetaPath(UserConnection, parameter.ProcessSchema);
							if (entityMappingValue.Source == ProcessSchemaParameterValueSource.Mapping) {
								string mappingValuePath = GetPropertyPathByMetaPath(parameter, GetMetaPath(processSchema,
									entityMappingValue.MetaPath), false, true);
								advancedProperties.Add(GenerateEntityColumnMappingFieldName(parameter.Name, entitySchemaColumn.Name)
									+ " = () => process." + mappingValuePath);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Emits a lazily created property for a user task. The type is the task's schema name, or
		/// ProcessUserTask when there is none, and WriteFlowNodePropertyType may replace it. The
		/// getter builds the instance on first access and wires ExecutedEventHandler to OnExecuted.
		/// </summary>
		private void WriteProcessUserTaskProperties(GeneratorContext context, Collection<CodeGenerator.PropertyCollectionItem> publicProperties,
			ProcessSchemaUserTask task) {
			string propertyName = task.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			string propertyTypeName = "ProcessUserTask";
			if (task.Schema != null) {
				propertyTypeName = task.Schema.Name;
			}
			var additionalMembers = new Collection<CodeGenerator.MethodCollectionItem>();
			// Only a task with no default outgoing flow restricts its results. The distinct result
			// ids selected for this task across its conditional flows are then gathered.
			if (!task.GetOutgoingsDefaultFlows().GetEnumerator().MoveNext()) {
				var conditionalFlowSelectedResults = new Collection<Guid>();
				foreach (ProcessSchemaConditionalFlow flow in task.GetOutgoingsConditionalFlows()) {
					if (!flow.ProcessActivitiesSelectedResults.ContainsKey(task.UId)) {
						continue;
					}
					foreach (Guid selectedResultUId in flow.ProcessActivitiesSelectedResults[task.UId]) {
						if (!conditionalFlowSelectedResults.Contains(selectedResultUId)) {
							conditionalFlowSelectedResults.Add(selectedResultUId);
						}
					}
				}
				if (conditionalFlowSelectedResults.Count > 0) {
					var conditionalFlowSelectedResultsList = new Collection<string>();
					// The id list is serialized and its quotes escaped, so the generated
					// GetResultAllowedValues returns it as a single C# string literal.
					conditionalFlowSelectedResultsList.Add("return \"" + ServiceStackTextHelper.Serialize(conditionalFlowSelectedResults).Replace("\"", "\\\"") + "\";");
					additionalMembers.Add(new CodeGenerator.MethodCollectionItem("GetResultAllowedValues", true, "string", string.Empty,
						false, string.Empty, conditionalFlowSelectedResultsList));
				}
			}
			var advancedProperties = new Collection<string>();
			GenerateProcessActivityParameterInitializer(task.ProcessSchema, task, advancedProperties);
			var initializerBodyLines = GenerateProcessActivityConstructorBody(task, fieldName, advancedProperties, null, null);
			propertyTypeName = WriteFlowNodePropertyType(context, task, initializerBodyLines, propertyTypeName,
				additionalMembers);
			var getterBodyLines = new Collection<string> { "return " + fieldName + " ?? (" + fieldName + " = new " + propertyTypeName + "(UserConnection, this) { ExecutedEventHandler = OnExecuted });" };
			var internalField = new CodeGenerator.FieldToken(fieldName, propertyTypeName, GeneratorTokenVisibility.Private);
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, propertyTypeName, getterBodyLines, internalField));
		}

		/// <summary>
		/// A token needs no extra initializer lines beyond what
		/// GenerateFlowElementObjectInitializer produces from UserConnection.
		/// </summary>
		private void WriteProcessToken(Collection<CodeGenerator.PropertyCollectionItem> publicProperties, ProcessSchemaToken token) {
			string propertyName = token.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			var internalField = new CodeGenerator.FieldToken(fieldName, "ProcessToken");
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, "ProcessToken",
				GenerateFlowElementObjectInitializer(token, fieldName, "ProcessToken", null, null, null, "UserConnection"), internalField));
		}

		/// <summary>
		/// Without a sub-process schema, the property keeps the ProcessFlowElement type and an
		/// empty getter body. With a schema, the initializer fills identity, logging and ownership
		/// fields, then adds mapping lambdas for parameters modified in this schema.
		/// </summary>
		private void WriteProcessSubProcessProperties(GeneratorContext context,
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties, ProcessSchemaSubProcess subProcess) {
			var getterBodyLines = new Collection<string>();
			var initializerBodyLines = new Collection<string>();
			string propertyName = subProcess.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			string propertyTypeName = "ProcessFlowElement";
			if (subProcess.Schema != null) {
				initializerBodyLines.Add("UId = Guid.NewGuid();");
				initializerBodyLines.Add("Owner = process;");
				// propertyTypeName still holds "ProcessFlowElement" here, because it is replaced
				// by the schema name only further down.
				initializerBodyLines.Add("Type = \"" + propertyTypeName + "\";");
				initializerBodyLines.Add("Name = \"" + subProcess.Name + "\";");
				initializerBodyLines.Add("SerializeToDB = " + (subProcess.SerializeToDB ? "true" : "false") + ";");
				initializerBodyLines.Add("IsLogging = " + (subProcess.IsLogging ? "true" : "false") + ";");
				initializerBodyLines.Add("SchemaElementUId = " + GeneratorUtilities.GenerateValue(subProcess.UId) + ";");
				initializerBodyLines.Add("CreatedInSchemaUId = process.InternalSchemaUId;");
				foreach (ProcessSchemaParameter parameter in subProcess.Parameters) {
					if (parameter.SourceValue.ModifiedInSchemaUId != subProcess.ProcessSchema.UId) {
						continue;
					}
					if (parameter.SourceValue.Source == ProcessSchemaParameterValueSource.Mapping) {
						initializerBodyLines.Add("_" + StringUtilities.ToLowerCamelCase(parameter.Name) + " = () => process." +
							GetPropertyPathByMetaPath(parameter, GetMetaPath(subProcess.ProcessSchema, parameter.SourceValue.Value), false, true) + ";");
					}
				}
				propertyTypeName = subProcess.Schema.Name;
				propertyTypeName = WriteFlowNodePropertyType(context, subProcess, initializerBodyLines, propertyTypeName, null);
				getterBodyLines.Add("return " + fieldName + " ?? ((" + fieldName + ") = new " + propertyTypeName
					+ "(UserConnection, this) { ExecutedEventHandler = OnExecuted });");
			}
			var internalField = new CodeGenerator.FieldToken(fieldName, propertyTypeName);
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, propertyTypeName,
				getterBodyLines, internalField));
		}

		/// <summary>
		/// The generated flow is initialized with its branching decisions. Selected results are
		/// added only when CreateSelectedResultsPropertyInitializer returns text.
		/// </summary>
		private void WriteProcessConditionalFlowProperties(GeneratorContext context,
				Collection<CodeGenerator.PropertyCollectionItem> publicProperties, ProcessSchemaConditionalFlow conditionalFlow) {
			string propertyName = conditionalFlow.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			string propertyTypeName = typeof(ProcessConditionalFlow).Name;
			var initializerBodyLines = new Collection<string> { CreateBranchingDecisionPropertyInitializer(
				conditionalFlow.MatchBranchingDecisions, "MatchBranchingDecisions", context.LevelTabs) };
			string selectedResultProperty = CreateSelectedResultsPropertyInitializer(conditionalFlow, context.LevelTabs);
			if (!string.IsNullOrEmpty(selectedResultProperty)) {
				initializerBodyLines.Add(selectedResultProperty);
			}
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(conditionalFlow.Name, propertyTypeName,
				GenerateFlowElementObjectInitializer(conditionalFlow, fieldName, propertyTypeName, initializerBodyLines, null, null, null),
				new CodeGenerator.FieldToken(fieldName, propertyTypeName)));
		}

		/// <summary>
		/// Declares one Func field per column in a constant column mapping collection, typed by the
		/// column's value type. For example, a Guid column gives "Func&lt;Guid&gt;". All other
		/// parameter kinds and sources add no fields.
		/// </summary>
		private void WriteProcessParameterFields(Collection<CodeGenerator.FieldCollectionItem> internalFields,
				ProcessSchemaParameter parameter) {
			if (!(parameter.DataValueType is EntityColumnMappingCollectionDataValueType)) {
				return;
			}
			if (parameter.SourceValue.Source == ProcessSchemaParameterValueSource.ConstValue) {
				var entityColumnMappingCollection = EntityColumnMappingCollection.DeserializeValue(parameter.SourceValue);
				foreach (EntityColumnMappingItem entityColumnMappingItem in entityColumnMappingCollection) {
					var columnSchema = entityColumnMappingItem.GetSchemaColumnByMetaPath(UserConnection, parameter.ProcessSchema);
					var internalFieldName = GenerateEntityColumnMappingFieldName(parameter.Name, columnSchema.Name);
					var columnTypeAlias = GeneratorUtilities.GenerateTypeAlias(columnSchema.ValueType);
					internalFields.Add(
						new CodeGenerator.FieldCollectionItem(internalFieldName, "Func<" + columnTypeAlias + ">"));
				}
			}
		}

		/// <summary>
		/// Shared by field declaration and initialization; the two must produce identical names for
		/// the generated class to compile.
		/// </summary>
		private string GenerateEntityColumnMappingFieldName(string parameterName, string columnName) {
			return "_" + StringUtilities.ToLowerCamelCase(parameterName) + "_" + columnName;
		}

		/// <summary>
		/// A parameter also counts as inherited when it belongs to a container other than the
		/// schema itself and that container is an intermediate catch signal event. Such parameters
		/// get no generated property.
		/// </summary>
		private bool IsProcessSchemaParameterInherited(ProcessSchemaParameter parameter) {
			if (parameter.IsInherited) {
				return true;
			}
			if(parameter.ContainerUId.IsNotEmpty() && parameter.ContainerUId != parameter.ProcessSchema.UId) {
				return parameter.ProcessSchema.GetBaseElementByUId(parameter.ContainerUId) is ProcessSchemaIntermediateCatchSignalEvent;
			} 
			return false;
		}

		/// <summary>
		/// The generated virtual property delegates to the execution context item method, so the
		/// value is read on each access.
		/// </summary>
		private void WriteProcessExecutionContextItemProperty(Collection<CodeGenerator.PropertyCollectionItem> publicProperties,
			ProcessSchemaParameter parameter) {
			string propertyName = parameter.Name;
			if (IsProcessSchemaParameterInherited(parameter)) {
				return;
			}
			string fieldType = GeneratorUtilities.GenerateTypeAlias(parameter.DataValueType.ValueType);
			var getterBodyLines = new Collection<string> {
				"return " + GetExecutionContextItemMethodName(parameter) + "();"
			};
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, "virtual " + fieldType, false,  getterBodyLines));
		}

		private string GetParameterFieldName(string parameterName) {
			return "_" + StringUtilities.ToLowerCamelCase(parameterName);
		}

		/// <summary>
		/// Schema parameters take precedence over execution contexts that share the same UId.
		/// </summary>
		private ProcessSchemaParameter FindParameter(Guid parameterUId, ProcessSchema processSchema) {
			return processSchema.Parameters.FindByUId(parameterUId) ?? processSchema.ExecutionContexts.FindByUId(parameterUId);
		}

		#endregion

	}

	#endregion

}
