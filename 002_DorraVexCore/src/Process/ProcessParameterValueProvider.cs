/*
 * Evaluates process expressions and resolves parameter values for one process instance. Readers
 * and writers of parameter values are built through factory delegates, which receive this provider
 * and the instance parameter store. When built with a process UId, the provider rewrites
 * expression placeholders into variable names, caches each rewrite by its text, and on every
 * evaluation loads fresh values for those variables into one shared script session. The other
 * constructors skip the rewrite and only convert the text to code. A stack of context entries
 * holds composite objects while a parameter is read from them, so expressions can reach those
 * objects' properties.
 */
namespace DorraVex.Core.Process {
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;
	using static DorraVex.Common.ReflectionUtilities;

	/// <summary>
	/// Represents the process parameter value provider.
	/// </summary>
	public class ProcessParameterValueProvider : IInternalProcessParameterValueProvider, IProcessParameterValueProvider
	{

		#region Fields: Private

		/// <summary>
		/// ValidateExpression rejects any expression containing this character, so multi-line
		/// expression text never reaches the script session.
		/// </summary>
		private const string NewLineCharacter = "\n";
		
		private const string ResourceManagerName = "DorraVex.Core";

		/// <summary>
		/// Shared, unmodified array given to readers that read one parameter on demand, so no
		/// parameter set is preloaded.
		/// </summary>
		private static readonly ProcessSchemaParameter[] _emptyParametersCollection = new ProcessSchemaParameter[0];

		private readonly UserConnection _userConnection;

		/// <summary>
		/// Cache of rewritten expressions keyed by text with zero-width spaces removed. It is
		/// created only by the process-bound constructor, which is also the only one that enables
		/// the full conversion cycle that uses it.
		/// </summary>
		private readonly Dictionary<string, ExpressionConversionResult> _conversionResults;

		/// <summary>
		/// Holds (context key, composite object) pairs. Every lookup consults only the top entry,
		/// so an inner context hides outer ones until it is popped.
		/// </summary>
		private readonly Stack<KeyValuePair<string, object>> _expressionContexts;

		/// <summary>
		/// Stays true for the parameterless and connection-only constructors, which have no
		/// conversion cache or instance store. GetExpressionCode then only runs
		/// ConvertExpressionTextToCode, with no placeholder substitution or variable loading.
		/// </summary>
		private readonly bool _useShortExpressionConversionCycle = true;

		/// <summary>
		/// Removed from expression text before caching, so texts that differ only by this character
		/// share one cache entry.
		/// </summary>
		private readonly string _zeroWidthSpaceCharacter = BaseFlowSchemaGenerator<ProcessSchema>.ZeroWidthSpaceCharacter.ToString();

		#endregion

		#region Fields: Internal

		/// <summary>
		/// The reader and writer factories are settable so other implementations can be
		/// substituted. The defaults build the concrete instance and collection readers and
		/// writers.
		/// </summary>
		internal Func<ParametersReaderOptions, IProcessParametersDataReader> ParameterReaderFactory { get; set; } =
				options => new ProcessInstanceParametersDataReader(options);

		internal Func<MultiInstanceParametersReaderOptions, IProcessParametersDataReader> MultiInstanceParametersReaderFactory { get; set; } =
			options => new ProcessInstanceCollectionParametersDataReader(options);

		internal Func<ParametersWriterOptions, IProcessInstanceParametersDataWriter> ParametersWriterFactory { get; set; } =
			options => new ProcessInstanceParametersDataWriter(options);

		internal Func<MultiInstanceParametersWriterOptions, IProcessInstanceParametersDataWriter> MultiInstanceParametersWriterFactory { get; set; } =
			options => new ProcessInstanceCollectionParametersDataWriter(options);

		/// <summary>
		/// One script session per provider. Variables set by SetExpressionVariables stay in it
		/// between evaluations and are overwritten by later calls.
		/// </summary>
		public IScriptSession ScriptSession { get; } = ScriptEngine.CreateSession();

		#endregion
		
		#region Constructors: Internal

		/// <summary>
		/// Leaves the system setting, system variable and entity delegates null, passes expression
		/// text through unchanged, and registers no UserConnection variable in the script session.
		/// </summary>
		internal ProcessParameterValueProvider() {
			ConvertExpressionTextToCode = expressionText => expressionText;
			_expressionContexts = new Stack<KeyValuePair<string, object>>();
			InitializeScriptSession();
		}

		internal ProcessParameterValueProvider(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			_userConnection = userConnection;
			_expressionContexts = new Stack<KeyValuePair<string, object>>();
			// The type argument is ignored; the value comes only from the code and the user
			// connection.
			GetSysSettingsValue = (code, type) => SysSettings.GetValue(userConnection, code);
			GetSysVariableValue = name => _userConnection.SystemValueManager.GetValue(_userConnection, name);
			// Entities created through this delegate have admin rights disabled, so access rights
			// apply to their operations.
			CreateEntity = entitySchemaUId => new Entity(_userConnection) { Schema = _userConnection.EntitySchemaManager.GetInstanceByUId(entitySchemaUId), UseAdminRights = false };
			// Uses the global convertor set. The process-bound constructor replaces this delegate
			// with one that uses its schema generator's convertors.
			ConvertExpressionTextToCode = expressionText => FlowSchemaGeneratorUtilities.ConvertExpressionTextToCode(_userConnection, expressionText, FlowSchemaGeneratorUtilities.ExpressionConvertors);
			InitializeScriptSession(userConnection);
		}

