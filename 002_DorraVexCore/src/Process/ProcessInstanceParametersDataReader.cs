/*
 * Reads the parameters of one process schema element one at a time, like a data reader cursor, and
 * resolves each parameter's value. Read sets per-parameter state from the schema: the source kind
 * and the raw string. It then looks up mapping info in the instance parameter store by parameter
 * path, follows Mapping links to the final source, and lets that info replace the source and the
 * string. The typed getters try, in order, the store, script evaluation and conversion of the
 * constant string, falling back to defaults when the source is Default or the string is empty.
 * GetValue also rebuilds list-typed values into object lists or composite object lists from the
 * item properties. Every getter reads the state left by the last Read call, so Read must come
 * first; Dispose drops the enumerator and the cached map.
 */
namespace DorraVex.Core.Process {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Text.RegularExpressions;
	using DorraVex.Common;

	/// <summary>
	/// Параметры экземпляра процесса.
	/// </summary>
	internal class ProcessInstanceParametersDataReader : DataReader, IProcessParametersDataReader
	{
		#region Constants: Private

		/// <summary>
		/// Upper bound on the Mapping links followed for one parameter; the hundredth link throws,
		/// which stops a chain that loops back on itself.
		/// </summary>
		private const int MaxParameterLinkCount = 100;
		private const string DorraVexCoreResource = "DorraVex.Core";

		#endregion

		#region Fields: Private

		private readonly IInternalProcessParameterValueProvider _valueProvider;
		/// <summary>
		/// Chosen in the constructor: with an empty element id it builds the path from the
		/// parameter UId alone, otherwise it also passes the element id.
		/// </summary>
		private readonly Func<Guid, string> _getProcessParameterPath;

		/// <summary>
		/// Set when the source is Default or the resolved string is empty; _defValue then holds the
		/// default value of the parameter's type.
		/// </summary>
		private bool _isNullOrEmpty;
		private bool _isDisposed;
		/// <summary>
		/// For nested parameters DefaultValue comes from the expression context by name rather than
		/// from _defValue.
		/// </summary>
		private bool _isNested;
		private object _defValue;
		private string _currentStringValue;
		private string _ownParameterPath;
		/// <summary>
		/// Copied from the mapping info; when true it forces GetCanUseParameterStore to allow the
		/// store.
		/// </summary>
		private bool _mustReadFromStore;
		private ProcessSchemaParameterValueSource _source;
		private IEnumerable<ProcessSchemaParameter> _schemaElementParameters;
		private DataValueType _dataValueType;
		/// <summary>
		/// When the current parameter's UId equals this one, Guid reads return _performerId, or
		/// Guid.Empty if it is null, before any other source is tried.
		/// </summary>
		private readonly Guid? _performerParameterUId;
		private readonly Guid? _performerId;
		private IDictionary<string, ProcessParameterInfo> _parametersMapInfo;
		private IEnumerator<ProcessSchemaParameter> _enumerator;
		private string _parameterPath;
		private string _currentName;

		#endregion

		#region Properties: Private

		/// <summary>
		/// Loaded once on first access; with no store it is an empty map, so
		/// FindProcessParameterInfo returns null for every parameter.
		/// </summary>
		private IDictionary<string, ProcessParameterInfo> ParametersMapInfo => _parametersMapInfo ??
			(_parametersMapInfo = LoadParametersMapInfo());

		/// <summary>
		/// Created lazily so Read() walks the sequence once; after Dispose it throws
		/// ObjectDisposedException, since the sequence reference has been cleared.
		/// </summary>
		private IEnumerator<ProcessSchemaParameter> Enumerator {
			get {
				if (_isDisposed) {
					throw new ObjectDisposedException(nameof(ProcessSchemaParameterCollection));
				}
				return _enumerator ?? (_enumerator = _schemaElementParameters.GetEnumerator());
			}
		}

		/// <summary>
		/// True only for sources other than Script and ConstValue whose string the value provider
		/// recognises as an expression context reference; SetReaderState then keeps the schema's
		/// own string instead of the mapping's initial value.
		/// </summary>
		private bool UseExpressionContext => _source != ProcessSchemaParameterValueSource.Script &&
			_source != ProcessSchemaParameterValueSource.ConstValue && _valueProvider.HasExpressionContext(_currentStringValue);

		#endregion

		#region Properties: Protected

