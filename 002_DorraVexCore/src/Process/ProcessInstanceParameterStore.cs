/*
 * Keeps the parameter values and parameter info (the mapping metadata keyed by parameter path) of
 * one process instance, on top of an underlying parameter store. The process id comes from a
 * delegate on every call, and the path sets and the info dictionary are loaded lazily from the
 * store that is current at first access. Writes go to the current store. That store starts as the
 * source store, can be replaced by an in-memory store through EnterInMemoryMode, and is switched
 * back by PersistParameterValuesOld. Setting a value adds its path to the path set, saves the
 * whole set and then clears the info's source and value. Only SynchronizeParametersMapInfo resets
 * the info caches.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.Reflection;
	using DorraVex.Common;
	using DorraVex.Core.DI;
	using DorraVex.Core.Store;

	#endregion

	internal class ProcessInstanceParameterStore : IProcessInstanceParameterStore
	{
		/// <summary>
		/// Invoked on each ProcessUId read rather than captured once, so every store call uses
		/// whatever id the delegate returns at that moment.
		/// </summary>
		private readonly Func<Guid> _processUIdProvider;
		private readonly BaseProcessSchema _schema;
		private readonly IInternalProcessParameterStore _sourceParameterStore;
		/// <summary>
		/// Either the source store or a ProcessParameterMemoryStore, and every read and write goes
		/// through it, except RemoveParameterValues, which uses the source store.
		/// </summary>
		private IInternalProcessParameterStore _parameterStore;
		private ProcessParameterInfoComposer ParameterInfoComposer { get; } = new ProcessParameterInfoComposer();
		/// <summary>
		/// These three caches are null until first use, and each is then filled by the matching
		/// property below from _parameterStore.
		/// </summary>
		private HashSet<string> _parameterPaths;
		private HashSet<string> _parameterInfoPaths;
		private Dictionary<string, ProcessParameterInfo> _parameterInfo;
		private IProcessCollectionStore _collectionStore;

		public ProcessInstanceParameterStore(Func<Guid> processUIdProvider, BaseProcessSchema schema,
			IInternalProcessParameterStore sourceParameterStore) {
			_processUIdProvider = processUIdProvider;
			_schema = schema;
			_sourceParameterStore = sourceParameterStore;
			_parameterStore = sourceParameterStore;
		}

		private Guid ProcessUId => _processUIdProvider();
		private HashSet<string> ParameterPaths =>
			_parameterPaths ?? (_parameterPaths = _parameterStore.GetProcessParameterPathes(ProcessUId));
		private HashSet<string> ParameterInfoPaths =>
			_parameterInfoPaths ?? (_parameterInfoPaths = _parameterStore.GetParameterInfoPathes(ProcessUId));
		private Dictionary<string, ProcessParameterInfo> ParameterInfo =>
			_parameterInfo ?? (_parameterInfo = _parameterStore.GetParametersInfo(ProcessUId, _schema));

		public IProcessCollectionStore CollectionStore {
			get {
				// Built once through a factory from the container, given this instance and the
				// current process id, and reused afterwards.
				if (_collectionStore == null) {
					var obsoleteStoreFactory = CoreApiContainer.Resolve<ObsoleteCollectionStoreFactory>();
					_collectionStore = obsoleteStoreFactory(this, ProcessUId);
				}
				return _collectionStore;
			}
		}

		/// <summary>
		/// Saves the info, updates both caches, and then writes back the whole path set, so the
		/// store's list of info paths matches the cached set.
		/// </summary>
		private void SaveParameterInfo(string parameterPath, ProcessParameterInfo info) {
			_parameterStore.InternalSaveParameterInfo(ProcessUId, parameterPath, info);
			ParameterInfo[parameterPath] = info;
			ParameterInfoPaths.Add(parameterPath);
			_parameterStore.SetParameterInfoPaths(ProcessUId, ParameterInfoPaths);
		}

		/// <summary>
		/// Resets the info so its value is taken from the parameter store instead of a schema
		/// source, then stores the value. When SetParameterValue then calls ClearSourceValue,
		/// Source is already None and Value is null, so no second save happens.
		/// </summary>
		private void UpdateParameterValue<TValue>(ProcessParameterInfo parameterInfo, string parameterPath,
			TValue value) {
			if (parameterInfo != null) {
				parameterInfo.Value = null;
				parameterInfo.Source = ProcessSchemaParameterValueSource.None;
				parameterInfo.MustReadFromParameterStore = true;
				SaveParameterInfo(parameterPath, parameterInfo);
			}
			SetParameterValue(parameterPath, value);
		}

		private void ClearSourceValue(string parameterPath) {
			ProcessParameterInfo info = FindParameterInfo(parameterPath);
			if (info == null) {
				return;
			}
			// Saves only when something actually changes, which avoids a redundant store write on
			// repeated sets.
			if (info.Source != ProcessSchemaParameterValueSource.None || info.Value != null) {
				info.Source = ProcessSchemaParameterValueSource.None;
				info.Value = null;
				SaveParameterInfo(parameterPath, info);
			}
		}

		private void ThrowItemNotFoundException(string parameterPath) {
			throw new ItemNotFoundException(
					(string)new LocalizableString("DorraVex.Core", "ProcessEngine.Exception.ItemNotFoundBy.Path"),
					parameterPath, ProcessUId.ToString());
		}

		public void SetParameterValue<TValue>(ProcessSchemaParameter parameter, Guid schemaElementUId, TValue value) {
			// An empty element id gives a process-level path, and any other id gives a path scoped
			// to that schema element.
			string parameterPath =
				(GuidUtilities.IsEmpty(schemaElementUId)) ?
					FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameter.UId) :
					FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameter.UId, schemaElementUId);
			var parameterInfo = FindParameterInfo(parameterPath);
			if (parameterInfo != null) {
				parameterInfo.InitialValue = null;
				parameterInfo.InitialSource = ProcessSchemaParameterValueSource.None;
			} else {
				// Info created here is not in the cache yet. UpdateParameterValue saves it, which
				// adds it to the info dictionary and to the info path set.
				parameterInfo = FlowSchemaGeneratorUtilities.CreateProcessParameterInfo(parameter);
			}
			UpdateParameterValue(parameterInfo, parameterPath, value);
		}

		public ProcessParameterInfo FindParameterInfoByValue(string value) {
			// Linear scan over the cached infos, and the first match wins. Null or absent values
			// return null.
			foreach (ProcessParameterInfo processParameterInfo in ParameterInfo.Values) {
				if (processParameterInfo.Value != null && processParameterInfo.Value == value) {
					return processParameterInfo;
				}
			}
			return null;
		}

		public bool TryFindValue(string parameterPath, out object value) {
			// Returns true for any known path, even when the stored value itself is null.
			if (ParameterPaths.Contains(parameterPath)) {
				value = _parameterStore.FindParameterValue(ProcessUId, parameterPath);
				return true;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Unlike TryFindValue and GetParameterValue, this does not check the path set first.
		/// </summary>
		public object FindParameterValue(string parameterPath) =>
			_parameterStore.FindParameterValue(ProcessUId, parameterPath);
		public object FindParameterValue(string parameterPath, Type valueType) {
			object value = FindParameterValue(parameterPath);
			// Collection types are handed to the collection store first. If it cannot read them,
			// the raw value falls through to the checks below.
			if (typeof(ICompositeObjectList<ICompositeObject>).IsAssignableFrom(valueType)) {
				if (CollectionStore.TryReadCollection(value, parameterPath, out IReadOnlyCollection<ICompositeObject> collection)) {
					return collection;
				}
			}
			if (value != null && typeof(ISerializableObject).IsAssignableFrom(valueType)) {
				// Serializable values are expected to be stored as JSON bytes, as
				// SetParameterValue writes them through the collection store.
				return BaseSerializableObjectUtilities.DeserializeFromJsonBytes((byte[])value);
			}
			return value;
		}

		public object GetParameterValue(string parameterPath) {
			// Throws ItemNotFoundException when the path was never set on this instance.
			if (!ParameterPaths.Contains(parameterPath)) {
				ThrowItemNotFoundException(parameterPath);
			}
			return _parameterStore.FindParameterValue(ProcessUId, parameterPath);
		}

		/// <summary>
		/// Calls the TryGetParameterValue overload of IProcessParameterStore whose out parameter
		/// has type T, with the overload chosen once per T. The static constructor runs once for
		/// each closed type, looks the overload up by reflection and compiles a delegate. If no
		/// overload exists, every call throws UnsupportedTypeException.
		/// </summary>
		internal static class ParameterStoreGenericInvoker<T>
		{
			private delegate bool GetValue(IProcessParameterStore store, Guid processUId, string name, out T value);
			private static readonly GetValue _getValue;

			static ParameterStoreGenericInvoker() {
				// The out parameter appears in the reflected signature as a by-ref type, so
				// GetMethod only matches when given T&.
				Type valueType = typeof(T).MakeByRefType();
				Type storeType = typeof(IProcessParameterStore);
				MethodInfo method = storeType.GetMethod(nameof(IProcessParameterStore.TryGetParameterValue),
					new [] { typeof(Guid), typeof(string), valueType });
				if (method == null) {
					_getValue = (IProcessParameterStore store, Guid id, string name, out T value) => {
						throw new UnsupportedTypeException(typeof(T));
					};
				} else {
					ParameterExpression storeInstance = Expression.Parameter(storeType, "store");
					ParameterExpression processUIdParameter = Expression.Parameter(typeof(Guid), "processUId");
					ParameterExpression pathParameter = Expression.Parameter(typeof(string), "path");
					ParameterExpression valueParameter = Expression.Parameter(valueType, "value");
					_getValue = Expression.Lambda<GetValue>(Expression.Call(storeInstance, method, processUIdParameter,
						pathParameter, valueParameter), storeInstance, processUIdParameter, pathParameter, valueParameter).Compile();
				}
			}

			public static bool TryGetParameterValue(IProcessParameterStore store, Guid processUId, string name, out T value) {
				return _getValue(store, processUId, name, out value);
			}
		}

		public bool TryGetParameterValue<T>(string parameterPath, out T value) {
			// Uses the current store, so in memory mode this reads from the memory store.
			return ParameterStoreGenericInvoker<T>.TryGetParameterValue(_parameterStore, ProcessUId, parameterPath, out value);
		}

		public void UpdateParameterValue<TValue>(string parameterPath, TValue value) {
			ProcessParameterInfo parameterInfo = FindParameterInfo(parameterPath);
			UpdateParameterValue(parameterInfo, parameterPath, value);
		}

		public void RemoveParameterValues() {
			// Removes from the source store the paths that this instance has recorded, then drops
			// the collections.
			_sourceParameterStore.RemoveParameterValues(ProcessUId, ParameterPaths);
			CollectionStore.RemoveCollections();
		}

		public IProcessParameterStore PersistParameterValuesOld() {
			// Switches back to the source store before Replicate, so any calls that Replicate
			// makes on this instance reach the source store rather than the memory store. Returns
			// null in both branches.
			if (_parameterStore is ProcessParameterMemoryStore memoryStore) {
				_parameterStore = _sourceParameterStore;
				memoryStore.Replicate(this);
			}
			return null;
		}

		public void PersistParameterValues() {}

		public IProcessParameterStore EnterInMemoryMode() {
			// Entering twice is a no-op. Otherwise a fresh memory store is seeded with the map
			// info that is generated from the schema.
			if (_parameterStore is ProcessParameterMemoryStore) {
				return null;
			}
			_parameterStore = new ProcessParameterMemoryStore();
			var info = _schema.DependencyFactory.FlowSchemaGenerator.Generate().ParametersMapInfo;
			_parameterStore.SaveParametersInfo(ProcessUId, info);
			return null;
		}

		public void SynchronizeParametersMapInfo(FlowSchema flowSchema) {
			// Merges the flow schema's map info with the stored one and saves the result. It then
			// drops the info caches so the next access reloads them, while the value path cache is
			// kept.
			var oldInfo = _parameterStore.GetParametersMapInfo(ProcessUId);
			var newInfo = flowSchema.ParametersMapInfo;
			IDictionary<string, ProcessParameterInfo> actualizeParametersInfo =
				ParameterInfoComposer.ActualizeParameterMappingInfo(newInfo, oldInfo);
			_parameterStore.SaveParametersInfo(ProcessUId, actualizeParametersInfo);
			_parameterInfo = null;
			_parameterInfoPaths = null;
		}

		public void SetParameterValue<TValue>(string parameterPath, TValue value) {
			Type valueType = typeof(TValue);
			// Serializable values go through the collection store, and the bytes it returns are
			// what gets stored as the parameter value.
			if (typeof(ISerializableObject).IsAssignableFrom(valueType)) {
				byte[] serializedCollection = CollectionStore.SaveCollection(parameterPath, (ISerializableObject)value);
				_parameterStore.InternalSetParameterValue(ProcessUId, parameterPath, serializedCollection);
			} else {
				_parameterStore.InternalSetParameterValue(ProcessUId, parameterPath, value);
			}
			// Recording the path is what makes TryFindValue, GetParameterValue and GetHasValue
			// treat the parameter as set.
			ParameterPaths.Add(parameterPath);
			_parameterStore.SetProcessParameterPaths(ProcessUId, ParameterPaths);
			ClearSourceValue(parameterPath);
		}

		/// <summary>
		/// True when the path has mapping info, which is independent of whether a value was ever
		/// set.
		/// </summary>
		public bool GetContainsMapPath(string parameterPath) => ParameterInfo.ContainsKey(parameterPath);

		public bool GetHasValue(string parameterPath) {
			// A null or empty path returns false without loading the path cache.
			return StringUtilities.IsNotNullOrEmpty(parameterPath) && ParameterPaths.Contains(parameterPath);
		}

		public ProcessParameterInfo FindParameterInfo(string parameterPath) {
			return !ParameterInfo.TryGetValue(parameterPath, out ProcessParameterInfo parameterInfo) ? null : parameterInfo;
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for an unmapped path, while
		/// FindParameterInfo returns null instead.
		/// </summary>
		public ProcessParameterInfo GetParameterInfo(string parameterPath) => ParameterInfo[parameterPath];

		/// <summary>
		/// Returns the cached dictionary itself, so changes by the caller alter this instance's
		/// view.
		/// </summary>
		public IDictionary<string, ProcessParameterInfo> GetParametersInfo() => ParameterInfo;
	}
}