		/// <summary>
		/// Runs the connection constructor first, then adds the process state that the full
		/// conversion cycle needs: the store, the generator, the cache, and the switch away from
		/// the short cycle.
		/// </summary>
		internal ProcessParameterValueProvider(UserConnection userConnection, Guid processUId, IFlowSchemaGenerator flowSchemaGenerator,
				 IProcessInstanceParameterStore instanceParameterStore) : this(userConnection) {
			ValidateUtilities.CheckArgumentEmpty(processUId, nameof(processUId));
			ValidateUtilities.CheckArgumentNull(flowSchemaGenerator, nameof(flowSchemaGenerator));
			ValidateUtilities.CheckDependencyNull(instanceParameterStore, nameof(instanceParameterStore));
			InstanceParameterStore = instanceParameterStore;
			FlowSchemaGenerator = flowSchemaGenerator;
			ProcessUId = processUId;
			_conversionResults = new Dictionary<string, ExpressionConversionResult>();
			_useShortExpressionConversionCycle = false;
			// Overrides the delegate from the chained constructor, so code conversion uses the
			// convertors of this process's schema generator.
			ConvertExpressionTextToCode = expressionText => FlowSchemaGeneratorUtilities.ConvertExpressionTextToCode(_userConnection, expressionText,
				FlowSchemaGenerator.ExpressionConvertors);
		}

		internal ProcessParameterValueProvider(UserConnection userConnection, Guid processUId, IProcessParameterStore parameterStore,
				IFlowSchemaGenerator flowSchemaGenerator, IProcessInstanceParameterStore instanceParameterStore)
			: this(userConnection, processUId, flowSchemaGenerator, instanceParameterStore) {
			ValidateUtilities.CheckArgumentNull(parameterStore, nameof(parameterStore));
			ProcessParameterStore = parameterStore;
		}

		#endregion

		#region Properties: Protected

		protected Guid ProcessUId { get; set; }

		#endregion

		#region Properties: Internal

		internal IFlowSchemaGenerator FlowSchemaGenerator { get; set; }

		internal IProcessInstanceParameterStore InstanceParameterStore { get; set; }

		#endregion

		#region Properties: Public

		[Obsolete("7.18.5 | Property is not in use and will be removed in upcoming releases. " +
				  "Instead of, please, use GetParameterValue to obtain parameter value.")]
		public IProcessParameterStore ProcessParameterStore { get; internal set; }

		/// <summary>
		/// Value function for system settings.
		/// </summary>
		public Func<string, Type, object> GetSysSettingsValue { get; set; }

		/// <summary>
		/// Function for obtaining external variable value.
		/// </summary>
		public Func<string, object> GetSysVariableValue { get; set; }

		/// <summary>
		/// Function for creating a <see cref="Entity"/> instance.
		/// </summary>
		public Func<Guid, object> CreateEntity { get; set; }

		/// <summary>
		/// Function for converting expression text to code.
		/// </summary>
		public Func<string, string> ConvertExpressionTextToCode { get; set; }

		#endregion
		
		#region Methods: Private

		/// <summary>
		/// Formats the localized evaluation error with the original expression text and the inner
		/// error message. Both EvalExpression overloads use it.
		/// </summary>
		private static string GetExceptionMessageEvaluateExpression(string expressionText, string errorMessage) {
			return string.Format(
				new LocalizableString(ResourceManagerName, "ProcessComponentSet.Exception.EvaluateExpression"),
					expressionText, errorMessage);
		}

		/// <summary>
		/// Returns None when the output collection parameter has no item properties, which stops a
		/// multi-instance writer from being built. Otherwise it wraps the activity's parameters and
		/// options.
		/// </summary>
		private static Option<MultiInstanceParameters> GetMultiInstanceParameterOptions(ProcessSchemaActivity schemaActivity,
				ProcessSchemaMultiInstanceOptions schemaOptions) {
			ProcessSchemaParameterCollection schemaParameters = schemaActivity.ForceGetParameters();
			Guid outputCollectionParameterUId = schemaOptions.OutputCollectionParameterUId;
			ProcessSchemaParameter collectionParam = schemaParameters.GetByUId(outputCollectionParameterUId);
			if (CollectionUtilities.IsNullOrEmpty(collectionParam.ItemProperties)) {
				return Option.None<MultiInstanceParameters>();
			}
			return Option.Some(new MultiInstanceParameters(schemaParameters, schemaOptions));
		}

		#endregion
		
		#region Methods: Private

		/// <summary>
		/// The base references and the ValueProvider variable are registered first, then
		/// UserConnection is added for script code.
		/// </summary>
		private void InitializeScriptSession(UserConnection userConnection) {
			InitializeScriptSession();
			ScriptSession.SetVariable("UserConnection", userConnection);
		}

		/// <summary>
		/// Makes the formula, date and system setting utility types available to script code, and
		/// exposes this provider under the variable name ValueProvider.
		/// </summary>
		private void InitializeScriptSession() {
			ScriptSession.AddReference(typeof(FormulaUtilities));
			ScriptSession.AddReference(typeof(DateTimeUtilities));
			ScriptSession.AddReference(typeof(SysSettings));
			ScriptSession.SetVariable("ValueProvider", this);
		}

