/*
 * Holds the parameter values and parameter mapping infos of one process instance, loading each
 * from the parameter data storage only when first asked and keeping later changes in memory.
 * Values are cached per path in ParameterData entries whose state records whether storage had a
 * value. Mapping infos are loaded once into a dictionary that combines storage with the flow
 * schema. Setting a value also clears the source of its mapping info and marks it modified, so a
 * later PersistParameterValues writes both back. RemoveParameterValues deletes the stored data and
 * drops both caches, so the next access reloads.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DI;
	using DorraVex.Core.Store;

	#region Class: ProcessParameterDataStore

	/// <summary>
	/// Parameter store of a process instance that reads the values and mapping infos of its parameters from a
	/// parameter data storage when first asked, keeps the changes and writes them all when persisted.
	/// </summary>
	internal class ProcessParameterDataStore : IProcessInstanceParameterStore
	{

		#region Fields: Private

		/// <summary>
		/// Called on every use, so storage calls always use the identifier the provider gives at
		/// that moment.
		/// </summary>
		private readonly Func<Guid> _processUIdProvider;
		private readonly IParameterDataStorage _dataStorage;
		private readonly BaseProcessSchema _schema;
		private readonly FlowSchema _flowSchema;
		/// <summary>
		/// Cache of values per parameter path, including paths for which storage had no value.
		/// Storage is therefore asked at most once per path until RemoveParameterValues.
		/// </summary>
		private readonly Dictionary<string, ParameterData> _parameters = new Dictionary<string, ParameterData>();
		private IDictionary<string, ProcessParameterInfo> _parameterInfo;
		private IProcessCollectionStore _collectionStore;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the store of the process whose identifier the provider gives.
		/// </summary>
		public ProcessParameterDataStore(Func<Guid> processUIdProvider, IParameterDataStorage dataStorage,
				BaseProcessSchema schema, FlowSchema flowSchema) {
			_processUIdProvider = processUIdProvider;
			_dataStorage = dataStorage;
			_schema = schema;
			_flowSchema = flowSchema;
		}

		#endregion

		#region Properties: Private

		private Guid ProcessUId => _processUIdProvider();

		/// <summary>
		/// Loaded on first access and kept until RemoveParameterValues resets it.
		/// </summary>
		private IDictionary<string, ProcessParameterInfo> ParameterInfo =>
			_parameterInfo ?? (_parameterInfo = LoadParameterInfo());

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public IProcessCollectionStore CollectionStore =>
			_collectionStore ?? (_collectionStore = CoreApiContainer.Resolve<ObsoleteCollectionStoreFactory>()(this,
				ProcessUId));

		#endregion

		#region Methods: Private

		/// <summary>
		/// Storage infos take precedence. Flow schema entries fill in only the paths storage lacks,
		/// each stored as its Clone() result, so assignments made here to those infos go to the
		/// clones.
		/// </summary>
		private IDictionary<string, ProcessParameterInfo> LoadParameterInfo() {
			IDictionary<string, ProcessParameterInfo> result = _dataStorage.GetParametersInfo(ProcessUId, _schema);
			// With no flow schema or no map info, the storage result is returned as it is.
			if (_flowSchema?.ParametersMapInfo == null) {
				return result;
			}
			foreach (KeyValuePair<string, ProcessParameterInfo> item in _flowSchema.ParametersMapInfo
					.Where(item => !result.ContainsKey(item.Key))) {
				result[item.Key] = item.Value.Clone();
			}
			return result;
		}

		/// <summary>
		/// A new entry starts as NotLoaded and becomes Loaded only when storage returns a value;
		/// either way it is cached, so a missing value is not fetched again.
		/// </summary>
		private ParameterData GetParameterData(string parameterPath) {
			if (!_parameters.TryGetValue(parameterPath, out ParameterData data)) {
				data = new ParameterData { Path = parameterPath };
				data.Value.State = ParameterChangeState.NotLoaded;
				Option<object> value = _dataStorage.GetParameterData(ProcessUId, parameterPath, _schema);
				if (value.HasValue) {
					data.Value.Value = value.ValueOr(null);
					data.Value.State = ParameterChangeState.Loaded;
				}
				_parameters[parameterPath] = data;
			}
			return data;
		}

		/// <summary>
		/// Writes the info both into the info dictionary and into the value entry, marking it
		/// Modified so it is saved with the values. This also loads the value entry if it is not
		/// cached yet.
		/// </summary>
		private void SaveParameterInfo(string parameterPath, ProcessParameterInfo parameterInfo) {
			ParameterInfo[parameterPath] = parameterInfo;
			ParameterData data = GetParameterData(parameterPath);
			data.MapInfo.Value = parameterInfo;
			data.MapInfo.State = MapInfoChangeState.Modified;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void UpdateParameterValue<TValue>(string parameterPath, TValue value) {
			// Unlike SetParameterValue, a mapped parameter always has its info reset, flagged to
			// be read from the parameter store and marked modified, even if it had no source or
			// value. The SetParameterValue call that follows finds the info already cleared and
			// saves nothing more.
			ProcessParameterInfo parameterInfo = FindParameterInfo(parameterPath);
			if (parameterInfo != null) {
				parameterInfo.Value = null;
				parameterInfo.Source = ProcessSchemaParameterValueSource.None;
				parameterInfo.MustReadFromParameterStore = true;
				SaveParameterInfo(parameterPath, parameterInfo);
			}
			SetParameterValue(parameterPath, value);
		}

		/// <inheritdoc />
		[Obsolete("CRM-64066 | Method is not in use and will be removed in upcoming releases. Instead of use  UpdateParameterValue method")]
		public void SetParameterValue<TValue>(ProcessSchemaParameter parameter, Guid schemaElementUId, TValue value) {
			UpdateParameterValue(GuidUtilities.IsEmpty(schemaElementUId)
				? FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameter.UId)
				: FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameter.UId, schemaElementUId), value);
		}

		/// <inheritdoc />
		public void SetParameterValue<TValue>(string parameterPath, TValue value) {
			// The value is set first. The info is saved only if it still carries a source or a
			// fixed value, so repeated sets do not mark it modified again.
			GetParameterData(parameterPath).Value.Value = value;
			ProcessParameterInfo parameterInfo = FindParameterInfo(parameterPath);
			if (parameterInfo != null && (parameterInfo.Source != ProcessSchemaParameterValueSource.None ||
					parameterInfo.Value != null)) {
				parameterInfo.Source = ProcessSchemaParameterValueSource.None;
				parameterInfo.Value = null;
				SaveParameterInfo(parameterPath, parameterInfo);
			}
		}

		/// <inheritdoc />
		public bool TryFindValue(string parameterPath, out object value) {
			// Only values that GetIsValueDefined accepts count; any other value comes back as null
			// with false.
			ParameterValue parameterValue = GetParameterData(parameterPath).Value;
			value = parameterValue.GetIsValueDefined() ? parameterValue.Value : null;
			return parameterValue.GetIsValueDefined();
		}

		/// <inheritdoc />
		public object FindParameterValue(string parameterPath) {
			TryFindValue(parameterPath, out object value);
			return value;
		}

		/// <inheritdoc />
		public object FindParameterValue(string parameterPath, Type valueType) {
			object value = FindParameterValue(parameterPath);
			// Byte arrays are turned back into objects only when the requested type implements
			// ISerializableObject; every other value is returned as stored.
			if (value is byte[] bytes && typeof(ISerializableObject).IsAssignableFrom(valueType)) {
				return BaseSerializableObjectUtilities.DeserializeFromJsonBytes(bytes);
			}
			return value;
		}

		/// <inheritdoc />
		public object GetParameterValue(string parameterPath) {
			if (!TryFindValue(parameterPath, out object value)) {
				throw new ItemNotFoundException(
					(string)new LocalizableString("DorraVex.Core", "ProcessEngine.Exception.ItemNotFoundBy.Path"),
					parameterPath, ProcessUId.ToString());
			}
			return value;
		}

		/// <inheritdoc />
		public bool TryGetParameterValue<T>(string parameterPath, out T value) {
			// A value that is found but is not of type T, including null, gives false and
			// default(T).
			if (TryFindValue(parameterPath, out object foundValue) && foundValue is T typedValue) {
				value = typedValue;
				return true;
			}
			value = default(T);
			return false;
		}

		/// <inheritdoc />
		public void RemoveParameterValues() {
			// Clears storage before the caches. Dropping _parameterInfo makes the next info access
			// reload it.
			_dataStorage.RemoveParametersData(ProcessUId);
			_dataStorage.RemoveCollectionItems(ProcessUId);
			_parameters.Clear();
			_parameterInfo = null;
		}

		/// <inheritdoc />
		public void SynchronizeParametersMapInfo(FlowSchema flowSchema) {
			// The composer's result is saved path by path, so each returned info is marked
			// modified and its value entry gets loaded.
			IDictionary<string, ProcessParameterInfo> actualInfo = new ProcessParameterInfoComposer()
				.ActualizeParameterMappingInfo(flowSchema.ParametersMapInfo, ParameterInfo);
			foreach (KeyValuePair<string, ProcessParameterInfo> item in actualInfo) {
				SaveParameterInfo(item.Key, item.Value);
			}
		}

		/// <inheritdoc />
		public IProcessParameterStore PersistParameterValuesOld() {
			// Saves the same way as PersistParameterValues and always returns null.
			PersistParameterValues();
			return null;
		}

		/// <inheritdoc />
		public void PersistParameterValues() {
			// Only cached entries whose path is among the schema's parameter path ids are passed
			// to storage; entries for other paths stay in memory only.
			IDictionary<string, Guid> parameterIds = _schema.ParameterPathIds;
			_dataStorage.SaveParameterData(ProcessUId, _schema,
				_parameters.Values.Where(data => parameterIds.ContainsKey(data.Path)).ToList());
		}

		/// <inheritdoc />
		public IProcessParameterStore EnterInMemoryMode() {
			// Returns null and changes nothing.
			return null;
		}

		/// <inheritdoc />
		public bool GetContainsMapPath(string parameterPath) => ParameterInfo.ContainsKey(parameterPath);

		/// <inheritdoc />
		public bool GetHasValue(string parameterPath) =>
			StringUtilities.IsNotNullOrEmpty(parameterPath) && TryFindValue(parameterPath, out object _);

		/// <inheritdoc />
		public ProcessParameterInfo FindParameterInfoByValue(string value) =>
			ParameterInfo.Values.FirstOrDefault(info => info.Value != null && info.Value == value);

		/// <inheritdoc />
		public ProcessParameterInfo FindParameterInfo(string parameterPath) =>
			ParameterInfo.TryGetValue(parameterPath, out ProcessParameterInfo info) ? info : null;

		/// <inheritdoc />
		public ProcessParameterInfo GetParameterInfo(string parameterPath) => ParameterInfo[parameterPath];

		/// <inheritdoc />
		public IDictionary<string, ProcessParameterInfo> GetParametersInfo() => ParameterInfo;

		#endregion

	}

	#endregion

}