		private IProcessInstanceParameterStore InstanceParameterStore { get; }
		private object DefaultValue => _isNested ? _valueProvider.GetExpressionContextPropertyValue(_currentName) : _defValue;
		protected bool IsReExecution { get; private set; }
		protected Guid SchemaElementUId { get; private set; }
		protected ProcessSchemaParameter CurrentParameter { get; private set; }
		protected ProcessParameterInfo CurrentParameterMappingInfo { get; private set; }
		protected string ParameterPath => _parameterPath;

		#endregion

		#region Properties: Public

		/// <inheritdoc/>
		public override string CurrentName => _currentName;

		/// <inheritdoc/>
		public override object CurrentValue => _isNullOrEmpty ? _defValue : _currentStringValue;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса ProcessInstanceParametersDataReader.
		/// </summary>
		/// <param name="schemaElementUId">Идентификатор элемента схемы.</param>
		/// <param name="schemaParameters">Схема параметров.</param>
		/// <param name="valueProvider">Провайдер значений.</param>
		public ProcessInstanceParametersDataReader(Guid schemaElementUId, IEnumerable<ProcessSchemaParameter> schemaParameters,
			ProcessParameterValueProvider valueProvider, bool isReExecution = false)
			: this(CreateConstructorOptions(schemaParameters, valueProvider, isReExecution, schemaElementUId)) {
		}

		/// <summary>
		/// Создает экземпляр класса ProcessInstanceParametersDataReader.
		/// </summary>
		/// <param name="options">Параметры конструктора.</param>
		public ProcessInstanceParametersDataReader(ParametersReaderOptions options) {
			_schemaElementParameters = options.Parameters;
			_valueProvider = options.ValueProvider;
			InstanceParameterStore = options.ParameterStore;
			IsReExecution = options.IsReExecution;
			Guid schemaElementUId = options.SchemaElementUId;
			_performerParameterUId = options.PerformerParameterUId;
			_performerId = options.PerformerId;
			// With an empty element id, SchemaElementUId stays Guid.Empty, which
			// CheckIsValidParameterInfo uses to pick the exception that carries no element id.
			if (GuidUtilities.IsEmpty(schemaElementUId)) {
				_getProcessParameterPath = FlowSchemaGeneratorUtilities.GetProcessParameterPath;
			} else {
				SchemaElementUId = schemaElementUId;
				_getProcessParameterPath = (parameterUId) => FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameterUId,
					schemaElementUId);
			}
		}

		#endregion

		#region Methods: Private

		private static ParametersReaderOptions CreateConstructorOptions(IEnumerable<ProcessSchemaParameter> parameters,
				ProcessParameterValueProvider valueProvider, bool isReExecution, Guid schemaElementUId) {
			// The store comes from the value provider, so this constructor path never gets a
			// performer parameter or performer id.
			return new ParametersReaderOptions {
				Parameters = parameters,
				ValueProvider = valueProvider,
				ParameterStore = valueProvider.InstanceParameterStore,
				IsReExecution = isReExecution,
				SchemaElementUId = schemaElementUId
			};
		}

		/// <summary>
		/// An empty list still needs an element type: for a raw value such as List&lt;Guid&gt;, the
		/// single generic argument Guid gives a typed empty list; otherwise the list is built from
		/// the collected items.
		/// </summary>
		private static object CreateObjectListValue(object value, List<object> complexList) {
			if (!complexList.Any()) {
				var genericsArguments = value?.GetType().GenericTypeArguments;
				if (genericsArguments != null && genericsArguments.Length == 1) {
					return ObjectList.Create(genericsArguments.First());
				}
			}
			return ObjectList.Create(complexList);
		}

		private bool GetHasValue(string path) {
			return InstanceParameterStore.GetHasValue(path);
		}

		private IDictionary<string, ProcessParameterInfo> LoadParametersMapInfo() {
			if (InstanceParameterStore == null) {
				return new Dictionary<string, ProcessParameterInfo>();
			}
			return InstanceParameterStore.GetParametersInfo();
		}

		private string GetProcessParameterPath(Guid parameterUId) {
			return _getProcessParameterPath(parameterUId);
		}

		/// <summary>
		/// Called after each increment, so the error fires on exactly the hundredth hop and names
		/// the source parameter.
		/// </summary>
		private void CheckMaxParameterLinkCount(int loopCount, string sourceParameterName) {
			if (loopCount == MaxParameterLinkCount) {
				throw new InvalidObjectStateException(
					String.Format((string)
						new LocalizableString(DorraVexCoreResource, "ProcessParametersDataReader.Exception.MaxLoopCountIsReached"),
						sourceParameterName));
			}
		}