		/// <summary>
		/// Handles a placeholder that points at a column of an entity parameter. The variable name
		/// is the optional element name, then the parameter name, then the column name. For
		/// example, element Task1, parameter Contact and column Name give Task1ContactName. The
		/// placeholder's path and the column's value type are recorded so SetExpressionVariables
		/// can later fetch the value from the instance store.
		/// </summary>
		private void ConvertEntityColumnValues(StringBuilder sb, KeyValuePair<string, string> parameterInfo,
				Dictionary<string, KeyValuePair<string, Type>> properties, ProcessParameterMapInfo parameterMapInfo) {
			ProcessSchemaParameter processParameter = FlowSchemaGenerator.GetProcessSchemaParameter(parameterMapInfo.MapPath);
			EntitySchemaColumn column = processParameter.ReferenceSchema.GetSchemaColumnByMetaPath(parameterMapInfo.SubParameterMetaPath);
			Guid elementUId = parameterMapInfo.SchemaElementUId;
			string parameterName = processParameter.Name + column.Name;
			if (GuidUtilities.IsNotEmpty(elementUId)) {
				parameterName = FlowSchemaGenerator.GetParametrizedProcessSchemaElement(elementUId).Name + parameterName;
			}
			Type valueType = column.DataValueType.ValueType;
			KeyValuePair<string, Type> info = new KeyValuePair<string, Type>(parameterInfo.Key, valueType);
			// Assigned through the indexer, so a repeated variable name overwrites the earlier
			// entry instead of throwing.
			properties[parameterName] = info;
			// StringBuilder.Replace substitutes every occurrence of the placeholder text, not just
			// the first.
			sb.Replace(parameterInfo.Value, parameterName);
		}

		/// <summary>
		/// Handles a placeholder for a whole parameter. Parameters are grouped by schema element so
		/// SetExpressionVariables can open one reader per element. The element's variable name maps
		/// to the parameter name, which in turn maps to the schema parameter.
		/// </summary>
		private void ConvertParameterValues(StringBuilder sb, ExpressionConversionResult conversionResult, KeyValuePair<string, string> parameterInfoPath,
				ProcessParameterMapInfo parameterMapInfo) {
			Guid elementUId = parameterMapInfo.SchemaElementUId;
			Dictionary<string, string> propertyParameterMapItem;
			// Both per-element dictionaries are created together, so PropertyParameterMap always
			// has an entry for each key of ProcessSchemaParameterMap. SetExpressionVariables
			// indexes it directly and depends on this.
			if (conversionResult.ProcessSchemaParameterMap.TryGetValue(elementUId, out var parameterMap)) {
				propertyParameterMapItem = conversionResult.PropertyParameterMap[elementUId];
			} else {
				parameterMap = new Dictionary<string, ProcessSchemaParameter>();
				propertyParameterMapItem = new Dictionary<string, string>();
				conversionResult.ProcessSchemaParameterMap[elementUId] = parameterMap;
				conversionResult.PropertyParameterMap[elementUId] = propertyParameterMapItem;
			}
			ProcessSchemaParameter processParameter = FlowSchemaGenerator.GetProcessSchemaParameter(parameterInfoPath.Key);
			string parameterName = processParameter.Name;
			parameterMap[parameterName] = processParameter;
			if (GuidUtilities.IsNotEmpty(elementUId)) {
				parameterName = FlowSchemaGenerator.GetParametrizedProcessSchemaElement(elementUId).Name + parameterName;
			}
			// Add throws ArgumentException if the same variable name is added twice for one
			// element within a single conversion.
			propertyParameterMapItem.Add(parameterName, processParameter.Name);
			sb.Replace(parameterInfoPath.Value, parameterName);
		}

		/// <summary>
		/// A non-empty sub-parameter meta path means the placeholder addresses an entity column.
		/// Any other placeholder is treated as a plain parameter.
		/// </summary>
		private void ConvertPropertyValues(StringBuilder sb, ExpressionConversionResult conversionResult, KeyValuePair<string, string> parameterInfoPath) {
			ProcessParameterMapInfo parameterMapInfo = FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(parameterInfoPath.Key);
			if (StringUtilities.IsNotNullOrEmpty(parameterMapInfo.SubParameterMetaPath)) {
				ConvertEntityColumnValues(sb, parameterInfoPath, conversionResult.Properties, parameterMapInfo);
				return;
			}
			ConvertParameterValues(sb, conversionResult, parameterInfoPath, parameterMapInfo);
		}

		/// <summary>
		/// Looks up the parameter info whose value matches the expression text. In each path pair,
		/// the key is a parameter path and the value is the placeholder text inside the expression.
		/// With no match or no paths, the result keeps the original text and empty maps.
		/// </summary>
		private ExpressionConversionResult ConvertExpression(string expressionText) {
			ProcessParameterInfo parameterInfo = InstanceParameterStore.FindParameterInfoByValue(expressionText);
			var result = new ExpressionConversionResult { Code = expressionText };
			if (parameterInfo?.ProcessParameterInfoPathes == null) {
				return result;
			}
			StringBuilder sb = new StringBuilder(expressionText);
			foreach (KeyValuePair<string, string> parameterInfoPath in parameterInfo.ProcessParameterInfoPathes) {
				ConvertPropertyValues(sb, result, parameterInfoPath);
			}
			result.Code = sb.ToString();
			return result;
		}

