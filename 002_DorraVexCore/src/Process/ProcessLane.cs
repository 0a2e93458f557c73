/*
 * Serializes the user contexts held by a process lane into a JSON fragment, optionally merged with
 * the contexts of lanes on the owning process chain. Contexts are keyed by client unit schema UId.
 * Each entry is a list of (property name, data value type UId, delegate) tuples. The delegates are
 * invoked only at serialization time, so the output reflects values at that moment.
 * AppliedParentUserContexts builds and caches the merged map. InternalGetUserContextData turns
 * each property into JSON, using InvokeFunc to call its delegate and AppendJsonProperty to format
 * the result.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;

	public class ProcessLane
	{

		#region Constructors: Public

		/// <summary>
		/// Leaves UserConnection null. InternalGetUserContextData reads UserConnection as soon as
		/// there is at least one context to write.
		/// </summary>
		public ProcessLane() {
		}

		/// <summary>
		/// Экземпляр класса <see cref="DorraVex.Core.Process.ProcessLane"/>.
		/// </summary>
		/// <param name="userConnection">Подключение к базе данных.</param>
		public ProcessLane(UserConnection userConnection) {
			UserConnection = userConnection;
		}

		#endregion

		#region Properties: Private
		/// <summary>
		/// Set once the parent contexts have been merged into the cache, so the owner chain is
		/// walked at most once per lane.
		/// </summary>
		private bool IsAppliedParentUserContexts { get; set; }

		private Dictionary<Guid, List<Tuple<string, Guid, object>>> _appliedParentUserContexts;
		/// <summary>
		/// On first read, the cache starts as a copy of ProcessUserContexts. Contexts added to
		/// ProcessUserContexts after that first read do not appear in the cache.
		/// </summary>
		private Dictionary<Guid, List<Tuple<string, Guid, object>>> AppliedParentUserContexts {
			get {
				if (_appliedParentUserContexts == null) {
					_appliedParentUserContexts = new Dictionary<Guid, List<Tuple<string, Guid, object>>>();
					// Only the dictionary is new; each value is the same List instance that
					// ProcessUserContexts holds.
					foreach (KeyValuePair<Guid, List<Tuple<string, Guid, object>>> userContext in ProcessUserContexts) {
						_appliedParentUserContexts.Add(userContext.Key, userContext.Value);
					}
				}
				if (IsAppliedParentUserContexts) {
					return _appliedParentUserContexts;
				}
				// The merge flag is set only when merging actually runs. If
				// IsUsedParentUserContexts is false on the first read and set true later, the next
				// read merges the parents into the existing cache.
				if (IsUsedParentUserContexts) {
					ApplyParentProcessUserContexts(_appliedParentUserContexts);
					IsAppliedParentUserContexts = true;
				}
				return _appliedParentUserContexts;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Picks the Func&lt;T&gt; cast from the TypeCode of the declared value type and returns
		/// the boxed result. A delegate whose return type differs from the declared type fails the
		/// cast. Type codes with no case, such as unsigned integers, reach the
		/// NotSupportedException.
		/// </summary>
		private object InvokeFunc(DataValueType dataValueType, object funcDelegate) {
			Type valueType = dataValueType.ValueType;
			switch (Type.GetTypeCode(valueType)) {
				case TypeCode.Boolean:
					return ((Func<bool>)funcDelegate)();
				case TypeCode.Byte:
					return ((Func<byte>)funcDelegate)();
				case TypeCode.Char:
					return ((Func<char>)funcDelegate)();
				case TypeCode.DateTime:
					return ((Func<DateTime>)funcDelegate)();
				case TypeCode.Decimal:
					return ((Func<decimal>)funcDelegate)();
				case TypeCode.Double:
					return ((Func<double>)funcDelegate)();
				case TypeCode.Int16:
					return ((Func<short>)funcDelegate)();
				case TypeCode.Int32:
					return ((Func<int>)funcDelegate)();
				case TypeCode.Int64:
					return ((Func<long>)funcDelegate)();
				case TypeCode.Single:
					return ((Func<float>)funcDelegate)();
				case TypeCode.String:
					return ((Func<string>)funcDelegate)();
				// Guid has TypeCode.Object, so it is matched by its exact type; any other object
				// type falls through to the exception.
				case TypeCode.Object:
					if (valueType == typeof(Guid)) {
						return ((Func<Guid>)funcDelegate)();
					}
					break;
			}
			throw new NotSupportedException(valueType.ToString());
		}

		/// <summary>
		/// Writes one "name":value pair. The ref flag carries state between calls: it starts false,
		/// the first call only sets it, and every later call writes a leading comma first.
		/// </summary>
		private void AppendJsonProperty(StringBuilder sb, string name, DataValueType dataValueType, object value, ref bool isNotFirstProperty) {
			if (isNotFirstProperty) {
				sb.Append(",");
			} else {
				isNotFirstProperty = true;
			}
			sb.Append("\"");
			sb.Append(name);
			sb.Append("\":");
			if (value == null) {
				sb.Append("null");
				return;
			}
			Type valueType = dataValueType.ValueType;
			if (valueType == typeof(string)) {
				// Strings are written through ServiceStackTextHelper.Serialize rather than
				// appended raw.
				sb.Append(ServiceStackTextHelper.Serialize(value));
				return;
			}
			if (valueType == typeof(DateTime)) {
				DateTime dateTime = (DateTime)value;
				// DateTime.MinValue is treated as no value and written as null.
				if (dateTime == DateTime.MinValue) {
					sb.Append("null");
					return;
				}
				// Only the Kind changes; the ticks stay the same before the value is serialized
				// with TimeZoneInfo.Utc.
				if (dateTime.Kind == DateTimeKind.Local) {
					value = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
				}
				DateTimeValueKind kind = ((DateTimeDataValueType)dataValueType).Kind;
				value = DateTimeDataValueType.Serialize(value, TimeZoneInfo.Utc);
				// Dates are written as an object rather than a bare value. The dataValueType field
				// is 8 for Date kind, 9 for Time kind and 7 otherwise.
				string dataValueTypeInstanceName = "7";
				if (kind == DateTimeValueKind.Date) {
					dataValueTypeInstanceName = "8";
				} else if (kind == DateTimeValueKind.Time) {
					dataValueTypeInstanceName = "9";
				}
				sb.Append(string.Format(@"{{""dataValueType"":{0}, ""value"":""{1}""}}", dataValueTypeInstanceName, value));
				return;
			}
			if (valueType == typeof(bool)) {
				sb.Append(Convert.ToBoolean(value) ? "true" : "false");
				return;
			}
			// Lookups are cast to Guid. An empty Guid becomes null; any other is appended through
			// Guid.ToString in its hyphenated form, inside quotes.
			if (dataValueType.IsLookup || valueType == typeof(Guid)) {
				if (((Guid)value).IsEmpty()) {
					sb.Append("null");
					return;
				}
				sb.Append("\"");
				sb.Append(value);
				sb.Append("\"");
				return;
			}
			// Other types, including numbers, are written with the invariant culture, so decimals
			// always use a dot.
			sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Adds only keys the child map lacks, so a key already present keeps the child's list and
		/// the parent's list is ignored.
		/// </summary>
		private void Apply(Dictionary<Guid, List<Tuple<string, Guid, object>>> childUserContexts, Dictionary<Guid, List<Tuple<string, Guid, object>>> parentUserContexts) {
			foreach (KeyValuePair<Guid, List<Tuple<string, Guid, object>>> userContext in parentUserContexts) {
				if (!childUserContexts.ContainsKey(userContext.Key)) {
					childUserContexts.Add(userContext.Key, userContext.Value);
				}
			}
		}

		/// <summary>
		/// Starts at Owner and climbs through each Owner in turn. Because Apply never overwrites,
		/// the nearest lane's context wins. Processes without a lane are skipped, and the walk
		/// continues past them.
		/// </summary>
		private void ApplyParentProcessUserContexts(Dictionary<Guid, List<Tuple<string, Guid, object>>> userContexts) {
			Process process = Owner;
			do {
				ProcessLane processLane = process.ProcessLane;
				if (processLane != null) {
					if (processLane.ProcessUserContexts.Count > 0) {
						Apply(userContexts, processLane.ProcessUserContexts);
					}
					// Stops at the first ancestor lane that does not itself use its parent
					// contexts; that lane's own contexts have already been applied.
					if (!processLane.IsUsedParentUserContexts) {
						break;
					}
				}
				process = process.Owner;
			} while (process != null);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Returns comma-separated "SchemaName":{...} pairs with no outer braces, or an empty
		/// string when there are no contexts. For example, schema A with int property x returning 5
		/// and schema B with no properties give "A":{"x":5},"B":{}.
		/// </summary>
		internal virtual string InternalGetUserContextData() {
			Dictionary<Guid, List<Tuple<string, Guid, object>>> appliedParentUserContexts = AppliedParentUserContexts;
			if (appliedParentUserContexts.Count == 0) {
				return string.Empty;
			}
			ClientUnitSchemaManager clientUnitSchemaManager = UserConnection.ClientUnitSchemaManager;
			var sb = new StringBuilder();
			var isFirstOut = false;
			DataValueTypeManager dataValueTypeManager = UserConnection.DataValueTypeManager;
			foreach (KeyValuePair<Guid, List<Tuple<string, Guid, object>>> userContext in appliedParentUserContexts) {
				// Contexts whose schema UId is not found are skipped entirely, with no comma
				// written for them.
				ClientUnitSchema schema = clientUnitSchemaManager.FindInstanceByUId(userContext.Key);
				if (schema != null) {
					if (isFirstOut) {
						sb.Append(",");
					} else {
						isFirstOut = true;
					}
					sb.Append("\"");
					sb.Append(schema.Name);
					sb.Append("\":");
					sb.Append("{");
					var isFirstInner = false;
					foreach (Tuple<string, Guid, object> property in userContext.Value) {
						// Item2 is resolved to a DataValueType, which drives both the delegate
						// cast in InvokeFunc and the JSON formatting in AppendJsonProperty.
						DataValueType dataValueType = dataValueTypeManager.GetInstanceByUId(property.Item2);
						object value = InvokeFunc(dataValueType, property.Item3);
						AppendJsonProperty(sb, property.Item1, dataValueType, value, ref isFirstInner);
					}
					sb.Append("}");
				}
			}
			return sb.ToString();
		}

		#endregion

		#region Methods: Public

		public string GetUserContextData() {
			return InternalGetUserContextData();
		}

		#endregion

		/// <summary>
		/// Created on the first read of ProcessUserContexts, so that property never returns null.
		/// </summary>
		private Dictionary<Guid, List<Tuple<string, Guid, object>>> _processUserContexts;

		#region Properties: Public

		/// <summary>
		/// Подключение к базе данных.
		/// </summary>
		public UserConnection UserConnection {
			get;
			set;
		}

		/// <summary>
		/// Родительский процесс.
		/// </summary>
		public Process Owner {
			get;
			set;
		}

		/// <summary>
		/// Использует контекст приложения родительского процесса.
		/// </summary>
		public bool IsUsedParentUserContexts {
			get;
			set;
		}

		/// <summary>
		/// Контекст пользователя.
		/// </summary>
		public Dictionary<Guid, List<Tuple<string, Guid, object>>> ProcessUserContexts => _processUserContexts ?? (_processUserContexts = new Dictionary<Guid, List<Tuple<string, Guid, object>>>());

		#endregion

	}
}