		/// <summary>
		/// Sets both the own path and the working path before resolving; GetCanUseParameterStore
		/// later compares them to tell whether mapping moved the path.
		/// </summary>
		private ProcessParameterInfo FindProcessParameterInfo (ProcessSchemaParameter schemaParameter) {
			_ownParameterPath = GetProcessParameterPath(schemaParameter.UId);
			_parameterPath = _ownParameterPath;
			if (ParametersMapInfo.Count == 0) {
				return null;
			}
			string sourceParameterName = schemaParameter.Name;
			return FindParameterInfo(sourceParameterName, ref _parameterPath);
		}

		/// <summary>
		/// Follows Mapping links: each entry with Source Mapping holds in Value the path of the
		/// next parameter, and sourceParameterPath is updated in place. Example: A maps to B and B
		/// maps to C, where C is a constant; the loop runs twice, the path ends at C, and C's info
		/// is returned. A path missing from the map returns null.
		/// </summary>
		private ProcessParameterInfo FindParameterInfo(string sourceParameterName, ref string sourceParameterPath) {
			ProcessParameterInfo parameterInfo;
			IDictionary<string, ProcessParameterInfo> parameterMapInfo = ParametersMapInfo;
			// On re-execution the first hop uses the initial source and value; a parameter that
			// was not initially mapped returns its own info (or null) without following any links.
			if (IsReExecution) {
				if (!parameterMapInfo.TryGetValue(sourceParameterPath, out parameterInfo) ||
						parameterInfo.InitialSource != ProcessSchemaParameterValueSource.Mapping) {
					return parameterInfo;
				}
				sourceParameterPath = parameterInfo.InitialValue;
			}
			int loopCount = 0;
			while (parameterMapInfo.TryGetValue(sourceParameterPath, out parameterInfo) &&
					parameterInfo.Source == ProcessSchemaParameterValueSource.Mapping) {
				loopCount++;
				sourceParameterPath = parameterInfo.Value;
				CheckMaxParameterLinkCount(loopCount, sourceParameterName);
			}
			return parameterInfo;
		}

		/// <summary>
		/// Takes the second regex group of the lookup macro; no match, or an empty group, leaves
		/// String.Empty and returns false.
		/// </summary>
		private bool TryParseLookupValue(string sourceValue, out string result) {
			result = String.Empty;
			Match match = GeneratorUtilities.GetRegexLookupValueMacros().Match(sourceValue);
			if (match.Success) {
				result = match.Groups[2].Value;
			}
			return result != String.Empty;
		}