		/// <summary>
		/// Loads current values into the script session. For each element it opens one reader over
		/// that element's parameters and sets one typed variable per mapped name. Column variables
		/// then take their value from the instance store by path, falling back to GetDefValue of
		/// the column type when the path is absent.
		/// </summary>
		private void SetExpressionVariables(ExpressionConversionResult result) {
			IEnumerable<KeyValuePair<Guid, Dictionary<string, ProcessSchemaParameter>>> processSchemaParameterMap = result.ProcessSchemaParameterMap;
			foreach (var item in processSchemaParameterMap) {
				Guid schemaElementUId = item.Key;
				Dictionary<string, ProcessSchemaParameter> parameterMap = item.Value;
				Dictionary<string, string> propertyParameterMap = result.PropertyParameterMap[schemaElementUId];
				IEnumerable<ProcessSchemaParameter> processSchemaParameters = parameterMap.Values;
				// The reader is disposed once every variable for this element has been read.
				using (IProcessParametersDataReader reader = InitProcessParametersDataReader(schemaElementUId, processSchemaParameters.ToArray())) {
					foreach (KeyValuePair<string, string> propertyParameterMapItem in propertyParameterMap) {
						// The map value is the parameter name, which selects the schema parameter
						// to read for this variable name.
						ProcessSchemaParameter processParameter = parameterMap[propertyParameterMapItem.Value];
						reader.Read(processParameter);
						object processParameterValue = reader.GetValue(processParameter.DataValueType.ValueType);
						Type processParameterType = processParameter.DataValueType.ValueType;
						ScriptSession.SetVariable(propertyParameterMapItem.Key, processParameterValue, processParameterType);
					}
				}
			}
			foreach (var propertyMapItem in result.Properties) {
				var parameterInfo = propertyMapItem.Value;
				if (!InstanceParameterStore.TryFindValue(parameterInfo.Key, out object value)) {
					value = GetDefValue(parameterInfo.Value);
				}
				ScriptSession.SetVariable(propertyMapItem.Key, value, parameterInfo.Value);
			}
		}

		/// <summary>
		/// expressionText must not be null here, because a Dictionary lookup throws
		/// ArgumentNullException on a null key. On a cache miss the text is rewritten and stored,
		/// and the stored object then has its code converted in place, so the cache holds the final
		/// code.
		/// </summary>
		private ExpressionConversionResult ConvertToCodeExpressionText(string expressionText) {
			string newExpressionText = StringUtilities.IsNullOrEmpty(expressionText) ? expressionText :
				expressionText.Replace(_zeroWidthSpaceCharacter, string.Empty);
			if (!_conversionResults.TryGetValue(newExpressionText, out ExpressionConversionResult conversionResult)) {
				conversionResult = ConvertExpression(newExpressionText);
				_conversionResults.Add(newExpressionText, conversionResult);
				// Conversion runs after substitution, so the convertors see the generated variable
				// names rather than the original placeholders.
				conversionResult.Code = ConvertExpressionTextToCode(conversionResult.Code);
			}
			return conversionResult;
		}

		/// <summary>
		/// On the full cycle, the rewritten code comes from the cache but variable values are
		/// reloaded on every call, so repeated evaluation of one expression reflects current
		/// parameter values.
		/// </summary>
		private string GetExpressionCode(string expressionText) {
			if (_useShortExpressionConversionCycle) {
				return ConvertExpressionTextToCode(expressionText);
			}
			ExpressionConversionResult conversionResult = ConvertToCodeExpressionText(expressionText);
			SetExpressionVariables(conversionResult);
			return conversionResult.Code;
		}

		/// <summary>
		/// If the meta path parses as the primary column's UId, the record id is returned without a
		/// query. Otherwise the query selects just the requested column, skips display values, can
		/// read uncommitted data and applies access rights. A missing record throws, and a null
		/// column value becomes the column type's default.
		/// </summary>
		private object GetEntityColumnValue(Guid entitySchemaUId, Guid recordId, string columnMetaPath) {
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByUId(entitySchemaUId);
			if (Guid.TryParse(columnMetaPath, out Guid columnUId) && entitySchema.PrimaryColumn.UId == columnUId) {
				return recordId;
			}
			var query = new EntitySchemaQuery(entitySchema) {
				CanReadUncommitedData = true,
				UseAdminRights = false,
				IgnoreDisplayValues = true,
				PrimaryQueryColumn = { IsAlwaysSelect = false }
			};
			string columnPath = entitySchema.GetSchemaColumnPathByMetaPath(columnMetaPath);
			EntitySchemaQueryColumn columnQuery = query.AddColumn(columnPath);
			EntitySchemaColumn column = query.GetSchema().Columns.GetByName(columnQuery.Name);
			Entity entity = query.GetEntity(_userConnection, recordId);
			if (entity == null) {
				throw new ProcessParameterValueException(string.Format(
					new LocalizableString(ResourceManagerName, "ProcessParameterValueProvider.Exception.UnableToFindEntityWithId"),
					entitySchema.Name, recordId));
			}
			return entity.GetColumnValue(column.ColumnValueName) ?? GetDefValue(column.ValueType);
		}

