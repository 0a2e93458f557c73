/*
 * Keeps process parameter values and their descriptions in memory, with one dictionary per
 * supported value type and one shared description dictionary. The typed SetParameterValue
 * overloads write into the matching ValueStore and record the path under the process id in
 * _parameterMapPaths. ContainsParameterPath, GetParameterValue and RemoveParameterValues read that
 * record. Store keys come from GetKey and depend on the path alone, so the process id only
 * separates the recorded path sets. ParameterStores maps each supported type to its store and
 * drives the work that ignores type: lookup by object, removal, and the two Replicate methods that
 * copy everything into another store.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	public class ProcessParameterMemoryStore : IInternalProcessParameterStore, IProcessParameterStore
	{
		/// <summary>
		/// Paths recorded per process id by the typed setters. GetParameterPaths creates an empty
		/// set on first lookup, even from read-only calls such as ContainsParameterPath.
		/// </summary>
		private readonly Dictionary<Guid, HashSet<string>> _parameterMapPaths =
			new Dictionary<Guid, HashSet<string>>();

		/// <summary>
		/// Every typed store is built with the static GetKey, so values are keyed by path alone. If
		/// process A sets "Amount" to 5 and process B then sets "Amount" to 7 in the int store,
		/// both ids read 7.
		/// </summary>
		private ValueStore<int> ParameterIntValuesLocalStore { get; } = new ValueStore<int>(GetKey);

		private ValueStore<Enum> ParameterEnumValuesLocalStore { get; } = new ValueStore<Enum>(GetKey);

		private ValueStore<Guid> ParameterGuidValuesLocalStore { get; } = new ValueStore<Guid>(GetKey);

		private ValueStore<bool> ParameterBoolValuesLocalStore { get; } = new ValueStore<bool>(GetKey);

		private ValueStore<string> ParameterStringValuesLocalStore { get; } = new ValueStore<string>(GetKey);

		private ValueStore<decimal> ParameterDecimalValuesLocalStore { get; } = new ValueStore<decimal>(GetKey);

		private ValueStore<DateTime> ParameterDateTimeValuesLocalStore { get; } = new ValueStore<DateTime>(GetKey);

		private ValueStore<double> ParameterDoubleValuesLocalStore { get; } = new ValueStore<double>(GetKey);

		private ValueStore<LocalizableString> ParameterLocalizableStringValuesLocalStore { get; } =
			new ValueStore<LocalizableString>(GetKey);

		private ValueStore<ISerializableObject> ParameterSerializableObjectValuesLocalStore { get; } =
			new ValueStore<ISerializableObject>(GetKey);

		/// <summary>
		/// Backing field for ParameterStores, null until the first read.
		/// </summary>
		private Dictionary<Type, object> _parameterStores;

		/// <summary>
		/// Built on the first read and cached in _parameterStores, so later reads return the same
		/// dictionary instance. Keys are exact types: Enum covers enums only through the Enum-typed
		/// overloads, and concrete enum types have no entry.
		/// </summary>
		public Dictionary<Type, object> ParameterStores
		{
			get
			{
				Dictionary<Type, object> stores = _parameterStores;

				if (stores == null)
				{
					Dictionary<Type, object> cachedStores = new Dictionary<Type, object>
					{
						{typeof(Guid), ParameterGuidValuesLocalStore},
						{typeof(int), ParameterIntValuesLocalStore},
						{typeof(string), ParameterStringValuesLocalStore},
						{typeof(bool), ParameterBoolValuesLocalStore},
						{typeof(DateTime), ParameterDateTimeValuesLocalStore},
						{typeof(double), ParameterDoubleValuesLocalStore},
						{typeof(LocalizableString), ParameterLocalizableStringValuesLocalStore},
						{typeof(Enum), ParameterEnumValuesLocalStore},
						{typeof(decimal), ParameterDecimalValuesLocalStore},
						{typeof(ISerializableObject), ParameterSerializableObjectValuesLocalStore}
					};

					_parameterStores = cachedStores;
					stores = cachedStores;
				}

				return stores;
			}
		}

		/// <summary>
		/// Returns the path itself, or an empty string for null, and ignores processUId. A null
		/// path and an empty path therefore share one entry in every store.
		/// </summary>
		private static string GetKey(Guid processUId, string parameterPath)
		{
			return parameterPath ?? string.Empty;
		}

		/// <summary>
		/// Description keys follow the same rule, so descriptions are shared across process ids as
		/// well.
		/// </summary>
		private string GetParameterInfoKey(Guid processUId, string parameterPath)
		{
			return GetKey(processUId, parameterPath);
		}

		private void AddParameterPath(Guid processUId, string parameterPath)
		{
			GetParameterPaths(processUId).Add(parameterPath);
		}

		/// <summary>
		/// Returns the live set, creating and storing an empty one on a miss. Callers that add to
		/// the returned set change the record itself.
		/// </summary>
		private HashSet<string> GetParameterPaths(Guid processUId)
		{
			HashSet<string> parameterPathsForType;

			if (!_parameterMapPaths.TryGetValue(processUId, out parameterPathsForType))
			{
				parameterPathsForType = new HashSet<string>();
				_parameterMapPaths.Add(processUId, parameterPathsForType);
			}

			return parameterPathsForType;
		}

		/// <summary>
		/// Throws NotSupportedException carrying the type name when there is no exact entry, for
		/// example for a concrete enum type or a class that implements ISerializableObject.
		/// </summary>
		private object GetParameterStore(Type type)
		{
			if (ParameterStores.TryGetValue(type, out object parameterStore))
			{
				return parameterStore;
			}

			throw new NotSupportedException(type.Name);
		}

		/// <summary>
		/// Copies descriptions first, then every typed value, into store under uid. Values are
		/// written with their stored keys, which are paths, so a value saved under a null path
		/// arrives under an empty path.
		/// </summary>
		internal void Replicate(IProcessParameterStore store, Guid uid)
		{
			var parameterMapInfo = ParameterInfoLocalStore;
			// The descriptions go into a new dictionary, so the target never receives
			// ParameterInfoLocalStore itself.
			var parameterMapInfoCopy = new Dictionary<string, ProcessParameterInfo>();

			foreach (KeyValuePair<string, ProcessParameterInfo> pair in parameterMapInfo)
			{
				string keyCopy = pair.Key;
				parameterMapInfoCopy[keyCopy] = pair.Value;
			}

			store.SaveParametersInfo(uid, parameterMapInfoCopy);

			foreach (KeyValuePair<Type, object> parameterPair in ParameterStores)
			{
				// Every value in ParameterStores is a ValueStore<T>, so the private interface
				// reaches Replicate without knowing T.
				var paramStore = (IValueStore)parameterPair.Value;
				paramStore.Replicate(store, uid);
			}
		}

		/// <summary>
		/// Forwards every stored key and value of every type to the instance store; descriptions
		/// are not copied.
		/// </summary>
		internal void Replicate(IProcessInstanceParameterStore store)
		{
			foreach (KeyValuePair<Type, object> parameterPair in ParameterStores)
			{
				var paramStore = (IValueStore)parameterPair.Value;
				paramStore.Replicate(store);
			}
		}

		/// <summary>
		/// Ignores processUId and returns the shared ParameterInfoPathes set itself, not a copy.
		/// </summary>
		public HashSet<string> GetParameterInfoPathes(Guid processUId)
		{
			return ParameterInfoPathes;
		}

		/// <summary>
		/// Returns null when no description exists for the path.
		/// </summary>
		public ProcessParameterInfo FindParameterInfo(Guid processUId, string parameterPath)
		{
			string key = GetParameterInfoKey(processUId, parameterPath);
			ParameterInfoLocalStore.TryGetValue(key, out ProcessParameterInfo parameterInfo);

			return parameterInfo;
		}

		/// <summary>
		/// Same lookup as FindParameterValue's sibling FindParameterInfo, but a miss throws
		/// ItemNotFoundException.
		/// </summary>
		public ProcessParameterInfo GetParameterInfo(Guid processUId, string parameterPath)
		{
			string key = GetParameterInfoKey(processUId, parameterPath);

			if (ParameterInfoLocalStore.TryGetValue(key, out ProcessParameterInfo parameterInfo))
			{
				return parameterInfo;
			}

			throw new ItemNotFoundException();
		}

		public void SaveParameterInfo(Guid processUId, string parameterPath, ProcessParameterInfo parameterInfo)
		{
			string key = GetParameterInfoKey(processUId, parameterPath);
			ParameterInfoLocalStore[key] = parameterInfo;
			// The set keeps the path as given, including null, while the dictionary key maps null
			// to an empty string. GetParameterInfo applies the same mapping, so both still agree.
			ParameterInfoPathes.Add(parameterPath);
		}

		public void SaveParametersInfo(Guid processUId, IDictionary<string,
			ProcessParameterInfo> pathParametersInfo)
		{
			// A null dictionary is rejected before any entry is saved. Entries are saved in turn,
			// and a later entry for the same path overwrites an earlier one.
			ValidateUtilities.CheckArgumentNull(pathParametersInfo, nameof(pathParametersInfo));

			foreach (KeyValuePair<string, ProcessParameterInfo> pair in pathParametersInfo)
			{
				SaveParameterInfo(processUId, pair.Key, pair.Value);
			}
		}

		/// <summary>
		/// Builds a new dictionary from ParameterInfoPathes. A path listed there without a saved
		/// description, which SetParameterInfoPaths allows, makes GetParameterInfo throw
		/// ItemNotFoundException and aborts the whole call.
		/// </summary>
		public Dictionary<string, ProcessParameterInfo> GetParametersMapInfo(Guid processUId)
		{
			var result = new Dictionary<string, ProcessParameterInfo>();

			foreach (string path in GetParameterInfoPathes(processUId))
			{
				ProcessParameterInfo info = GetParameterInfo(processUId, path);
				result[path] = info;
			}

			return result;
		}

		/// <summary>
		/// Returns the live recorded set, creating an empty one if there is none.
		/// </summary>
		public HashSet<string> GetProcessParameterPathes(Guid processUId)
		{
			return GetParameterPaths(processUId);
		}

		/// <summary>
		/// Removes every parameter description, since description keys ignore the process id.
		/// </summary>
		public void RemoveParametersInfo(Guid processUId)
		{
			ParameterInfoLocalStore.Clear();
			ParameterInfoPathes.Clear();
		}

		/// <summary>
		/// Removes the values of the paths recorded for the process from every typed store.
		/// </summary>
		public void RemoveParameterValues(Guid processUId)
		{
			// A process with no recorded paths has nothing removed.
			if (!_parameterMapPaths.TryGetValue(processUId, out HashSet<string> parameterPaths))
			{
				return;
			}
			// The record does not say which type holds a path, so each path is removed from every
			// typed store. Because keys ignore the process id, this also removes a value another
			// process stored under the same path.
			foreach (string parameterPath in parameterPaths)
			{
				foreach (object parameterStore in ParameterStores.Values)
				{
					((IValueStore)parameterStore).Remove(processUId, parameterPath);
				}
			}
			// The record is dropped last, after the loops that read it.
			_parameterMapPaths.Remove(processUId);
		}

		/// <summary>
		/// Scans the typed stores in ParameterStores enumeration order and returns the first match.
		/// Setters never clear a path from other stores, so a path set as int and later as string
		/// exists in both, and the store enumerated first wins. Returns null both on a miss and for
		/// a stored null.
		/// </summary>
		public object FindParameterValue(Guid processUId, string parameterPath)
		{
			foreach (KeyValuePair<Type, object> parameterPair in ParameterStores)
			{
				var parameterStore = (IValueStore)parameterPair.Value;

				if (parameterStore.Contains(processUId, parameterPath))
				{
					// Contains has already confirmed the key, so the result flag is not needed.
					parameterStore.TryGetValue(processUId, parameterPath, out object result);

					return result;
				}
			}

			return null;
		}

		public object GetParameterValue(Guid processUId, string parameterPath)
		{
			// Only paths recorded for this process id are looked up. A value written through
			// InternalSetParameterValue, or through the generic overload's direct store branch, is
			// not recorded and reads as null here.
			if (ContainsParameterPath(processUId, parameterPath))
			{
				return FindParameterValue(processUId, parameterPath);
			}

			return null;
		}

		public bool ContainsParameterPath(Guid processUId, string parameterPath)
		{
			return GetParameterPaths(processUId).Contains(parameterPath);
		}

		/// <summary>
		/// Each typed overload writes the value and then records the path. Recording makes it
		/// visible to ContainsParameterPath, GetParameterValue and RemoveParameterValues.
		/// </summary>
		public void SetParameterValue(Guid processUId, string parameterPath, decimal value)
		{
			ParameterDecimalValuesLocalStore.SetParameterValue(processUId, parameterPath, value);
			AddParameterPath(processUId, parameterPath);
		}

		public void SetParameterValue(Guid processUId, string parameterPath, Guid value)
		{
			ParameterGuidValuesLocalStore.SetParameterValue(processUId, parameterPath, value);
			AddParameterPath(processUId, parameterPath);
		}

		public void SetParameterValue(Guid processUId, string parameterPath, int value)
		{
			ParameterIntValuesLocalStore.SetParameterValue(processUId, parameterPath, value);
			AddParameterPath(processUId, parameterPath);
		}

		public void SetParameterValue(Guid processUId, string parameterPath, string value)
		{
			ParameterStringValuesLocalStore.SetParameterValue(processUId, parameterPath, value);
			AddParameterPath(processUId, parameterPath);
		}

		public void SetParameterValue(Guid processUId, string parameterPath, Enum value)
		{
			ParameterEnumValuesLocalStore.SetParameterValue(processUId, parameterPath, value);
			AddParameterPath(processUId, parameterPath);
		}

		public void SetParameterValue(Guid processUId, string parameterPath, DateTime value)
		{
			ParameterDateTimeValuesLocalStore.SetParameterValue(processUId, parameterPath, value);
			AddParameterPath(processUId, parameterPath);
		}

		public void SetParameterValue(Guid processUId, string parameterPath, bool value)
		{
			ParameterBoolValuesLocalStore.SetParameterValue(processUId, parameterPath, value);
			AddParameterPath(processUId, parameterPath);
		}

		public void SetParameterValue(Guid processUId, string parameterPath, LocalizableString value)
		{
			ParameterLocalizableStringValuesLocalStore.SetParameterValue(processUId, parameterPath, value);
			AddParameterPath(processUId, parameterPath);
		}

		public void SetParameterValue(Guid processUId, string parameterPath, ISerializableObject value)
		{
			ParameterSerializableObjectValuesLocalStore.SetParameterValue(processUId, parameterPath, value);
			AddParameterPath(processUId, parameterPath);
		}

		public void SetParameterValue<T>(Guid processUId, string parameterPath, T value)
		{
			Type type = typeof(T);

			if (type == typeof(object))
			{
				// With T as object, dynamic binding picks the overload from the value's runtime
				// type. A boxed int, for instance, lands in the int overload, which records its
				// path.
				this.SetParameterValue(processUId, parameterPath, (dynamic)value);
				return;
			}

			if (type.IsEnum)
			{
				// Concrete enum types have no store of their own, so the value goes through the
				// Enum overload and store.
				SetParameterValue(processUId, parameterPath, (Enum)(object)value);
				return;
			}

			// Other types go straight to their store by exact type and, unlike the typed
			// overloads, do not record the path.
			var valueStore = (ValueStore<T>)GetParameterStore(type);
			valueStore.SetParameterValue(processUId, parameterPath, value);
		}

		public void SetParameterValue(Guid processUId, string parameterPath, double value)
		{
			ParameterDoubleValuesLocalStore.SetParameterValue(processUId, parameterPath, value);
			AddParameterPath(processUId, parameterPath);
		}

		/// <summary>
		/// Each typed read looks only in the store of its type and ignores the recorded paths. A
		/// value of another type under the same path returns false.
		/// </summary>
		public bool TryGetParameterValue(Guid processUId, string parameterPath, out decimal value)
		{
			return ParameterDecimalValuesLocalStore.TryGetParameterValue(processUId, parameterPath, out value);
		}

		public bool TryGetParameterValue(Guid processUId, string parameterPath, out Guid value)
		{
			return ParameterGuidValuesLocalStore.TryGetParameterValue(processUId, parameterPath, out value);
		}

		public bool TryGetParameterValue(Guid processUId, string parameterPath, out int value)
		{
			return ParameterIntValuesLocalStore.TryGetParameterValue(processUId, parameterPath, out value);
		}

		public bool TryGetParameterValue(Guid processUId, string parameterPath, out string value)
		{
			return ParameterStringValuesLocalStore.TryGetParameterValue(processUId, parameterPath, out value);
		}

		public bool TryGetParameterValue(Guid processUId, string parameterPath, out Enum value)
		{
			return ParameterEnumValuesLocalStore.TryGetParameterValue(processUId, parameterPath, out value);
		}

		public bool TryGetParameterValue(Guid processUId, string parameterPath, out DateTime value)
		{
			return ParameterDateTimeValuesLocalStore.TryGetParameterValue(processUId, parameterPath, out value);
		}

		public bool TryGetParameterValue(Guid processUId, string parameterPath, out bool value)
		{
			return ParameterBoolValuesLocalStore.TryGetParameterValue(processUId, parameterPath, out value);
		}

		public bool TryGetParameterValue(Guid processUId, string parameterPath, out LocalizableString value)
		{
			return ParameterLocalizableStringValuesLocalStore.TryGetParameterValue(processUId, parameterPath,
				out value);
		}

		public bool TryGetParameterValue(Guid processUId, string parameterPath, out double value)
		{
			return ParameterDoubleValuesLocalStore.TryGetParameterValue(processUId, parameterPath, out value);
		}

		public bool TryGetParameterValue(Guid processUId, string parameterPath, out ISerializableObject value)
		{
			return ParameterSerializableObjectValuesLocalStore.TryGetParameterValue(processUId, parameterPath, out value);
		}

		/// <summary>
		/// Writes through IValueStore by exact type and does not record the path.
		/// </summary>
		void IInternalProcessParameterStore.InternalSetParameterValue<T>(Guid processUId, string parameterPath, T value)
		{
			var type = typeof(T);

			if (type == typeof(object))
			{
				// A null value typed as object has no runtime type from which to choose a store,
				// so it is rejected.
				if (Equals(value, null))
				{
					throw new NotSupportedException(type.Name);
				}

				// For a boxed value the runtime type chooses the store; a boxed decimal, for
				// example, uses the decimal store.
				type = value.GetType();
			}

			var parameterStore = GetParameterStore(type);
			((IValueStore)parameterStore).SetParameterValue(processUId, parameterPath, value);
		}

		void IInternalProcessParameterStore.SetProcessParameterPaths(Guid processUId, HashSet<string> parameterPaths)
		{
			// Stores the caller's set instance, so later typed setters add to that same set.
			_parameterMapPaths[processUId] = parameterPaths;
		}

		void IInternalProcessParameterStore.SetParameterInfoPaths(Guid processUId, HashSet<string> parameterPaths)
		{
			// Replaces the listed description paths without touching ParameterInfoLocalStore.
			ParameterInfoPathes.Clear();
			ParameterInfoPathes.AddRange(parameterPaths);
		}

		void IInternalProcessParameterStore.InternalSaveParameterInfo(Guid processUId, string parameterPath,
			ProcessParameterInfo parameterInfo)
		{
			SaveParameterInfo(processUId, parameterPath, parameterInfo);
		}

		Dictionary<string, ProcessParameterInfo> IInternalProcessParameterStore.GetParametersInfo(Guid processUId,
			BaseProcessSchema schema)
		{
			return GetParametersMapInfo(processUId);
		}

		void IInternalProcessParameterStore.RemoveParameterValues(Guid processUId, IEnumerable<string> parameterPaths)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Description paths as saved, shared by all process ids; it may hold null while the
		/// dictionary keys map null to an empty string.
		/// </summary>
		public HashSet<string> ParameterInfoPathes { get; } = new HashSet<string>();

		/// <summary>
		/// Descriptions keyed by GetKey, which means by path alone.
		/// </summary>
		public Dictionary<string, ProcessParameterInfo> ParameterInfoLocalStore { get; } =
			new Dictionary<string, ProcessParameterInfo>();

		/// <summary>
		/// One dictionary of values of type T, keyed by the delegate given at construction. The
		/// outer class passes GetKey, so the keys are paths.
		/// </summary>
		private class ValueStore<T> : IValueStore
		{
			private readonly Func<Guid, string, string> _getKey;
			private readonly Dictionary<string, T> _store = new Dictionary<string, T>();

			internal ValueStore(Func<Guid, string, string> getKey)
			{
				_getKey = getKey;
			}

			internal void SetParameterValue(Guid uid, string path, T value)
			{
				string key = _getKey.Invoke(uid, path);
				_store[key] = value;
			}

			internal bool TryGetParameterValue(Guid uid, string path, out T value)
			{
				string key = _getKey.Invoke(uid, path);

				return _store.TryGetValue(key, out value);
			}

			void IValueStore.SetParameterValue(Guid uid, string path, object value)
			{
				string key = _getKey.Invoke(uid, path);
				// The cast throws InvalidCastException if value is not a T. Callers choose the
				// store from the value's type, so the two match.
				_store[key] = (T)value;
			}

			/// <summary>
			/// On a miss the out value is default(T) boxed, so an int store reports false with a
			/// boxed 0 rather than null.
			/// </summary>
			public bool TryGetValue(Guid uid, string path, out object value)
			{
				string key = _getKey.Invoke(uid, path);
				bool result = _store.TryGetValue(key, out T cachedValue);
				value = cachedValue;

				return result;
			}

			public bool Contains(Guid uid, string path)
			{
				string key = _getKey.Invoke(uid, path);

				return _store.ContainsKey(key);
			}

			public void Remove(Guid uid, string path)
			{
				string key = _getKey.Invoke(uid, path);
				_store.Remove(key);
			}

			public void Replicate(IProcessParameterStore store, Guid uid)
			{
				foreach (KeyValuePair<string, T> pair in _store)
				{
					string key = pair.Key;
					// dynamic selects the target's SetParameterValue overload from the value's
					// runtime type, so each value reaches the matching typed store of the target.
					store.SetParameterValue(uid, key, (dynamic)pair.Value);
				}
			}

			public void Replicate(IProcessInstanceParameterStore store)
			{
				foreach (KeyValuePair<string, T> pair in _store)
				{
					string key = pair.Key;
					store.SetParameterValue(key, pair.Value);
				}
			}
		}

		/// <summary>
		/// Lets the outer class treat every ValueStore&lt;T&gt; alike without knowing T.
		/// </summary>
		private interface IValueStore
		{
			bool TryGetValue(Guid uid, string path, out object value);

			bool Contains(Guid uid, string path);

			void Remove(Guid uid, string path);

			void Replicate(IProcessParameterStore store, Guid uid);

			void Replicate(IProcessInstanceParameterStore store);

			void SetParameterValue(Guid uid, string path, object value);
		}
	}
}
