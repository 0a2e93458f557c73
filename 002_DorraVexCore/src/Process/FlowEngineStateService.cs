/*
 * Keeps the runtime state of process instances: cached component sets of active processes,
 * serialized flow schemas, flow visitors, per-process parameter values and parameter metadata.
 * Each kind of data sits in a ConcurrentStorage built over a cache from
 * cacheStoreProvider.LocalOnly and the persistent store database provider. Keys join a kind
 * prefix, the process or schema id and, for parameters, the parameter path, and the uppercase id
 * is passed alongside as a second key. Parameter values have one storage per value type, all over
 * the same ParameterValues cache. FindValue and RemoveParameterValues reach any parameter through
 * the object storage with the same key. A per-process path set records which paths were written;
 * public setters update it on every call, while the IInternalProcessParameterStore setters skip it
 * and leave callers to write it once through SetProcessParameterPaths.
 */
using System;
using System.Collections.Generic;

using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using DorraVex.Core.DI;
using DorraVex.Core.Factories;
using DorraVex.Core.Store;
using DorraVex.Monitoring;
using Common.Logging;
using Newtonsoft.Json;
using DorraVex.Common;
using DorraVex.Common.Json;

namespace DorraVex.Core.Process
{

	#region Class: FlowEngineStateService

	/// <summary>
	/// Represents class that provides access to process state.
	/// </summary>
	public class FlowEngineStateService : IProcessComponentSetStateService, IProcessParameterStore, IFlowSchemaStateService, IInternalProcessParameterStore
	{

		#region Constants: Private

		/// <summary>
		/// Resource manager name passed to every LocalizableString used for exception messages in
		/// this class.
		/// </summary>
		private const string ResourceManagerName = "DorraVex.Core";
		private const string ProcessParametersPathDelimiter = ":";

		/// <summary>
		/// Reserved path segment under which the per-process path sets are stored, so a parameter
		/// whose path equals this text would address the same key as the path set.
		/// </summary>
		private const string ProcessParameterPathsPrefix = "parameterPathes";

		#endregion

		#region Fields: Private

		/// <summary>
		/// One converter instance, shared by the JSON serialization of LocalizableString values on
		/// write and their deserialization on read.
		/// </summary>
		private readonly LocalizableStringJsonConverter _lczStringJsonConverter = new LocalizableStringJsonConverter();

		private readonly IPersistentStoreDBProvider _dbProvider;
		/// <summary>
		/// Maps an exact value type to its typed storage. SetValue looks types up here, and
		/// InitValueSetterFunctions builds one setter per key, so this dictionary must be filled
		/// before that call. Enums are keyed only as typeof(Enum), not by concrete enum type.
		/// </summary>
		private readonly Dictionary<Type, object> _parameterValuesLocalStores;
		/// <summary>
		/// Per-type setters that call InternalSetValue&lt;T&gt; without dynamic dispatch. The Lazy
		/// wrapper delays building and compiling each expression tree until the first value of that
		/// runtime type is set.
		/// </summary>
		private readonly Dictionary<Type, Lazy<DynamicValueSetter>> _dynamicTypeValueSetter = new Dictionary<Type, Lazy<DynamicValueSetter>>();
		/// <summary>
		/// Callback that rebuilds a component set from its process id string when the
		/// active-process cache misses; it is always invoked with null as its second argument.
		/// </summary>
		private readonly Func<string, string, ProcessComponentSet> _restoreMethod;
		private readonly ConcurrentStorage<FlowVisitor> _flowVisitorStorage;
		private readonly ConcurrentStorage<string> _flowSchemaStorage;
		private readonly ConcurrentStorage<Guid> _guidValueStorage;
		private readonly ConcurrentStorage<int> _intValueStorage;
		private readonly ConcurrentStorage<bool> _boolValueStorage;
		private readonly ConcurrentStorage<string> _stringValueStorage;
		private readonly ConcurrentStorage<decimal> _decimalValueStorage;
		private readonly ConcurrentStorage<double> _doubleValueStorage;
		/// <summary>
		/// Untyped view of the ParameterValues cache, used to read any parameter without conversion
		/// and to store byte arrays produced from ISerializableObject values.
		/// </summary>
		private readonly ConcurrentStorage<object> _objectValueStorage;
		private readonly ConcurrentStorage<DateTime> _dateTimeValueStorage;
		private readonly ConcurrentStorage<Enum> _enumValueStorage;
		private readonly ConcurrentStorage<LocalizableString> _localizableStringStorage;
		/// <summary>
		/// Per process, the set of parameter paths that have values; GetParameterValue and
		/// RemoveParameterValues rely on it.
		/// </summary>
		private readonly ConcurrentStorage<HashSet<string>> _parameterPathsStorage;
		/// <summary>
		/// Per process, the set of paths that have saved ProcessParameterInfo; it shares the
		/// ParameterInfo cache with the value path sets but uses the processParameterInfo key
		/// prefix.
		/// </summary>
		private readonly ConcurrentStorage<HashSet<string>> _parameterInfoPathsStorage;
		private readonly ConcurrentStorage<ProcessParameterInfo> _parameterInfoStorage;

		/// <summary>
		/// Holds ProcessComponentSet objects keyed by Guid.ToString(), which gives lowercase
		/// hyphenated text and not the uppercase TransformKey form.
		/// </summary>
		private readonly ISynchronizedLocalCache _activeProcessLocalCache;

		private readonly ILog _log = CommonProcessUtilities.ProcessLog;

		/// <summary>
		/// Resolved lazily on first access through the ProcessDataStorage property unless a value
		/// was assigned first.
		/// </summary>
		private IProcessDataStorage _processDataStorage;

		/// <summary>
		/// None until the property is assigned; after that the assigned value overrides the
		/// application setting.
		/// </summary>
		private Option<bool> _useProcessDataStorageToStoreFlowVisitor = Option<bool>.None;

		#endregion

		#region Constructors: Internal