		/// <summary>
		/// Convenience overload for reads that are not a re-execution.
		/// </summary>
		private IProcessParametersDataReader InitProcessParametersDataReader(Guid schemaElementUId, params ProcessSchemaParameter[] parameters) {
			return InitProcessParametersDataReader(schemaElementUId, isReExecution: false, parameters);
		}

		private IProcessParametersDataReader InitProcessParametersDataReader(Guid schemaElementUId, bool isReExecution,
				IEnumerable<ProcessSchemaParameter> parameters) {
			var args = new ParametersReaderOptions {
				SchemaElementUId = schemaElementUId,
				Parameters = parameters,
				IsReExecution = isReExecution
			};
			return CreateProcessParametersDataReader(args);
		}

		/// <summary>
		/// Overwrites the caller's ValueProvider and ParameterStore on the passed options object,
		/// so every reader built here uses this provider and its instance store.
		/// </summary>
		private IProcessParametersDataReader CreateProcessParametersDataReader(ParametersReaderOptions options) {
			options.ValueProvider = this;
			options.ParameterStore = InstanceParameterStore;
			return ParameterReaderFactory(options);
		}
		
		#endregion
		
		#region Methods: Internal

		/// <summary>
		/// Returns None unless the element is an activity whose multi-instance options are of the
		/// ProcessSchemaMultiInstanceOptions type.
		/// </summary>
		internal static Option<MultiInstanceParameters> GetMultiInstanceParameterOptions(BaseProcessSchemaElement element) {
			if (!(element is ProcessSchemaActivity schemaActivity)) {
				return Option.None<MultiInstanceParameters>();
			}
			if (!(schemaActivity.MultiInstanceOptions is ProcessSchemaMultiInstanceOptions schemaOptions)) {
				return Option.None<MultiInstanceParameters>();
			}
			return GetMultiInstanceParameterOptions(schemaActivity, schemaOptions);
		}

		/// <summary>
		/// Returns false for an empty key or an empty stack. Otherwise it compares against the top
		/// entry only.
		/// </summary>
		internal virtual bool HasExpressionContext(string contextKey) {
			if (StringUtilities.IsNotNullOrEmpty(contextKey) && CollectionUtilities.IsNotEmpty(_expressionContexts)) {
				return _expressionContexts.Peek().Key == contextKey;
			}
			return false;
		}

		/// <summary>
		/// When the keyed context is composite, a missing property gives null. A non-composite
		/// context is returned as is, and a key mismatch gives null.
		/// </summary>
		internal virtual object GetExpressionContextPropertyValue(string contextKey, string propertyName) {
			object context = GetExpressionContext(contextKey);
			if (context is ICompositeObject compositeObject) {
				return compositeObject.TryGetValue(propertyName, out object value) ? value : null;
			}
			return context;
		}

		/// <summary>
		/// Unlike the keyed overload, a property missing from a composite context returns the
		/// composite itself rather than null. An empty stack gives null.
		/// </summary>
		internal virtual object GetExpressionContextPropertyValue(string propertyName) {
			object context = CollectionUtilities.IsNotEmpty(_expressionContexts) ? _expressionContexts.Peek().Value : null;
			if (context is ICompositeObject compositeObject
					&& compositeObject.TryGetValue(propertyName, out object value)) {
				return value;
			}
			return context;
		}

		/// <summary>
		/// Reads the source parameter through a reader for its element and takes the value as the
		/// result parameter's type, substituting defValue when it is null. The value is then
		/// written into the instance store under the result meta path.
		/// </summary>
		internal virtual void EvaluateFormula(ProcessParameterMapInfo sourceParameterMapInfo, string resultParameterMetaPath,
				object defValue) {
			ProcessSchemaParameter sourceSchemaParameter = FlowSchemaGenerator.GetProcessSchemaParameter(sourceParameterMapInfo);
			IProcessParametersDataReader reader = InitProcessParametersDataReader(sourceParameterMapInfo.SchemaElementUId,
				sourceSchemaParameter);
			reader.Read(sourceSchemaParameter);
			ProcessSchemaParameter resultSchemaParameter = FlowSchemaGenerator.GetProcessSchemaParameter(resultParameterMetaPath);
			object value = reader.GetValue(resultSchemaParameter.DataValueType.ValueType) ?? defValue;
			InstanceParameterStore.UpdateParameterValue(resultParameterMetaPath, value);
		}

		/// <summary>
		/// Only the top entry is matched, so a key that sits deeper in the stack yields null.
		/// </summary>
		internal virtual object GetExpressionContext(string contextKey) {
			if (CollectionUtilities.IsEmpty(_expressionContexts)) {
				return null;
			}
			KeyValuePair<string, object> item = _expressionContexts.Peek();
			return item.Key == contextKey ? item.Value : null;
		}