		/// <summary>
		/// Builds column values from the serialized mapping in the current parameter's source
		/// value. EntityMapping items go to FetchMetaPathes, path to path, for later fetching. A
		/// value bound to a single process parameter is resolved through the value provider, and
		/// any other non-empty value goes to FillEntityColumnValues. Items with an empty value are
		/// skipped, and a duplicate meta path makes Dictionary.Add throw.
		/// </summary>
		private object ConvertToEntityColumnMappingValues() {
			var mappingCollection = EntityColumnMappingCollection.DeserializeValue(CurrentParameter.SourceValue);
			var result = new EntityColumnMappingValues(new Dictionary<string, object>(), new Dictionary<string, string>());
			Dictionary<string, object> columnValues = result.Values;
			foreach (var mappingItem in mappingCollection) {
				string metaPath = mappingItem.ColumnMetaPath;
				string value = mappingItem.Value.Value;
				// В случае типа источника EntityMapping, происходит заполнение ColumnMetaPath - ColumnMetaPath,
				// чтобы в дальнейшем можно было добавить поля для выборки данных.
				if (mappingItem.Value.Source == ProcessSchemaParameterValueSource.EntityMapping) {
					result.FetchMetaPathes.Add(metaPath, value);
				} else if (!StringUtilities.IsNullOrEmpty(value)) {
					var mapInfo = BaseFlowSchemaGenerator<ProcessSchema>.GetParameterMapData(value);
					bool isProcessParameterBinding = BaseFlowSchemaGenerator<ProcessSchema>
						.GetIsProcessParameterBinding(mapInfo, value);
					if (isProcessParameterBinding) {
						// Only the first map item is read for a process parameter binding.
						ProcessParameterMapInfo mapItem = mapInfo.First.Value;
						object columnValue = _valueProvider.GetParameterValue(mapItem, false);
						columnValues.Add(metaPath, columnValue);
					} else {
						FillEntityColumnValues(columnValues, metaPath, mappingItem.Value);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Tries script evaluation (typed when a DataValueType is given), then lookup or Guid, then
		/// date-time, date and time constants, and finally stores the raw string. The first success
		/// wins, so a value that parses as a Guid never reaches the date parsers.
		/// </summary>
		private void FillEntityColumnValues(Dictionary<string, object> columnValues, string metaPath,
				ProcessSchemaParameterValue parameterValue) {
			object columnValue;
			if (GetIsScriptValueSource(parameterValue.Source)) {
				DataValueType dataValueType = parameterValue.DataValueType;
				columnValue = dataValueType == null 
					? _valueProvider.EvalExpression<object>(parameterValue.Value)
					: _valueProvider
						.EvalExpression(parameterValue.Value, dataValueType.ValueType);
				columnValues.Add(metaPath, columnValue);
				return;
			}
			if (TryParseLookupValue(parameterValue.Value, out Guid queryParameterValue)) {
				columnValues.Add(metaPath, queryParameterValue);
				return;
			}
			if (ProcessParameterDataUtils.TryParseDateTimeValueFromConst(parameterValue.Value, out DateTime dateTimeValue)) {
				columnValues.Add(metaPath, dateTimeValue);
				return;
			}
			if (ProcessParameterDataUtils.TryParseDateValueFromConst(parameterValue.Value, out DateTime dateValue)) {
				columnValues.Add(metaPath, dateValue);
				return;
			}
			if (ProcessParameterDataUtils.TryParseTimeValueFromConst(parameterValue.Value, out TimeSpan timeSpan)) {
				columnValues.Add(metaPath, timeSpan);
				return;
			}
			columnValue = parameterValue.Value;
			columnValues.Add(metaPath, columnValue);
		}

		/// <summary>
		/// Accepts either the lookup macro or a bare Guid string; new Guid throws if the macro's
		/// inner text is not a valid Guid.
		/// </summary>
		private bool TryParseLookupValue(string parameterValue, out Guid value) {
			if (TryParseLookupValue(parameterValue, out string result)) {
				value = new Guid(result);
				return true;
			}
			return Guid.TryParse(parameterValue, out value);
		}

		private bool GetIsScriptValueSource(ProcessSchemaParameterValueSource valueSource) {
			return valueSource == ProcessSchemaParameterValueSource.Script;
		}

		/// <summary>
		/// Decides whether the store may be consulted. It is allowed when forced by the mapping
		/// info; on a first run, when the store holds a value at the resolved path; on
		/// re-execution, only when mapping moved the path away from the parameter's own path.
		/// </summary>
		private bool GetCanUseParameterStore() {
			if (_mustReadFromStore) {
				return true;
			}
			if (!IsReExecution) {
				return GetHasValue(ParameterPath);
			}
			return _ownParameterPath != ParameterPath;
		}

		/// <summary>
		/// Unlike GetCanUseParameterStore, the re-execution case also needs a stored value, so this
		/// is true only when forced or when the store holds a value at the resolved path.
		/// </summary>
		private bool GetValueShouldBeReadFromParameterStore() {
			if (!GetCanUseParameterStore()) {
				return false;
			}
			if (_mustReadFromStore) {
				return true;
			}
			return GetHasValue(ParameterPath);
		}

		private string GetParameterStringValue() {
			var schemaParameterValue = GetSchemaParameterValue();
			return schemaParameterValue.Value;
		}

		/// <summary>
		/// Reads the schema parameter at the resolved path, which after mapping can be a different
		/// parameter from CurrentParameter.
		/// </summary>
		private ProcessSchemaParameterValue GetSchemaParameterValue() {
			return _valueProvider.FlowSchemaGenerator
				.GetProcessSchemaParameter(ParameterPath).SourceValue;
		}

		/// <summary>
		/// Only ConstValue sources take a plain or localized string straight from the schema.
		/// </summary>
		private bool SkipGetLocalizedStringValue() {
			return _source != ProcessSchemaParameterValueSource.ConstValue;
		}

		// Возвращает признак заполнения значения. Если значение установлено, то оно указывается в параметре value.
		private bool TryGetStringValue(out string value) {
			if (SkipGetLocalizedStringValue()) {
				value = null;
				return false;
			}
			value = GetParameterStringValue();
			return true;
		}

		// Возвращает признак заполнения значения. Если значение установлено, то оно указывается в параметре value.
		private bool TryGetLocalizedStringValue(out LocalizableString value) {
			if (SkipGetLocalizedStringValue()) {
				value = null;
				return false;
			}
			var parameterValue = GetParameterStringValue();
			value = new LocalizableString(parameterValue);
			return true;
		}

		/// <summary>
		/// Serves only string and LocalizableString targets; any other type returns false and falls
		/// through to parsing.
		/// </summary>
		private bool TryGetStringOrLocalizedStringValue(Type type, out object value) {
			if (type == typeof(string) && TryGetStringValue(out var stringValue)) {
				value = stringValue;
				return true;
			}
			if (type == typeof(LocalizableString) && TryGetStringValue(out stringValue)) {
				value = new LocalizableString(stringValue);
				return true;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// An empty Option means Parse did not handle the type, and callers then fall back to
		/// ValueAsType; any exception is wrapped with a message naming the value, the parameter and
		/// the type.
		/// </summary>
		private Option<object> ParseResult(Type type) {
			try {
				return ProcessParameterDataUtils.Parse(_currentStringValue, type);
			} catch (Exception e) {
				throw new ProcessParameterValueException(GetInvalidParameterValueMessage(type.Name), e);
			}
		}

		private string GetInvalidParameterValueMessage(string typeName) {
			return String.Format((string)
				new LocalizableString(DorraVexCoreResource, "ProcessParametersDataReader.Exception.InvalidParameterValue"),
				_currentStringValue, _currentName, typeName.IsNullOrEmpty() ? "Unknown type" : typeName);
		}

		/// <summary>
		/// A non-null ErrorInfo stops the read; the exception includes the element id unless it is
		/// empty.
		/// </summary>
		private void CheckIsValidParameterInfo(ProcessParameterInfo parameterInfo) {
		    if (parameterInfo.ErrorInfo == null) {
		        return;
		    }
		    string error = parameterInfo.ToString();
		    if (GuidUtilities.IsEmpty(SchemaElementUId)) {
		        throw new ProcessParameterValidateException(_currentName, error);
		    }
		    throw new ProcessParameterValidateException(SchemaElementUId.ToString(), _currentName, error);
		}

		private object GetCompositeObjectListValue(ProcessSchemaParameter parameter, Guid schemaElementUId, object value,
				bool isReExecution) {
			if (TryGetListValue(parameter, schemaElementUId, isReExecution, value, out List<object> complexList)) {
				var result = new CompositeObjectList<CompositeObject>();
				result.AddRange(complexList.Cast<CompositeObject>());
				return result;
			}
			return null;
		}

		private object GetObjectListValue(ProcessSchemaParameter parameter, Guid schemaElementUId, object value, bool isReExecution) {
			if (TryGetListValue(parameter, schemaElementUId, isReExecution, value, out List<object> complexList)) {
				return CreateObjectListValue(value, complexList);
			}
			return null;
		}

		/// <summary>
		/// With a Default source, an existing enumerable is copied; otherwise one item is built
		/// when any nested item property has a non-Default source, or else the list stays empty.
		/// With other sources, each element becomes an item and null gives an empty list. A
		/// non-enumerable value is logged and returns false, so the callers return null.
		/// </summary>
		private bool TryGetListValue(ProcessSchemaParameter parameter, Guid schemaElementUId, bool isReExecution, object value,
				out List<object> resultList) {
			resultList = new List<object>();
			if (parameter.SourceValue.Source == ProcessSchemaParameterValueSource.Default) {
				if (value is IEnumerable<object> list) {
					resultList.AddRange(list);
				} else if (parameter.ItemProperties.GetParametersWithNested().Any(item =>
						item.SourceValue.Source != ProcessSchemaParameterValueSource.Default)) {
					object listItem = CreateListItem(parameter, schemaElementUId, isReExecution);
					resultList.Add(listItem);
				}
			} else {
				if (value is IEnumerable<object> list) {
					foreach (object item in list) {
						object listItem = CreateListItem(parameter, schemaElementUId, isReExecution, item);
						resultList.Add(listItem);
					}
				} else if (value != null) {
					string valueTypeName = value.GetType().Name;
					string message = "Unexpected parameter " + parameter.Name + " value type: " + valueTypeName;
					CommonProcessUtilities.ProcessLog.DebugFormat(message);
					resultList = null;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// With no item properties the row is returned as is; a plain object list takes its element
		/// from the first item property, evaluated against the row. A composite list gets one field
		/// per item property, and Default sources get the type default.
		/// </summary>
		private object CreateListItem(ProcessSchemaParameter parameter, Guid schemaElementUId, bool isReExecution, object row) {
			if (parameter.ItemProperties.Count == 0) {
				return row;
			}
			if (parameter.DataValueTypeUId != DataValueType.CompositeObjectListDataValueTypeUId) {
				ProcessSchemaParameter itemParameter = parameter.ItemProperties.First();
				return _valueProvider.GetParameterValue(itemParameter, schemaElementUId,
					row, isReExecution);
			}
			var compositeObject = new CompositeObject();
			foreach (var item in parameter.ItemProperties) {
				object itemValue = item.SourceValue.Source == ProcessSchemaParameterValueSource.Default
					? ReflectionUtilities.GetDefValue(item.DataValueType.ValueType) : _valueProvider
						.GetParameterValue(item, schemaElementUId, row, isReExecution);
				compositeObject.Add(item.Name, itemValue);
			}
			return compositeObject;
		}

		private object CreateListItem(ProcessSchemaParameter parameter, Guid schemaElementUId, bool isReExecution) {
			return CreateListItem(parameter, schemaElementUId, isReExecution, null);
		}

		/// <summary>
		/// Without mapping info, the schema's source and string stay. Otherwise the info is
		/// validated, then its initial source is taken; UseExpressionContext is checked with that
		/// new source and the schema string, and only when it is false does the initial value
		/// replace the string.
		/// </summary>
		private void SetReaderState(ProcessParameterInfo parameterInfo) {
			if (parameterInfo == null) {
				return;
			}
			CheckIsValidParameterInfo(parameterInfo);
			_source = parameterInfo.InitialSource;
			_mustReadFromStore = parameterInfo.MustReadFromParameterStore;
			if (!UseExpressionContext) {
				_currentStringValue = parameterInfo.InitialValue;
			}
		}

		/// <summary>
		/// Runs after the raw value is resolved; only ObjectList and CompositeObjectList types are
		/// rebuilt, always with isReExecution false.
		/// </summary>
		private T ProcessCollectionParameters<T>(T rawValue) {
			if (_dataValueType.UId == DataValueType.CompositeObjectListDataValueTypeUId) {
				return (T)GetCompositeObjectListValue(CurrentParameter, SchemaElementUId, rawValue, false);
			}
			if (_dataValueType.UId == DataValueType.ObjectListDataValueTypeUId) {
				return (T)GetObjectListValue(CurrentParameter, SchemaElementUId, rawValue, false);
			}
			return rawValue;
		}

		/// <summary>
		/// Resolution order: a stored value at the resolved path, an expression context property,
		/// the default, script evaluation, a ConstValue string, parsing, and finally general type
		/// conversion.
		/// </summary>
		private object InternalGetValue(Type type) {
			if (GetCanUseParameterStore() && GetHasValue(ParameterPath)) {
				return InstanceParameterStore.FindParameterValue(ParameterPath, type);
			}
			if (UseExpressionContext) {
				// The info at the resolved path supplies the property name to read from the
				// expression context.
				var parameterInfo = InstanceParameterStore.FindParameterInfo(ParameterPath);
				if (parameterInfo != null) {
					return _valueProvider.GetExpressionContextPropertyValue(_currentStringValue, parameterInfo.Name);
				}
			}
			if (_isNullOrEmpty) {
				return DefaultValue;
			}
			if (GetIsScriptValueSource(_source)) {
				return _valueProvider.EvalExpression(_currentStringValue, type);
			}
			if (TryGetStringOrLocalizedStringValue(type, out var value)) {
				return value;
			}
			Option<object> convertedValue = ParseResult(type);
			return convertedValue.HasValue ? convertedValue.Value : DataTypeUtilities.ValueAsType(_currentStringValue, type);
		}

		/// <summary>
		/// Differs from the untyped version: Guid reads check the performer first, Entity creates a
		/// new entity of the referenced schema, EntityColumnMappingValues is built from the
		/// mapping, and an empty value converts null rather than using DefaultValue.
		/// </summary>
		private TValue InternalGetValue<TValue>() {
			Type type = typeof(TValue);
			if ((type == typeof(Guid)) && TryGetPerformerId(out Guid performerId)) {
				return (TValue)(object) performerId;
			}
			if (GetCanUseParameterStore() && GetHasValue(ParameterPath)) {
				return (TValue)InstanceParameterStore.FindParameterValue(ParameterPath, type);
			}
			if (type == typeof(Core.Entities.Entity)) {
				ProcessSchemaParameter parameter = CurrentParameter;
				return (TValue)_valueProvider.CreateEntity(parameter.ReferenceSchemaUId);
			}
			if (type == typeof(EntityColumnMappingValues)) {
				return (TValue)ConvertToEntityColumnMappingValues();
			}
			if (_isNullOrEmpty) {
				return DataTypeUtilities.ValueAsType<TValue>(null);
			}
			if (GetIsScriptValueSource(_source)) {
				return _valueProvider.EvalExpression<TValue>(_currentStringValue);
			}
			if (TryGetStringOrLocalizedStringValue(type, out object value)) {
				return (TValue)value;
			}
			Option<object> convertedValue = ParseResult(type);
			return convertedValue.HasValue ? (TValue)convertedValue.Value : DataTypeUtilities.ValueAsType<TValue>(_currentStringValue);
		}

		private bool TryGetPerformerId(out Guid performerId) {
			if (CurrentParameter?.UId == _performerParameterUId) {
				performerId = _performerId ?? Guid.Empty;
				return true;
			}
			performerId = Guid.Empty;
			return false;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void Dispose(bool disposing) {
			if (_isDisposed) {
				return;
			}
			if (disposing) {
				_schemaElementParameters = null;
				_parametersMapInfo = null;
				_enumerator = null;
			}
			_isDisposed = true;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public string Read(ProcessSchemaParameter schemaParameter) {
			// Resets every per-parameter field so nothing carries over from the previous
			// parameter. It then resolves the mapping and always returns the parameter name.
			ValidateUtilities.CheckArgumentNull(schemaParameter, nameof(schemaParameter));
			CurrentParameter = schemaParameter;
			_isNullOrEmpty = false;
			_defValue = null;
			_isNested = schemaParameter.IsNested;
			_currentName = schemaParameter.Name;
			_currentStringValue = schemaParameter.SourceValue.Value;
			_mustReadFromStore = false;
			_dataValueType = schemaParameter.DataValueType;
			_source = schemaParameter.SourceValue.Source;
			ProcessParameterInfo parameterInfo = FindProcessParameterInfo(schemaParameter);
			CurrentParameterMappingInfo = parameterInfo;
			SetReaderState(parameterInfo);
			// Checked after SetReaderState, so a mapping's Default source or empty initial value
			// also counts. The Default check comes first, so a Default source is empty even with a
			// non-empty string.
			if (_source == ProcessSchemaParameterValueSource.Default || StringUtilities.IsNullOrEmpty(_currentStringValue)) {
				_isNullOrEmpty = true;
				Type type = _dataValueType.ValueType;
				_defValue = ReflectionUtilities.GetDefValue(type);
				return _currentName;
			}
			// Script text is kept raw and evaluated later by the getters.
			if (GetIsScriptValueSource(_source)) {
				return _currentName;
			}
			// For lookups, a macro is reduced to its inner id string, so later Guid reads see
			// plain text.
			if (_dataValueType.IsLookup && TryParseLookupValue(_currentStringValue, out string queryParameterValue)) {
				_currentStringValue = queryParameterValue;
			}
			return _currentName;
		}

		/// <inheritdoc />
		public override string Read() {
			// Returns null once the sequence is exhausted, which ends the caller's read loop.
			if (!Enumerator.MoveNext()) {
				return null;
			}
			ProcessSchemaParameter parameter = Enumerator.Current;
			return Read(parameter);
		}

		/// <inheritdoc />
		public override string ReadInto() {
			// The nesting markers are fixed values; neither ReadInto nor ReadOut moves the cursor.
			return nameof(ProcessSchemaParameterCollection);
		}

		/// <inheritdoc />
		public override string ReadOut() {
			return string.Empty;
		}

		/// <inheritdoc/>
		public override string GetStringValue() {
			// The typed getters share one order: the store, then empty, then script, then a
			// type-specific conversion.
			if (GetCanUseParameterStore() && InstanceParameterStore.TryGetParameterValue(ParameterPath, out string storedValue)) {
				return storedValue;
			}
			if (_isNullOrEmpty) {
				return string.Empty;
			}
			if (GetIsScriptValueSource(_source)) {
				return _valueProvider.EvalExpression<string>(_currentStringValue);
			}
			if (TryGetStringValue(out string value)) {
				return value;
			}
			// Only non-ConstValue sources get here; surrounding double quotes are trimmed, so
			// "abc" in quotes becomes abc.
			return _currentStringValue.Trim('"');
		}

		/// <inheritdoc/>
		public override Guid GetGuidValue() {
			// The performer id takes priority over the store and the schema value.
			if (TryGetPerformerId(out Guid performerId)) {
				return performerId;
			}
			if (GetCanUseParameterStore() && InstanceParameterStore.TryGetParameterValue(ParameterPath, out Guid storedValue)) {
				return storedValue;
			}
			if (_isNullOrEmpty) {
				return Guid.Empty;
			}
			if (GetIsScriptValueSource(_source)) {
				return _valueProvider.EvalExpression<Guid>(_currentStringValue);
			}
			// Throws FormatException when the string is not a valid Guid.
			return new Guid(_currentStringValue);
		}

		/// <inheritdoc/>
		public override int GetIntValue() {
			if (GetCanUseParameterStore() && InstanceParameterStore.TryGetParameterValue(ParameterPath, out int storedValue)) {
				return storedValue;
			}
			if (_isNullOrEmpty) {
				return 0;
			}
			if (GetIsScriptValueSource(_source)) {
				return _valueProvider.EvalExpression<int>(_currentStringValue);
			}
			// int.Parse throws on non-integer text such as "1.5".
			return int.Parse(_currentStringValue);
		}

		/// <inheritdoc/>
		public override double GetDoubleValue() {
			if (GetCanUseParameterStore() && InstanceParameterStore.TryGetParameterValue(ParameterPath, out double storedValue)) {
				return storedValue;
			}
			if (_isNullOrEmpty) {
				return 0;
			}
			if (GetIsScriptValueSource(_source)) {
				return _valueProvider.EvalExpression<double>(_currentStringValue);
			}
			// Parsing goes through ParseResult, so failures surface as
			// ProcessParameterValueException.
			return (double)ParseResult(typeof(double)).Value;
		}

		/// <inheritdoc/>
		public override DateTime GetDateTimeValue() {
			if (GetCanUseParameterStore() && InstanceParameterStore.TryGetParameterValue(ParameterPath, out DateTime storedValue)) {
				return storedValue;
			}
			if (_isNullOrEmpty) {
				return DateTime.MinValue;
			}
			if (GetIsScriptValueSource(_source)) {
				return _valueProvider.EvalExpression<DateTime>(_currentStringValue);
			}
			// Non-script constants are parsed by the shared date-time parser rather than by
			// DateTime.Parse.
			return ProcessParameterDataUtils.ParseDateTimeValue(_currentStringValue);
		}

		/// <inheritdoc/>
		public override bool GetBoolValue() {
			if (GetCanUseParameterStore() && InstanceParameterStore.TryGetParameterValue(ParameterPath, out bool storedValue)) {
				return storedValue;
			}
			if (_isNullOrEmpty) {
				return false;
			}
			if (GetIsScriptValueSource(_source)) {
				return _valueProvider.EvalExpression<bool>(_currentStringValue);
			}
			return bool.Parse(_currentStringValue);
		}

		/// <inheritdoc />
		public override object GetValue(Type valueType) {
			var value = InternalGetValue(valueType);
			return ProcessCollectionParameters(value);
		}

		/// <inheritdoc />
		public override TValue GetValue<TValue>() {
			var value = InternalGetValue<TValue>();
			return ProcessCollectionParameters(value);
		}

		/// <inheritdoc/>
		public override LocalizableString GetLocalizableStringValue() {
			// There is no empty-value branch: a Default source or an empty string gives a
			// LocalizableString that wraps the current raw string.
			if (GetCanUseParameterStore() && InstanceParameterStore.TryGetParameterValue(ParameterPath,
					out LocalizableString storedValue)) {
				return storedValue;
			}
			if (GetIsScriptValueSource(_source)) {
				return _valueProvider.EvalExpression<LocalizableString>(_currentStringValue);
			}
			if (TryGetLocalizedStringValue(out var value)) {
				return value;
			}
			return new LocalizableString(_currentStringValue);
		}

		/// <inheritdoc />
		public override void Close() {
			Dispose(true);
		}

		/// <inheritdoc />
		public override bool HasValue() {
			// After mapping, _source is the mapping's initial source, so a mapped parameter counts
			// as having a value even if its own schema source is Default.
			return GetValueShouldBeReadFromParameterStore() || _source != ProcessSchemaParameterValueSource.Default;
		}

		/// <inheritdoc />
		public (object, DataValueType) ReadValue() {
			// Uses the untyped GetValue, so list types are rebuilt before being paired with the
			// data value type.
			return (GetValue(_dataValueType.ValueType), _dataValueType);
		}

		#endregion
	}
}