		/// <summary>
		/// Each group of storages shares the cache last assigned to localCache: visitors, flow
		/// schemas, parameter values, then parameter info. The value storages and their type map
		/// must exist before InitValueSetterFunctions runs, because it enumerates the map's keys.
		/// </summary>
		internal FlowEngineStateService(Func<string, string, ProcessComponentSet> restoreMethod,
			CacheStoreProvider cacheStoreProvider, IPersistentStoreDBProvider dbProvider)
		{
			_restoreMethod = restoreMethod;
			_dbProvider = dbProvider;
			ISynchronizedLocalCache localCache = cacheStoreProvider.LocalOnly("FlowVisitor");
			_flowVisitorStorage = new ConcurrentStorage<FlowVisitor>(localCache, dbProvider);
			_activeProcessLocalCache = cacheStoreProvider.LocalOnly("ActiveProcess");
			localCache = cacheStoreProvider.LocalOnly("FlowSchema");
			_flowSchemaStorage = new ConcurrentStorage<string>(localCache, dbProvider);
			localCache = cacheStoreProvider.LocalOnly("ParameterValues");
			_guidValueStorage = new ConcurrentStorage<Guid>(localCache, dbProvider);
			_intValueStorage = new ConcurrentStorage<int>(localCache, dbProvider);
			_stringValueStorage = new ConcurrentStorage<string>(localCache, dbProvider);
			_boolValueStorage = new ConcurrentStorage<bool>(localCache, dbProvider);
			_dateTimeValueStorage = new ConcurrentStorage<DateTime>(localCache, dbProvider);
			_doubleValueStorage = new ConcurrentStorage<double>(localCache, dbProvider);
			_decimalValueStorage = new ConcurrentStorage<decimal>(localCache, dbProvider);
			_localizableStringStorage = new ConcurrentStorage<LocalizableString>(localCache, dbProvider);
			_enumValueStorage = new ConcurrentStorage<Enum>(localCache, dbProvider);
			_parameterValuesLocalStores = new Dictionary<Type, object> {
				{ typeof(Guid), _guidValueStorage },
				{ typeof(int), _intValueStorage },
				{ typeof(string), _stringValueStorage },
				{ typeof(bool), _boolValueStorage },
				{ typeof(DateTime), _dateTimeValueStorage },
				{ typeof(double), _doubleValueStorage },
				{ typeof(decimal), _decimalValueStorage },
				{ typeof(Enum), _enumValueStorage }
			};
			InitValueSetterFunctions();
			_objectValueStorage = new ConcurrentStorage<object>(localCache, dbProvider);
			localCache = cacheStoreProvider.LocalOnly("ParameterInfo");
			_parameterPathsStorage = new ConcurrentStorage<HashSet<string>>(localCache, dbProvider);
			_parameterInfoPathsStorage = new ConcurrentStorage<HashSet<string>>(localCache, dbProvider);
			_parameterInfoStorage = new ConcurrentStorage<ProcessParameterInfo>(localCache, dbProvider);
		}

		/// <summary>
		/// Runs only the field initializers (converter, setter dictionary, log); the storages,
		/// caches, type map and restore callback stay unassigned.
		/// </summary>
		public FlowEngineStateService() { }

		#endregion

		#region Properties: Internal

		internal IProcessDataStorage ProcessDataStorage {
			// The first get resolves the instance from CoreApiContainer and caches it; a set
			// replaces it, including with null, which makes the next get resolve again.
			get => _processDataStorage ?? (_processDataStorage = CoreApiContainer.Resolve<IProcessDataStorage>());
			set => _processDataStorage = value;
		}