		internal object GetParameterValue(ProcessSchemaParameter parameter, Guid schemaElementUId) {
			return GetParameterValue(parameter, schemaElementUId, isReExecution: false);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Checks the expression text.
		/// </summary>
		/// <param name="expressionText">The text of the expression.</param>
		/// <param name="resultType">Expression result type.</param>
		public void ValidateExpression(string expressionText, Type resultType) {
			// Only the line feed character is checked; text containing a carriage return alone
			// passes this check.
			if (StringUtilities.IsNotNullOrEmpty(expressionText) && expressionText.Contains(NewLineCharacter)) {
				throw new ValidateExpressionException(
					new LocalizableString(ResourceManagerName, "ProcessComponentSet.Exception.InvalidNewLineCharacter"));
			}
			// Always takes the full conversion path regardless of the short-cycle flag, so it
			// needs the conversion cache and instance store that only the process-bound
			// constructor supplies.
			ExpressionConversionResult conversionResult = ConvertToCodeExpressionText(expressionText);
			SetExpressionVariables(conversionResult);
			ScriptSession.Validate(conversionResult.Code, resultType);
		}

		/// <summary>
		/// Returns the value of the system setting.
		/// </summary>
		/// <param name="code">System setting code.</param>
		/// <param name="type">The type of the system setting value.</param>
		/// <returns>Returns the value of the system setting.</returns>
		/// <exception cref="SettingsPropertyNotFoundException">
		/// Throws an exception that the system setting was not found,
		/// if the value of the system setting is not available.
		/// </exception>
		public object GetNoneEmptySysSettingsValue(string code, Type type) {
			// Only a null result throws. Any other value from the delegate is returned unchanged.
			object result = GetSysSettingsValue(code, type);
			if (result == null) {
				throw new SettingsPropertyNotFoundException(string.Format(
					new LocalizableString(ResourceManagerName, "ProcessParametersDataReader.Exception.SysSettingValueIsNull"),
						code));
			}
			return result;
		}

		/// <summary>
		/// Calculates the value of the expression.
		/// </summary>
		/// <typeparam name="T">The type in which the result value will be returned.</typeparam>
		/// <param name="expressionText">The text of the expression.</param>
		/// <returns>Returns the value calculated by the expression.</returns>
		public T EvalExpression<T>(string expressionText) {
			// Any exception from conversion, variable loading or evaluation is wrapped in
			// InvalidOperationException with a localized message. The original exception is kept
			// as the inner exception.
			try {
				string code = GetExpressionCode(expressionText);
				return ScriptSession.Eval<T>(code);
			} catch (Exception ex) {
				throw new InvalidOperationException(GetExceptionMessageEvaluateExpression(expressionText, ex.Message), ex);
			}
		}

		/// <summary>
		/// Calculates the value of the expression.
		/// </summary>
		/// <param name="expressionText">The text of the expression.</param>
		/// <returns>Returns the value calculated by the expression.</returns>
		public object EvalExpression(string expressionText) {
			// A null result type is passed through to ScriptSession.Eval.
			return EvalExpression(expressionText, null);
		}

		/// <summary>
		/// Calculates the value of the expression.
		/// </summary>
		/// <param name="expressionText">The text of the expression.</param>
		/// <param name="resultType">Expression result type.</param>
		/// <returns>Returns the value calculated by the expression.</returns>
		public object EvalExpression(string expressionText, Type resultType) {
			try {
				string code = GetExpressionCode(expressionText);
				return ScriptSession.Eval(code, resultType);
			} catch (Exception ex) {
				throw new InvalidOperationException(GetExceptionMessageEvaluateExpression(expressionText, ex.Message), ex);
			}
		}

		/// <summary>
		/// Returns the value of the process parameter.
		/// </summary>
		/// <param name="parameterMapInfo">The map of the process parameter.</param>
		/// <returns>Returns the value of the process parameter.</returns>
		public virtual object GetParameterValue(ProcessParameterMapInfo parameterMapInfo, bool isReExecution) {
			// A column sub-path is read directly from the instance store by its combined path
			// without a reader. A whole parameter is read through a reader for its element.
			if (StringUtilities.IsNotNullOrEmpty(parameterMapInfo.SubParameterMetaPath)) {
				string parameterInfoPath = FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameterMapInfo.MapPath,
					parameterMapInfo.SubParameterMetaPath);
				return InstanceParameterStore.FindParameterValue(parameterInfoPath);
			}
			ProcessSchemaParameter processParameter = FlowSchemaGenerator.GetProcessSchemaParameter(parameterMapInfo);
			return GetParameterValue(processParameter, parameterMapInfo.SchemaElementUId, isReExecution);
		}

		/// <summary>
		/// Returns the value of the process parameter.
		/// </summary>
		/// <param name="parameterMapInfo">The map of the process parameter.</param>
		/// <returns>Returns the value of the process parameter.</returns>
		public virtual object GetParameterValue(ProcessParameterMapInfo parameterMapInfo) {
			return GetParameterValue(parameterMapInfo, isReExecution: false);
		}

		/// <summary>
		/// Returns the value of the process parameter.
		/// </summary>
		/// <param name="schemaElementUId">Unique schema element identifier.</param>
		/// <param name="parameter">Process schema parameter.</param>
		/// <param name="isReExecution">"True", if process executing is repeated.</param>
		public object GetParameterValue(ProcessSchemaParameter parameter, Guid schemaElementUId, bool isReExecution) {
			// The reader starts with no preloaded parameters, reads just this one, and is disposed
			// after the value is taken.
			using (IProcessParametersDataReader reader = InitProcessParametersDataReader(schemaElementUId, isReExecution,
					_emptyParametersCollection)) {
				reader.Read(parameter);
				Type parameterType = parameter.DataValueType.ValueType;
				return reader.GetValue(parameterType);
			}
		}