		internal bool UseProcessDataStorageToStoreFlowVisitor {
			// Until assigned, each read re-evaluates
			// GlobalAppSettings.FeatureStoreWorkflowStateInSysProcessData; once assigned, that
			// fixed value is returned.
			get => _useProcessDataStorageToStoreFlowVisitor.ValueOr(GlobalAppSettings.FeatureStoreWorkflowStateInSysProcessData);
			set => _useProcessDataStorageToStoreFlowVisitor = Option<bool>.Some(value);
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Update factory given to AddOrUpdate for flow visitors; it turns the live visitor into
		/// its serialized form for storage.
		/// </summary>
		private static object UpdateFlowVisitorFactory(FlowVisitor flowVisitor) {
			return flowVisitor.Serialize();
		}

		/// <summary>
		/// Null stays null; any other object is written as JSON into a memory stream and returned
		/// as that stream's bytes.
		/// </summary>
		private static byte[] UpdateSerializableObjectValue(ISerializableObject value) {
			if (value == null) {
				return null;
			}
			using (var stream = new MemoryStream()) {
				value.SerializeToJson(stream);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Uppercases the default Guid text, so "ab12cd34-..." becomes "AB12CD34-..."; every
		/// storage call passes this as its second key.
		/// </summary>
		private static string TransformKey(Guid uId) {
			return uId.ToString().ToUpperInvariant();
		}

		/// <summary>
		/// Forms key for searching flowVisitor in local concurrent dictionary.
		/// </summary>
		/// <param name="uId">The flow visitor uId.</param>
		/// <returns>returns The flow visitor key.</returns>
		private static string GetFlowVisitorKey(Guid uId) => "flowVisitor:{0}".Put(uId);

		private static string GetProcessComponentSetKey(string key) => "processComponentSet_data:" + key;

		private static string GetFlowSchemaKey(Guid uId) => "flowSchema:{0}".Put(uId);

		/// <summary>
		/// The parameter path is the last key segment, so each distinct path of a process gets its
		/// own key under the processParameter prefix.
		/// </summary>
		private static string GetAbsoluteProcessParameterKey(Guid processUId, string parameterPath) =>
			"processParameter:{0}:{1}".Put(processUId, parameterPath);

		private static string GetAbsoluteProcessParameterInfoKey(Guid processUId, string parameterPath) =>
			"processParameterInfo:{0}:{1}".Put(processUId, parameterPath);

		/// <summary>
		/// Throws ItemNotFoundException.
		/// </summary>
		/// <param name="uid">The item uId.</param>
		private static void ThrowItemNotFoundException(Guid uid) {
			// The id is shown in braced uppercase form, as given by the "B" format specifier.
			throw new ItemNotFoundException(
					new LocalizableString(ResourceManagerName, "MetaItemCollection.Exception.ItemNotFoundBy.UId"),
					uid.ToString("B").ToUpperInvariant());
		}

		/// <summary>
		/// Returns the string value of <see cref="LocalizableString"/> instance.
		/// </summary>
		/// <param name="localizableString">The localizable string value.</param>
		/// <returns>Returns the string value of <see cref="LocalizableString"/> instance.</returns>
		private static object GetStringValue(LocalizableString localizableString) {
			// A LocalizableString without a value reads as an empty string, never null.
			if (!localizableString.HasValue) {
				return string.Empty;
			}
			return localizableString.Value;
		}

		/// <summary>
		/// Throws ItemNotFound exception.
		/// </summary>
		/// <param name="processUId">The process instance uId.</param>
		/// <param name="parameterPath">The key with path to the parameter.</param>
		private static void ThrowItemNotFoundException(Guid processUId, string parameterPath) {
			throw new ItemNotFoundException(new LocalizableString(ResourceManagerName, "ProcessEngine.Exception.ItemNotFoundBy.Path"),
				parameterPath, processUId.ToString());
		}

		/// <summary>
		/// Rejects an empty process Guid and a null or empty path before any key is built.
		/// </summary>
		private static void VerifyArguments(Guid processUId, string parameterPath) {
			ValidateUtilities.CheckArgumentEmpty(processUId, "processUId");
			ValidateUtilities.CheckArgumentNullOrEmpty(parameterPath, "parameterPath");
		}

		/// <summary>
		/// Read conversion for decimal parameters: a stored decimal is returned as is; any other
		/// raw value, such as int 5 or the string "1.5", is converted with invariant culture,
		/// giving 5m or 1.5m.
		/// </summary>
		private static object CastToDecimalValue(object dbValue) {
			if (dbValue is decimal) {
				return dbValue;
			}
			return Convert.ChangeType(dbValue, typeof(decimal), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Same conversion as CastToDecimalValue but for double: a stored decimal 2.5m reads as
		/// 2.5, and strings are parsed with invariant culture.
		/// </summary>
		private static object CastToDoubleValue(object dbValue) {
			if (dbValue is Double) {
				return dbValue;
			}
			return Convert.ChangeType(dbValue, typeof(Double), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Comparison handed to AddOrUpdate. Value types compare with Equals, so int 3 against
		/// stored 3 matches. Reference types compare by identity, so two distinct string instances
		/// both holding "abc" do not match.
		/// </summary>
		private static bool SkipAddValue<T>(T value, T currentValue) {
			if (typeof(T).IsValueType) {
				return currentValue.Equals(value);
			}
			return ReferenceEquals(currentValue, value);
		}

		/// <summary>
		/// Read conversion for string parameters: a LocalizableString, or a string in its
		/// serialized JSON form, yields its plain text, and other strings come back unchanged. A
		/// non-null raw value of any other type fails the string cast.
		/// </summary>
		private object CastToStringValue(object currentValue) {
			if (currentValue != null) {
				if (currentValue is LocalizableString localizableString) {
					return GetStringValue(localizableString);
				}
				var value = (string) currentValue;
				if (TryDeserializeLocalizableValue(value, out localizableString)) {
					return GetStringValue(localizableString);
				}
			}
			return currentValue;
		}

		/// <summary>
		/// Reverse of CastToStringValue: serialized JSON is deserialized, any other string is
		/// wrapped in a new LocalizableString, and null or an existing LocalizableString is
		/// returned unchanged.
		/// </summary>
		private object CastToLocalizableStringValue(object currentValue) {
			var localizableValue = currentValue as LocalizableString;
			if (currentValue != null && localizableValue == null) {
				var stringValue = (string) currentValue;
				if (!TryDeserializeLocalizableValue(stringValue, out localizableValue)) {
					localizableValue = new LocalizableString(stringValue);
				}
				return localizableValue;
			}
			return currentValue;
		}

		/// <summary>
		/// Update factory that turns the LocalizableString into JSON text for storage using the
		/// shared converter; null is stored as null.
		/// </summary>
		private object UpdateLocalizableStringValue(LocalizableString value) {
			return value != null
				? Json.Serialize(value, _lczStringJsonConverter)
				: null;
		}

		/// <summary>
		/// Replaces the whole stored set; callers pass the complete set, not a delta.
		/// </summary>
		private void SetProcessParameterPaths(Guid processUId, HashSet<string> parameterPaths) {
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, ProcessParameterPathsPrefix);
			string transformedKey = TransformKey(processUId);
			_parameterPathsStorage.AddOrUpdate(absoluteKey, transformedKey, parameterPaths, null);
		}

		/// <summary>
		/// Read-modify-write of the path set: it loads the set (an empty one if none is stored),
		/// adds the path and writes it back. A duplicate path leaves the contents unchanged but
		/// still rewrites the set.
		/// </summary>
		private void AddOrUpdateParameterPaths(Guid processUId, string parameterPath) {
			HashSet<string> paths = GetProcessParameterPathes(processUId);
			paths.Add(parameterPath);
			SetProcessParameterPaths(processUId, paths);
		}

		/// <summary>
		/// Core of the typed setters: it validates, writes the value under the absolute key with
		/// SkipAddValue as the comparison and, unless needUpdatePaths is false, records the path.
		/// Internal callers pass false and write the path set themselves.
		/// </summary>
		private void SetParameterValue<T>(Guid uId, string path, T value, IConcurrentStorage<T> localStore,
				bool needUpdatePaths = true) {
			VerifyArguments(uId, path);
			string absoluteKey = GetAbsoluteProcessParameterKey(uId, path);
			string transformedKey = TransformKey(uId);
			localStore.AddOrUpdate(absoluteKey, transformedKey, value, null, SkipAddValue);
			if (needUpdatePaths) {
				AddOrUpdateParameterPaths(uId, path);
			}
		}

		/// <summary>
		/// Typed read with no cast callback, for types whose raw stored value needs no conversion.
		/// </summary>
		private bool TryGetParameterValue<T>(Guid processUId, string path, out T value, ConcurrentStorage<T> storage) {
			VerifyArguments(processUId, path);
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, path);
			string transformedKey = TransformKey(processUId);
			return storage.TryGetOrInitValue(absoluteKey, transformedKey, out value, null);
		}

		/// <summary>
		/// Cheap ordinal check on the text shape before parsing: only strings that start with
		/// "{currentCultureName:" and end with "]}" are deserialized, so "Hello" returns false
		/// without touching JSON. A matching but malformed string lets the deserializer's exception
		/// propagate.
		/// </summary>
		private bool TryDeserializeLocalizableValue(string parameterValue, out LocalizableString value) {
			if (parameterValue.StartsWith("{currentCultureName:", StringComparison.Ordinal)
				&& parameterValue.EndsWith("]}", StringComparison.Ordinal)) {
				value = (LocalizableString) Json.Deserialize(parameterValue, typeof(LocalizableString),
					new JsonConverter[] { _lczStringJsonConverter });
				return true;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Returns true if parameter key exists in process.
		/// </summary>
		/// <param name="processUId">The process instance uId.</param>
		/// <param name="parameterPath">The key with path to the parameter.</param>
		/// <returns>Returns true if parameter key exists.</returns>
		private bool ContainsParameterKey(Guid processUId, string parameterPath) {
			// Checks only the recorded path set, not whether a value is actually stored under the
			// key.
			HashSet<string> paths = GetProcessParameterPathes(processUId);
			return paths.Contains(parameterPath);
		}

		/// <summary>
		/// Finds value by parameter key.
		/// </summary>
		/// <param name="processUId">The process instance uId.</param>
		/// <param name="parameterPath">The key with path to the parameter.</param>
		/// <returns>The parameter value object.</returns>
		private object FindValue(Guid processUId, string parameterPath) {
			// Reads through the untyped storage with no conversion; a missing value leaves the out
			// variable at its default, so null is returned.
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, parameterPath);
			string transformedKey = TransformKey(processUId);
			_objectValueStorage.TryGetOrInitValue(absoluteKey, transformedKey, out object value, null);
			return value;
		}

		/// <summary>
		/// Replaces the whole info path set for the process, mirroring SetProcessParameterPaths.
		/// </summary>
		private void SetParameterInfoPaths(Guid processUId, HashSet<string> parameterInfoPaths) {
			string absoluteKey = GetAbsoluteProcessParameterInfoKey(processUId, ProcessParameterPathsPrefix);
			string transformedKey = TransformKey(processUId);
			_parameterInfoPathsStorage.AddOrUpdate(absoluteKey, transformedKey, parameterInfoPaths, null);
		}

		/// <summary>
		/// Uses its own storage, with a JSON update factory and an == comparison instead of
		/// SkipAddValue.
		/// </summary>
		private void SetLocalizableStringValue(Guid processUId, string parameterPath, LocalizableString localizableString,
				bool needUpdatePaths) {
			VerifyArguments(processUId, parameterPath);
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, parameterPath);
			string transformedKey = TransformKey(processUId);
			_localizableStringStorage.AddOrUpdate(absoluteKey, transformedKey, localizableString,
				UpdateLocalizableStringValue, (value, currentValue) => value == currentValue);
			if (needUpdatePaths) {
				AddOrUpdateParameterPaths(processUId, parameterPath);
			}
		}

		/// <summary>
		/// Converts the object to JSON bytes first, so the value is stored as byte[] in the untyped
		/// storage; a null value stores null.
		/// </summary>
		private void SetParameterValue(Guid processUId, string parameterPath, ISerializableObject value, bool needUpdatePaths) {
			byte[] binaryObject = UpdateSerializableObjectValue(value);
			SetParameterValue(processUId, parameterPath, binaryObject, needUpdatePaths);
		}

		private void SetParameterValue(Guid processUId, string parameterPath, byte[] value, bool needUpdatePaths) {
			VerifyArguments(processUId, parameterPath);
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, parameterPath);
			string transformedKey = TransformKey(processUId);
			_objectValueStorage.AddOrUpdate(absoluteKey, transformedKey, value, null);
			if (needUpdatePaths) {
				AddOrUpdateParameterPaths(processUId, parameterPath);
			}
		}

		/// <summary>
		/// Finds the storage by exact type and casts it to ConcurrentStorage&lt;T&gt;, so T must be
		/// that same type. Types not in the map, such as long, return false and leave the caller to
		/// try other handling.
		/// </summary>
		private bool SetValue<T>(Guid processUId, string parameterPath, T value, Type type, bool needUpdatePaths) {
			if (_parameterValuesLocalStores.TryGetValue(type, out object storeObject)) {
				var store = (ConcurrentStorage<T>) storeObject;
				SetParameterValue(processUId, parameterPath, value, store, needUpdatePaths);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Looks up InternalSetValue by name, so renaming it leaves the setter dictionary empty and
		/// every call falls back to InternalSetValue&lt;T&gt;. For each mapped type it prepares a
		/// lambda (me, processUId, parameterPath, value) that converts the object value to that
		/// type and calls InternalSetValue of that type.
		/// </summary>
		private void InitValueSetterFunctions() {
			MethodInfo setterBaseMethod =
					typeof(FlowEngineStateService).GetMethod("InternalSetValue", BindingFlags.NonPublic | BindingFlags.Instance);
			if (setterBaseMethod == null) {
				return;
			}
			foreach (var valueType in _parameterValuesLocalStores.Keys) {
				_dynamicTypeValueSetter[valueType] = new Lazy<DynamicValueSetter>(() => {
					MethodInfo setter = setterBaseMethod.MakeGenericMethod(valueType);
					var stateService = Expression.Parameter(typeof(FlowEngineStateService), "me");
					var processUId = Expression.Parameter(typeof(Guid), "processUId");
					var parameterPath = Expression.Parameter(typeof(string), "parameterPath");
					var parameterValue = Expression.Parameter(typeof(object), "value");
					var valueConvert = Expression.Convert(parameterValue, valueType);
					var setterCall = Expression.Call(stateService, setter, processUId, parameterPath, valueConvert);
					return Expression
						.Lambda<DynamicValueSetter>(setterCall, stateService, processUId, parameterPath, parameterValue).Compile();
				});
			}
		}

		/// <summary>
		/// Tries handlers in order: typed storage by exact T, serializable object, byte array,
		/// LocalizableString; anything else throws NotSupportedException. The `value is` checks let
		/// T be object while the runtime type decides. None of these writes update the path set.
		/// </summary>
		private void InternalSetValue<T>(Guid processUId, string parameterPath, T value) {
			Type type = typeof(T);
			if (SetValue(processUId, parameterPath, value, type, false)) {
				return;
			}
			if (typeof(ISerializableObject).IsAssignableFrom(type) || value is ISerializableObject) {
				SetParameterValue(processUId, parameterPath, (ISerializableObject) (object) value, false);
				return;
			}
			if (type == typeof(byte[])) {
				SetParameterValue(processUId, parameterPath, (byte[]) (object) value, false);
				return;
			}
			if (type == typeof(LocalizableString) || value is LocalizableString) {
				SetLocalizableStringValue(processUId, parameterPath, (LocalizableString) (object) value, false);
				return;
			}
			throw new NotSupportedException(type.Name);
		}

		/// <summary>
		/// Validates, writes the info under its processParameterInfo key and, when needUpdatePaths
		/// is true, adds the path to the info path set with the same read-modify-write as value
		/// paths.
		/// </summary>
		private void SaveParameterInfo(Guid processUId, string parameterPath, ProcessParameterInfo parameterInfo,
				bool needUpdatePaths) {
			VerifyArguments(processUId, parameterPath);
			ValidateUtilities.CheckArgumentNull(parameterInfo, "parameterInfo");
			string absoluteKey = GetAbsoluteProcessParameterInfoKey(processUId, parameterPath);
			string transformedKey = TransformKey(processUId);
			_parameterInfoStorage.AddOrUpdate(absoluteKey, transformedKey, parameterInfo, null);
			if (needUpdatePaths) {
				HashSet<string> parameterPathes = GetParameterInfoPathes(processUId);
				parameterPathes.Add(parameterPath);
				SetParameterInfoPaths(processUId, parameterPathes);
			}
		}

		/// <summary>
		/// Removes all parameter values for process instance.
		/// </summary>
		/// <param name="processUId">The process instance uId.</param>
		/// <param name="parameterPaths">The parameter paths to remove.</param>
		private void RemoveParameterValues(Guid processUId, IEnumerable<string> parameterPaths) {
			// Removes the path set first, then each listed value through the untyped storage under
			// the shared key. With null paths only the path set goes. Parameter info is not
			// touched here.
			string transformedKey = TransformKey(processUId);
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, ProcessParameterPathsPrefix);
			_parameterPathsStorage.Remove(absoluteKey, transformedKey);
			if (parameterPaths == null) {
				return;
			}
			foreach (string parameterPath in parameterPaths) {
				string parameterAbsoluteKey = GetAbsoluteProcessParameterKey(processUId, parameterPath);
				_objectValueStorage.Remove(parameterAbsoluteKey, transformedKey);
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public ProcessComponentSet FindProcessComponentSet(Guid processUId) {
			// Looks in the active-process cache by lowercase id. On a miss it logs a warning with
			// the current stack trace and falls back to the restore callback, returning null when
			// no callback was given.
			string uIdKey = processUId.ToString();
			if (_activeProcessLocalCache.TryGetValue(uIdKey, out ProcessComponentSet value)) {
				return value;
			}
			_log.WarnFormat("_activeProcessLocalCache doesn't contain process with UId {0}. " +
				"Trying to get ProcessComponentSet from SysPrcPersistentStore...{1}StackTrace is{1}{2}",
				uIdKey, Environment.NewLine, Environment.StackTrace);
			return _restoreMethod?.Invoke(uIdKey, null);
		}

		/// <inheritdoc />
		public void RemoveProcessComponentSet(Guid processUId) { }

		/// <inheritdoc />
		public FlowSchema FindFlowSchema(Guid schemaId) {
			// Returns null when nothing is stored; otherwise it rebuilds the schema from its
			// stored serialized string.
			string absoluteKey = GetFlowSchemaKey(schemaId);
			string transform = TransformKey(schemaId);
			if (!_flowSchemaStorage.TryGetOrInitValue(absoluteKey, transform, out string schema, null)) {
				return null;
			}
			return FlowSchema.Deserialize(schema);
		}

		/// <inheritdoc />
		public FlowSchema GetFlowSchema(Guid schemaId) {
			// Same lookup as FindFlowSchema, but a missing schema becomes an ItemNotFoundException
			// carrying the schema id.
			FlowSchema flowSchema = FindFlowSchema(schemaId);
			if (flowSchema == null) {
				ThrowItemNotFoundException(schemaId);
			}
			return flowSchema;
		}

		/// <summary>
		/// Fallback chain: look up by schema.Id; on a miss, log an error and report a
		/// MissingFlowSchemaMetric, then retry with the manager item's Id when it exists and
		/// differs (schema.Id A, item Id B gives a second lookup by B). If both miss, the schema
		/// generates one and saves it through this service.
		/// </summary>
		private FlowSchema ForceGetFlowSchema(BaseProcessSchema schema) {
			FlowSchema result = FindFlowSchema(schema.Id);
			if (result != null) {
				return result;
			}
			IManagerItem item = schema.Manager.FindItemByUId(schema.UId);
			Guid? itemId = item?.Id;
			_log.Error($"Flow schema not found for schema {schema.Name} Id: {schema.Id} UId: {schema.UId} (item id {itemId})");
			ClassFactory.Get<IMetricReporter>().Report(new MissingFlowSchemaMetric(schema.Name, schema.Id, schema.UId));
			if (itemId.HasValue && itemId != schema.Id) {
				result = FindFlowSchema(item.Id);
				if (result != null) {
					return result;
				}
				_log.Error($"Flow schema not found by {itemId} also");
			}
			result = schema.GenerateAndSaveFlowSchema(this);
			return result;
		}

		/// <inheritdoc />
		public void SaveFlowSchema(FlowSchema flowSchema) {
			// Keyed by SchemaId and stored as the schema's serialized string, which FindFlowSchema
			// later deserializes.
			Guid uId = flowSchema.SchemaId;
			string absoluteKey = GetFlowSchemaKey(uId);
			string transformKey = TransformKey(uId);
			string serializedData = flowSchema.Serialize();
			_flowSchemaStorage.AddOrUpdate(absoluteKey, transformKey, serializedData, null);
		}

		/// <inheritdoc />
		public void RemoveFlowSchema(Guid flowSchemaUId) {
			string absoluteKey = GetFlowSchemaKey(flowSchemaUId);
			string transformKey = TransformKey(flowSchemaUId);
			_flowSchemaStorage.Remove(absoluteKey, transformKey);
		}

		/// <inheritdoc />
		public FlowVisitor FindFlowVisitor(Guid processUId, FlowSchema flowSchema) {
			// The factory gets the raw stored value, expected to be the serialized string. A
			// non-empty string builds a new visitor bound to this service and restores its state
			// against the given schema; a null or empty value yields null.
			string absoluteKey = GetFlowVisitorKey(processUId);
			string transformedKey = TransformKey(processUId);
			return _flowVisitorStorage.GetOrInit(absoluteKey, transformedKey, value => {
				var serializedString = (string) value;
				if (StringUtilities.IsNotNullOrEmpty(serializedString)) {
					var flowVisitor = new FlowVisitor(this);
					flowVisitor.RestoreState(flowSchema, serializedString);
					return flowVisitor;
				}
				return null;
			});
		}

		/// <inheritdoc />
		public void SaveFlowVisitor(FlowVisitor flowVisitor) {
			// The live visitor is passed together with UpdateFlowVisitorFactory, which supplies
			// its serialized form for storage.
			Guid uId = flowVisitor.ProcessUId;
			string absoluteKey = GetFlowVisitorKey(uId);
			string transformKey = TransformKey(uId);
			_flowVisitorStorage.AddOrUpdate(absoluteKey, transformKey, flowVisitor, UpdateFlowVisitorFactory);
		}

		/// <inheritdoc />
		public void RemoveFlowVisitor(Guid processUId) {
			string absoluteKey = GetFlowVisitorKey(processUId);
			string transformKey = TransformKey(processUId);
			_flowVisitorStorage.Remove(absoluteKey, transformKey);
		}

		/// <inheritdoc />
		public HashSet<string> GetParameterInfoPathes(Guid processUId) {
			// Never returns null: a missing set is initialized to a new empty one. Callers mutate
			// the returned set and write it back with SetParameterInfoPaths.
			string absoluteKey = GetAbsoluteProcessParameterInfoKey(processUId, ProcessParameterPathsPrefix);
			string transformedKey = TransformKey(processUId);
			return _parameterInfoPathsStorage.GetOrInit(absoluteKey, transformedKey, value => value ?? new HashSet<string>());
		}

		/// <inheritdoc />
		public HashSet<string> GetProcessParameterPathes(Guid processUId) {
			// Same contract as GetParameterInfoPathes, but for paths that have values; a missing
			// set becomes an empty one.
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, ProcessParameterPathsPrefix);
			string transformedKey = TransformKey(processUId);
			return _parameterPathsStorage.GetOrInit(absoluteKey, transformedKey, value => value ?? new HashSet<string>());
		}

		/// <inheritdoc />
		public ProcessParameterInfo FindParameterInfo(Guid processUId, string parameterPath) {
			// No init factory is given; GetParameterInfo treats a null result as a missing entry.
			string absoluteKey = GetAbsoluteProcessParameterInfoKey(processUId, parameterPath);
			string transformedKey = TransformKey(processUId);
			return _parameterInfoStorage.GetOrInit(absoluteKey, transformedKey, null);
		}

		/// <inheritdoc />
		public ProcessParameterInfo GetParameterInfo(Guid processUId, string parameterPath) {
			// The thrown exception uses the Guid-only overload, so its message names the process
			// id and not the path.
			ProcessParameterInfo parameterInfo = FindParameterInfo(processUId, parameterPath);
			if (parameterInfo == null) {
				ThrowItemNotFoundException(processUId);
			}
			return parameterInfo;
		}

		/// <inheritdoc />
		public void SaveParametersInfo(Guid processUId, IDictionary<string, ProcessParameterInfo> pathParametersInfo) {
			// Reads the info path set once, writes each info and adds its path, then writes the
			// set once. An empty dictionary still rewrites the unchanged set.
			ValidateUtilities.CheckArgumentNull(pathParametersInfo, "pathParametersInfo");
			HashSet<string> parameterPathes = GetParameterInfoPathes(processUId);
			string transformedKey = TransformKey(processUId);
			foreach (var item in pathParametersInfo) {
				string absoluteKey = GetAbsoluteProcessParameterInfoKey(processUId, item.Key);
				parameterPathes.Add(item.Key);
				_parameterInfoStorage.AddOrUpdate(absoluteKey, transformedKey, item.Value, null);
			}
			SetParameterInfoPaths(processUId, parameterPathes);
		}

		/// <inheritdoc />
		public void SaveParameterInfo(Guid processUId, string parameterPath, ProcessParameterInfo parameterInfo) {
			SaveParameterInfo(processUId, parameterPath, parameterInfo, true);
		}

		/// <inheritdoc />
		public void RemoveParametersInfo(Guid processUId) {
			// Removes each info listed in the path set, then the path set itself; infos whose
			// paths were never recorded stay stored.
			HashSet<string> parameterPathes = GetParameterInfoPathes(processUId);
			string transformKey = TransformKey(processUId);
			if (parameterPathes != null) {
				foreach (string parameterPath in parameterPathes) {
					string absoluteKey = GetAbsoluteProcessParameterInfoKey(processUId, parameterPath);
					_parameterInfoStorage.Remove(absoluteKey, transformKey);
				}
			}
			string processParameterInfoPathsAbsoluteKey =
				GetAbsoluteProcessParameterInfoKey(processUId, ProcessParameterPathsPrefix);
			_parameterInfoPathsStorage.Remove(processParameterInfoPathsAbsoluteKey, transformKey);
		}

		/// <inheritdoc />
		public Dictionary<string, ProcessParameterInfo> GetParametersMapInfo(Guid processUId) {
			// Builds the map from the recorded info paths; a recorded path without stored info
			// makes GetParameterInfo throw.
			var parametersInfo = new Dictionary<string, ProcessParameterInfo>();
			HashSet<string> parameterPathes = GetParameterInfoPathes(processUId);
			foreach (string path in parameterPathes) {
				ProcessParameterInfo processParameterInfo = GetParameterInfo(processUId, path);
				parametersInfo[path] = processParameterInfo;
			}
			return parametersInfo;
		}

		/// <inheritdoc />
		public void SetParameterValue(Guid processUId, string parameterPath, int value) {
			// Each typed overload below passes its matching storage to the generic core, which
			// validates, stores the value and records the path.
			SetParameterValue(processUId, parameterPath, value, _intValueStorage);
		}

		/// <inheritdoc />
		public void SetParameterValue(Guid processUId, string parameterPath, Guid value) {
			SetParameterValue(processUId, parameterPath, value, _guidValueStorage);
		}

		/// <inheritdoc />
		public void SetParameterValue(Guid processUId, string parameterPath, decimal value) {
			SetParameterValue(processUId, parameterPath, value, _decimalValueStorage);
		}

		/// <inheritdoc />
		public void SetParameterValue(Guid processUId, string parameterPath, string value) {
			SetParameterValue(processUId, parameterPath, value, _stringValueStorage);
		}

		/// <inheritdoc />
		public void SetParameterValue(Guid processUId, string parameterPath, Enum value) {
			SetParameterValue(processUId, parameterPath, value, _enumValueStorage);
		}

		/// <inheritdoc />
		public void SetParameterValue(Guid processUId, string parameterPath, DateTime value) {
			SetParameterValue(processUId, parameterPath, value, _dateTimeValueStorage);
		}

		/// <inheritdoc />
		public void SetParameterValue(Guid processUId, string parameterPath, bool value) {
			SetParameterValue(processUId, parameterPath, value, _boolValueStorage);
		}

		/// <inheritdoc />
		public void SetParameterValue(Guid processUId, string parameterPath, double value) {
			SetParameterValue(processUId, parameterPath, value, _doubleValueStorage);
		}

		/// <inheritdoc />
		public void SetParameterValue(Guid processUId, string parameterPath, LocalizableString localizableString) {
			// LocalizableString values go to their own storage, serialized to JSON by
			// UpdateLocalizableStringValue, and the path is recorded.
			SetLocalizableStringValue(processUId, parameterPath, localizableString, true);
		}

		/// <inheritdoc />
		public void SetParameterValue(Guid processUId, string parameterPath, ISerializableObject value) {
			SetParameterValue(processUId, parameterPath, value, true);
		}

		/// <inheritdoc />
		public void SetParameterValue<T>(Guid processUId, string parameterPath, T value) {
			// Dispatch by static type: object defers to runtime overload resolution through
			// dynamic; ISerializableObject, LocalizableString and any enum (for example DayOfWeek,
			// boxed to Enum) use their dedicated overloads; other types need an exact storage, so
			// int works and long throws NotSupportedException.
			Type type = typeof(T);
			if (type == typeof(object)) {
				SetParameterValue(processUId, parameterPath, (dynamic) value);
				return;
			}
			if (typeof(ISerializableObject).IsAssignableFrom(type)) {
				SetParameterValue(processUId, parameterPath, (ISerializableObject) (object) value);
				return;
			}
			if (type == typeof(LocalizableString)) {
				SetParameterValue(processUId, parameterPath, (LocalizableString) (object) value);
				return;
			}
			if (type.IsEnum) {
				SetParameterValue(processUId, parameterPath, (Enum) (object) value);
				return;
			}
			if (SetValue(processUId, parameterPath, value, type, true)) {
				return;
			}
			throw new NotSupportedException(type.Name);
		}

		/// <inheritdoc />
		public bool TryGetParameterValue(Guid processUId, string parameterPath, out string value) {
			// Uses CastToStringValue, so a parameter stored as a LocalizableString or its
			// serialized JSON reads back as plain text.
			VerifyArguments(processUId, parameterPath);
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, parameterPath);
			string transformedKey = TransformKey(processUId);
			return _stringValueStorage.TryGetOrInitValue(absoluteKey, transformedKey, out value, CastToStringValue);
		}

		/// <inheritdoc />
		public bool TryGetParameterValue(Guid processUId, string parameterPath, out Guid value) {
			return TryGetParameterValue(processUId, parameterPath, out value, _guidValueStorage);
		}

		/// <inheritdoc />
		public bool TryGetParameterValue(Guid processUId, string parameterPath, out int value) {
			return TryGetParameterValue(processUId, parameterPath, out value, _intValueStorage);
		}

		/// <inheritdoc />
		public bool TryGetParameterValue(Guid processUId, string parameterPath, out decimal value) {
			// Goes straight to the decimal storage with CastToDecimalValue, so a stored double or
			// string is converted on read.
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, parameterPath);
			string transformKey = TransformKey(processUId);
			return _decimalValueStorage.TryGetOrInitValue(absoluteKey, transformKey, out value,
				CastToDecimalValue);
		}

		/// <inheritdoc />
		public bool TryGetParameterValue(Guid processUId, string parameterPath, out double value) {
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, parameterPath);
			string transformKey = TransformKey(processUId);
			return _doubleValueStorage.TryGetOrInitValue(absoluteKey, transformKey, out value, CastToDoubleValue);
		}

		/// <inheritdoc />
		public bool TryGetParameterValue(Guid processUId, string parameterPath, out Enum value) {
			return TryGetParameterValue(processUId, parameterPath, out value, _enumValueStorage);
		}

		/// <inheritdoc />
		public bool TryGetParameterValue(Guid processUId, string parameterPath, out DateTime value) {
			return TryGetParameterValue(processUId, parameterPath, out value, _dateTimeValueStorage);
		}

		/// <inheritdoc />
		public bool TryGetParameterValue(Guid processUId, string parameterPath, out bool value) {
			return TryGetParameterValue(processUId, parameterPath, out value, _boolValueStorage);
		}

		/// <inheritdoc />
		public bool TryGetParameterValue(Guid processUId, string parameterPath, out LocalizableString value) {
			// Uses CastToLocalizableStringValue, so a parameter stored as plain text reads back
			// wrapped in a LocalizableString.
			VerifyArguments(processUId, parameterPath);
			string absoluteKey = GetAbsoluteProcessParameterKey(processUId, parameterPath);
			string transformedKey = TransformKey(processUId);
			return _localizableStringStorage.TryGetOrInitValue(absoluteKey, transformedKey, out value,
				CastToLocalizableStringValue);
		}

		/// <inheritdoc />
		public object FindParameterValue(Guid processUId, string parameterPath) {
			// Returns the raw stored value, or null when absent, without consulting the path set.
			VerifyArguments(processUId, parameterPath);
			return FindValue(processUId, parameterPath);
		}

		/// <inheritdoc />
		public object GetParameterValue(Guid processUId, string parameterPath) {
			// Unlike FindParameterValue, this first requires the path to be in the recorded path
			// set and throws otherwise, even if a value is stored under the key.
			VerifyArguments(processUId, parameterPath);
			if (!ContainsParameterKey(processUId, parameterPath)) {
				ThrowItemNotFoundException(processUId, parameterPath);
			}
			return FindValue(processUId, parameterPath);
		}

		/// <inheritdoc />
		public void RemoveParameterValues(Guid processUId) {
			// Only paths recorded in the path set are removed, since the value keys are derived
			// from them.
			HashSet<string> parameterPaths = GetProcessParameterPathes(processUId);
			RemoveParameterValues(processUId, parameterPaths);
		}

		/// <inheritdoc />
		public bool ContainsParameterPath(Guid processUId, string parameterPath) {
			VerifyArguments(processUId, parameterPath);
			return ContainsParameterKey(processUId, parameterPath);
		}

		/// <summary>
		/// When T is object, the value's exact runtime type picks a precompiled setter (a boxed int
		/// runs InternalSetValue&lt;int&gt;), avoiding dynamic dispatch. Null values and unmapped
		/// runtime types fall through to InternalSetValue&lt;T&gt;. The path set is not updated in
		/// either case.
		/// </summary>
		void IInternalProcessParameterStore.InternalSetParameterValue<T>(Guid processUId, string parameterPath, T value) {
			if (typeof(T) == typeof(object)) {
				object obj = value;
				if (obj != null) {
					Type type = value.GetType();
					if (_dynamicTypeValueSetter.TryGetValue(type, out var dynamicSetter)) {
						dynamicSetter.Value(this, processUId, parameterPath, obj);
						return;
					}
				}
			}
			InternalSetValue(processUId, parameterPath, value);
		}

		/// <summary>
		/// Lets callers write the complete path set once after a batch of internal sets that
		/// skipped it.
		/// </summary>
		void IInternalProcessParameterStore.SetProcessParameterPaths(Guid processUId, HashSet<string> parameterPaths) {
			SetProcessParameterPaths(processUId, parameterPaths);
		}

		/// <summary>
		/// Saves the info without touching the info path set; callers write that set through
		/// SetParameterInfoPaths.
		/// </summary>
		void IInternalProcessParameterStore.InternalSaveParameterInfo(Guid processUId, string parameterPath,
				ProcessParameterInfo parameterInfo) {
			SaveParameterInfo(processUId, parameterPath, parameterInfo, false);
		}

		void IInternalProcessParameterStore.SetParameterInfoPaths(Guid processUId, HashSet<string> parameterInfoPaths) {
			SetParameterInfoPaths(processUId, parameterInfoPaths);
		}

		/// <summary>
		/// Merges cloned stored infos with cloned infos from the flow schema's ParametersMapInfo,
		/// and stored entries win on a key clash: stored "A" plus schema "A" and "B" yields stored
		/// A and schema B. The feature flag selects this class's fallback chain or the schema's own
		/// ForceGetFlowSchema.
		/// </summary>
		Dictionary<string, ProcessParameterInfo> IInternalProcessParameterStore.GetParametersInfo(Guid processUId,
			BaseProcessSchema schema) {
			var result = new Dictionary<string, ProcessParameterInfo>();
			GetParametersMapInfo(processUId).ForEach(item => {
				ProcessParameterInfo parameterInfo = item.Value.Clone();
				result.Add(item.Key, parameterInfo);
			});
			// A schema that does not save its flow schema (a campaign) generates it, as its process does.
			var processParametersMapInfo = (GlobalAppSettings.FeatureUseForceGenerateFlowSchema
				? ForceGetFlowSchema(schema) : schema.ForceGetFlowSchema(Guid.Empty, false)).ParametersMapInfo;
			if (processParametersMapInfo == null) {
				return result;
			}
			processParametersMapInfo.ForEach(item => {
				if (result.ContainsKey(item.Key)) {
					return;
				}
				ProcessParameterInfo parameterInfo = item.Value.Clone();
				result.Add(item.Key, parameterInfo);
			});
			return result;
		}

		void IInternalProcessParameterStore.RemoveParameterValues(Guid processUId, IEnumerable<string> parameterPaths) {
			RemoveParameterValues(processUId, parameterPaths);
		}

		#endregion

		/// <summary>
		/// Signature of the compiled per-type setters; the service is an explicit first argument,
		/// so one delegate serves any instance.
		/// </summary>
		private delegate void DynamicValueSetter(FlowEngineStateService stateService, Guid processUId,
			string parameterPath, object parameterValue);

		/// <summary>
		/// Metric reported when a flow schema cannot be found; it carries the schema name, id and
		/// uId as field values under the name missing_flow_schema.
		/// </summary>
		private class MissingFlowSchemaMetric : IMetric
		{
			/// <summary>
			/// Static and empty, so every instance returns the same tag dictionary and the metric
			/// has no tags.
			/// </summary>
			private static readonly Dictionary<string, object> _tags = new Dictionary<string, object>();
			
			private readonly Dictionary<string, object> _fieldValues;

			public MissingFlowSchemaMetric(string schemaName, Guid schemaId, Guid schemaUId)
			{
				_fieldValues = new Dictionary<string, object>
				{
					{"name", schemaName},
					{"id", schemaId},
					{"uId", schemaUId}
				};
			}

			public string Name => "missing_flow_schema";
			
			public IDictionary<string, object> GetFieldValues()
			{
				return _fieldValues;
			}

			public IDictionary<string, object> GetTags()
			{
				return _tags;
			}
		}
		
	}

	#endregion
}