		/// <summary>
		/// Returns the value of the column from the entity by process parameter ID.
		/// </summary>
		/// <param name="entitySchemaUId">The unique ID of the entity schema.</param>
		/// <param name="recordIdPath">Process parameter path with entity ID.</param>
		/// <param name="columnMetaPath">Entity schema column path.</param>
		/// <returns>Returns the value of the column.</returns>
		public object GetEntityColumnValue(Guid entitySchemaUId, string recordIdPath, string columnMetaPath) {
			// The record id must be stored as a Guid under recordIdPath. Otherwise
			// ItemNotFoundException reports the path and this process's UId.
			if (!InstanceParameterStore.TryGetParameterValue<Guid>(recordIdPath, out Guid recordId)) {
				throw new ItemNotFoundException(new LocalizableString(ResourceManagerName, "ProcessEngine.Exception.ItemNotFoundBy.Path"),
					recordIdPath, ProcessUId.ToString());
			}
			return GetEntityColumnValue(entitySchemaUId, recordId, columnMetaPath);
		}

		/// <summary>
		/// Returns the value of the process parameter.
		/// </summary>
		/// <param name="schemaElementUId">Unique schema element identifier.</param>
		/// <param name="compositeObject">The property source of the composite object.</param>
		/// <param name="parameter">Process schema parameter.</param>
		/// <param name="isReExecution">"True", if process executing is repeated.</param>
		/// <returns>Returns the value of the process parameter.</returns>
		/// <remarks>
		/// The method is used to obtain the parameter of the property composite object. Since the name of the property can be arbitrary, we
		/// build it according to the following pattern: SchemaElementUId + KEYWORD(PropertyName | PropertyMetaPath) + guid of the source process
		/// parameter. For example: {ce71cadf-7878-4e25-8641-68a5383e5d57}PropertyName{6d9199d1-9565-446a-9b37-d2b14f51d412}, where:
		/// ce71cadf-7878-4e25-8641-68a5383e5d57 is the unique identifier of the stage that refers to this property;
		/// 6d9199d1-9565-446a-9b37-d2b14f51d412 is the unique identifier of the source parameter.
		/// Everything is fine if the process parameter is specified as a source, but if you use a parameter from the item collection (ItemProperties),
		/// the parameter name will have a different format: ContainerSchemaElementUId + KEYWORD(PropertyName | PropertyMetaPath) + guid of the source
		/// parameter. Those there is no name of the schema element that refers to process parameter (PSE). Therefore, to obtain a property from
		/// a composite object, use the expression by the parameter value: [|Source.PropertyName|] or [|Current.PropertyName|].
		/// </remarks>
		public object GetParameterValue(ProcessSchemaParameter parameter, Guid schemaElementUId, object compositeObject, bool isReExecution) {
			// Pushes the composite object keyed by the parameter's source value, or an empty
			// string when that value is null. Expressions read during this call can then reach the
			// object through the context lookups. The finally block pops the entry even when
			// reading throws, which keeps the stack balanced.
			if (compositeObject == null) {
				return GetParameterValue(parameter, schemaElementUId, isReExecution);
			}
			try {
				string sourceParameterContextKey = parameter.SourceValue.Value ?? string.Empty;
				_expressionContexts.Push(new KeyValuePair<string, object>(sourceParameterContextKey, compositeObject));
				return GetParameterValue(parameter, schemaElementUId, isReExecution);
			} finally {
				_expressionContexts.Pop();
			}
		}

		#endregion
		
		#region Methods: Internal

		/// <summary>
		/// For a multi-instance activity, the input collection's item properties are read using the
		/// current iteration number, or 0 without a flow context. An iteration count reader is
		/// returned with all parameters before any filtering. It requires a multi-instance
		/// activity, since the cast fails for options of the base type.
		/// </summary>
		Option<IProcessParametersDataReader> IInternalProcessParameterValueProvider.CreateParameterValueReader(IProcessElementMetaInfo element,
				ElementParametersReaderOptions options) {
			IEnumerable<ProcessSchemaParameter> parameters = element.ForceGetParameters();
			ParametersReaderOptions args = new ParametersReaderOptions();
			if (element is ProcessSchemaActivity activity && activity.MultiInstanceOptions != null) {
				ProcessSchemaParameter inputCollectionParameter = activity.Parameters.GetByUId(activity.MultiInstanceOptions.InputCollectionParameterUId);
				parameters = inputCollectionParameter.ItemProperties;
				int iterationNumber = options.FlowContext?.MultiInstanceExecutionData.CurrentIterationNumber ?? 0;
				args = new MultiInstanceParametersReaderOptions {
					IterationNumber = iterationNumber,
					InputCollectionParameter = inputCollectionParameter
				};
			}
			args.SchemaElementUId = element.UId;
			args.ValueProvider = this;
			args.ParameterStore = InstanceParameterStore;
			args.IsReExecution = options.IsReExecution;
			if (options.IsIterationCountReaderRequired) {
				args.Parameters = parameters;
				return Option.Some(MultiInstanceParametersReaderFactory((MultiInstanceParametersReaderOptions)args));
			}
			if (options.UseOnlyModifiedParameters) {
				// Keeps only parameters whose source value was modified in the element's parent
				// schema. The filter is deferred and runs when the collection is enumerated.
				parameters = parameters.Where(parameter => parameter.SourceValue.ModifiedInSchemaUId == element.ParentMetaSchema.UId);
			}
			// Returns None when nothing is left to read, including after filtering, so callers can
			// skip reading.
			if (CollectionUtilities.IsNullOrEmpty(parameters)) {
				return Option.None<IProcessParametersDataReader>();
			}
			args.Parameters = parameters;
			return Option.Some(
				args is MultiInstanceParametersReaderOptions multiInstanceOptions
					? MultiInstanceParametersReaderFactory(multiInstanceOptions)
					: ParameterReaderFactory(args)
			);
		}

		object IInternalProcessParameterValueProvider.GetExpressionContextPropertyValue(string propertyName) {
			return GetExpressionContextPropertyValue(propertyName);
		}
		
		object IInternalProcessParameterValueProvider.GetExpressionContextPropertyValue(string contextKey, string propertyName) {
			return GetExpressionContextPropertyValue(contextKey, propertyName);
		}

		bool IInternalProcessParameterValueProvider.HasExpressionContext(string contextKey) {
			return HasExpressionContext(contextKey);
		}

		IFlowSchemaGenerator IInternalProcessParameterValueProvider.FlowSchemaGenerator => FlowSchemaGenerator;

		Func<Guid, object> IInternalProcessParameterValueProvider.CreateEntity => CreateEntity;

		IProcessParametersDataReader IInternalProcessParameterValueProvider.CreateParameterValueReader(Guid schemaElementUId, IEnumerable<ProcessSchemaParameter> parameters,
				bool isReExecution) {
			return InitProcessParametersDataReader(schemaElementUId, isReExecution, parameters);
		}

		IProcessParametersDataReader IInternalProcessParameterValueProvider.CreateParameterValueReader(ParametersReaderOptions options) {
			return CreateProcessParametersDataReader(options);
		}

		/// <summary>
		/// A null element gives None. Plain elements and activities without multi-instance options
		/// get a simple writer. A multi-instance activity gets a collection writer only when the
		/// resulting-collection feature is on, a flow context id is set, and the output collection
		/// has item properties.
		/// </summary>
		Option<IProcessInstanceParametersDataWriter> IInternalProcessParameterValueProvider.CreateParameterValueWriter(IProcessElementMetaInfo element,
				ParametersWriterOptions options) {
			if (element == null) {
				return Option.None<IProcessInstanceParametersDataWriter>();
			}
			ProcessSchemaParameterCollection parameters = element.ForceGetParameters();
			// The caller's options are filled in before branching, so both writer kinds share the
			// store, the parameters and the element UId.
			options.ParameterStore = InstanceParameterStore;
			options.Parameters = parameters;
			options.SchemaElementUId = element.UId;
			if (!(element is ProcessSchemaActivity schemaActivity)) {
				return Option.Some(ParametersWriterFactory(options));
			}
			if (!(schemaActivity.MultiInstanceOptions is ProcessSchemaMultiInstanceOptions schemaOptions)) {
				return Option.Some(ParametersWriterFactory(options));
			}
			if (!GlobalAppSettings.FeatureUseProcessResultingCollection || GuidUtilities.IsEmpty(options.FlowContextId)) {
				return Option.None<IProcessInstanceParametersDataWriter>();
			}
			Option<MultiInstanceParameters> parameterInfoOption = GetMultiInstanceParameterOptions(schemaActivity, schemaOptions);
			if (!parameterInfoOption.HasValue) {
				return Option.None<IProcessInstanceParametersDataWriter>();
			}
			var newWriterOptions = new MultiInstanceParametersWriterOptions(options) {
				ParametersInfo = parameterInfoOption.Value,
				DataWriterSettings = {
					ForceWrite = !GlobalAppSettings.FeatureUseProcessParameterDataOptimization || options.DataWriterSettings.ForceWrite
				}
			};
			return Option.Some(MultiInstanceParametersWriterFactory(newWriterOptions));
		}

		#endregion
		
		#region Nested: ExpressionConversionResult

		/// <summary>
		/// Result of rewriting one expression. Code holds the final script code.
		/// PropertyParameterMap and ProcessSchemaParameterMap hold, per element UId, variable name
		/// to parameter name and parameter name to schema parameter. Properties maps each column
		/// variable to its store path and value type.
		/// </summary>
		private class ExpressionConversionResult {
			
			public string Code { get; set; }
			
			public Dictionary<Guid, Dictionary<string, string>> PropertyParameterMap { get; } = new Dictionary<Guid, Dictionary<string, string>>();
			
			public Dictionary<Guid, Dictionary<string, ProcessSchemaParameter>> ProcessSchemaParameterMap { get; } =
					new Dictionary<Guid, Dictionary<string, ProcessSchemaParameter>>();
			
			public Dictionary<string, KeyValuePair<string, Type>> Properties { get; } = new Dictionary<string, KeyValuePair<string, Type>>();
			
		}

		#endregion

	}
}
