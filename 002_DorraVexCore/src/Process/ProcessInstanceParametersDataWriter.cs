/*
 * Receives DataWriter calls and stores each named value as a process parameter, turning names into
 * parameter paths. Outside a composite, a name is matched against the schema parameter list. It
 * then becomes a process-level path or an element-scoped path, depending on the constructor used.
 * Between WriteStartObject and WriteFinishObject, names resolve through the current composite's
 * SubParameterMetaPathSet instead, and a stack keeps the enclosing composites, so start and finish
 * calls must pair. A value is written only when settings do not skip it as a default and its path
 * is mapped in the store or ForceWrite is set. Otherwise it is dropped silently.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;

	#endregion

	internal class ProcessInstanceParametersDataWriter : DataWriter, IProcessInstanceParametersDataWriter
	{
		private readonly ProcessParametersDataWriterSettings _settings;
		private readonly Func<Guid, string> _getProcessParameterPath;
		/// <summary>
		/// Holds the enclosing (path, info) pairs. WriteStartObject pushes a pair and
		/// WriteFinishObject pops one.
		/// </summary>
		private readonly Stack<Tuple<string, ProcessParameterInfo>> _compositeObjectStack = new Stack<Tuple<string, ProcessParameterInfo>>();

		private bool _isDisposed;
		/// <summary>
		/// Null means names resolve against the schema parameters, and non-null means they resolve
		/// as sub-parameters of this composite.
		/// </summary>
		private ProcessParameterInfo _compositeParameterInfo;
		private string _compositeParameterPath;
		private IEnumerable<ProcessSchemaParameter> _schemaParameters;

		private readonly IDateTimeProvider _dateTimeProvider;
		private readonly IProcessInstanceParameterStore _parameterStore;
		private readonly Guid _schemaElementUId;

		#region Constructors: Internal

		internal ProcessInstanceParametersDataWriter(ProcessParametersDataWriterSettings settings,
			IEnumerable<ProcessSchemaParameter> schemaParameters, IProcessInstanceParameterStore parameterStore) {
			ValidateUtilities.CheckArgumentNull(settings, "settings");
			ValidateUtilities.CheckArgumentNull(schemaParameters, "schemaElementParameters");
			ValidateUtilities.CheckArgumentNull(parameterStore, "processParameterStore");
			_settings = settings;
			_schemaParameters = schemaParameters;
			_parameterStore = parameterStore;
			// The one-argument overload gives process-level paths. The element-scoped constructor
			// replaces this delegate.
			_getProcessParameterPath = FlowSchemaGeneratorUtilities.GetProcessParameterPath;
		}

		internal ProcessInstanceParametersDataWriter(ProcessParametersDataWriterSettings settings,
			Guid schemaElementUId, IEnumerable<ProcessSchemaParameter> schemaElementParameters,
			IProcessInstanceParameterStore processParameterStore, IDateTimeProvider dateTimeProvider) : this(settings,
			schemaElementUId, schemaElementParameters, processParameterStore) {
			// Used only to turn a TimeSpan into a DateTime. When it is null, the shared
			// DateTimeProvider.Instance is used.
			_dateTimeProvider = dateTimeProvider;
		}

		internal ProcessInstanceParametersDataWriter(ParametersWriterOptions options) :
			this(options.DataWriterSettings, options.SchemaElementUId, options.Parameters, options.ParameterStore,
				options.DateTimeProvider) { }

		#endregion

		#region Constructors: Public

		public ProcessInstanceParametersDataWriter(ProcessParametersDataWriterSettings settings,
			Guid schemaElementUId, IEnumerable<ProcessSchemaParameter> schemaElementParameters,
			IProcessInstanceParameterStore processParameterStore) : this(settings, schemaElementParameters, processParameterStore) {
			// An empty element id is rejected, because paths would otherwise not be
			// element-scoped.
			ValidateUtilities.CheckArgumentEmpty(schemaElementUId, "schemaElementUId");
			_schemaElementUId = schemaElementUId;
			_getProcessParameterPath = parameterUId => {
				return FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameterUId, _schemaElementUId);
			};
		}

		#endregion

		private IDateTimeProvider DateTimeProvider => _dateTimeProvider ?? Core.DateTimeProvider.Instance;

		protected IProcessInstanceParameterStore ParameterStore => _parameterStore;

		internal Guid SchemaElementUId => _schemaElementUId;

		private string GetProcessParameterPath(Guid parameterUId) => _getProcessParameterPath(parameterUId);

		private bool TryGetProcessParameterPath(string parameterName, out string parameterPath) {
			if (_compositeParameterInfo != null) {
				return TryGetSubParameterPath(parameterName, out parameterPath);
			}
			ProcessSchemaParameter processSchemaParameter = FindProcessSchemaParameter(parameterName);
			if (processSchemaParameter == null) {
				parameterPath = null;
				return false;
			}
			parameterPath = GetProcessParameterPath(processSchemaParameter.UId);
			return true;
		}

		/// <summary>
		/// A missing set or a missing name gives false. For example, a composite at path P whose
		/// set maps "Name" to meta path M gives GetProcessParameterPath(P, M).
		/// </summary>
		private bool TryGetSubParameterPath(string parameterName, out string parameterPath) {
			if (_compositeParameterInfo.SubParameterMetaPathSet == null ||
				!_compositeParameterInfo.SubParameterMetaPathSet.ContainsKey(parameterName)) {
				parameterPath = null;
				return false;
			}
			string parameterMetaPath = _compositeParameterInfo.SubParameterMetaPathSet[parameterName];
			parameterPath =
				FlowSchemaGeneratorUtilities.GetProcessParameterPath(_compositeParameterPath, parameterMetaPath);
			return true;
		}

		private void TrySetParameterValue<T>(string name, Action<string, T> setValue, T value) {
			if (TryGetProcessParameterPath(name, out string parameterPath)) {
				// ForceWrite lets a value be written to a path that has no mapping info yet.
				if (_settings.ForceWrite || _parameterStore.GetContainsMapPath(parameterPath)) {
					setValue(parameterPath, value);
				}
			}
		}

		private void WriteValue(string name, ISerializableObject value, ISerializableObject defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			// The store's generic SetParameterValue sends this value through the collection store
			// as bytes.
			TrySetParameterValue<ISerializableObject>(name, _parameterStore.SetParameterValue, value);
		}

		protected virtual ProcessSchemaParameter FindProcessSchemaParameter(string name) {
			// Matches the exact name, and the first parameter wins. Subclasses can override the
			// lookup.
			return _schemaParameters.FirstOrDefault(item => item.Name == name);
		}

		protected override void Dispose(bool disposing) {
			if (!_isDisposed & disposing) {
				// Once Close has run, the parameter list is gone, so the writer must not be used
				// for further top-level writes.
				_schemaParameters = null;
				_isDisposed = true;
			}
		}

		internal bool ShouldSkipCopyingCurrentValue(string parameterName) {
			// A null, empty or whitespace name means there is nothing to copy.
			return StringUtilities.IsNullOrWhiteSpace(parameterName);
		}

		/// <summary>
		/// Dispatches on the exact type and unboxes value and defValue to it. A mismatched value
		/// throws InvalidCastException, which the public four-argument WriteValue turns into
		/// InvalidTypeCastException. Only typeof(Enum) itself matches the Enum branch. Types that
		/// reach the end are logged at debug level and not written.
		/// </summary>
		internal virtual void WriteTypedValue(string name, Type type, object value, object defValue) {
			if (type == typeof(string)) {
				WriteValue(name, (string)value, (string)defValue);
				return;
			}
			if (type == typeof(Guid)) {
				WriteValue(name, (Guid)value, (Guid)defValue);
				return;
			}
			if (type == typeof(int)) {
				WriteValue(name, (int)value, (int)defValue);
				return;
			}
			if (type == typeof(decimal)) {
				WriteValue(name, (decimal)value, (decimal)defValue);
				return;
			}
			if (type == typeof(double)) {
				WriteValue(name, (double)value, (double)defValue);
				return;
			}
			if (type == typeof(Enum)) {
				WriteValue(name, (Enum)value, (Enum)defValue);
				return;
			}
			if (type == typeof(DateTime)) {
				// A DateTime parameter also accepts a TimeSpan, which the provider converts before
				// the default check.
				var serializableValue = (value is TimeSpan v) ? DateTimeProvider.ToDateTime(v) : (DateTime)value;
				WriteValue(name, serializableValue, (DateTime)defValue);
				return;
			}
			if (type == typeof(bool)) {
				WriteValue(name, (bool)value, (bool)defValue);
				return;
			}
			if (type == typeof(LocalizableString)) {
				WriteValue(name, (LocalizableString)value, (LocalizableString)defValue);
				return;
			}
			if (typeof(ISerializableObject).IsAssignableFrom(type)) {
				WriteValue(name, (ISerializableObject)value, (ISerializableObject)defValue);
				return;
			}
			CommonProcessUtilities.ProcessLog.DebugFormat(
				(string)new LocalizableString("DorraVex.Core", "ProcessParametersDataWriter.Warning.TypeNotSupported"),
				type.Name, name);
		}

		/// <summary>
		/// Takes the schema parameter directly, so it skips name lookup and any composite context.
		/// The mapping check and ForceWrite still apply.
		/// </summary>
		protected internal void WriteValue<T>(ProcessSchemaParameter parameter, T value, T defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			string parameterPath = GetProcessParameterPath(parameter.UId);
			if (!_settings.ForceWrite && !_parameterStore.GetContainsMapPath(parameterPath)) {
				return;
			}
			_parameterStore.SetParameterValue(parameterPath, value);
		}

		#region Methods: Public

		public override void Close() => Dispose(true);
		
		#region Methods: Public Write

		/// <summary>
		/// Each typed overload follows the same order: a default check from settings, then path
		/// resolution, then the mapping or ForceWrite check. Any failure simply writes nothing.
		/// </summary>
		public override void WriteValue(string name, string value, string defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			TrySetParameterValue<string>(name, _parameterStore.SetParameterValue, value);
		}

		public override void WriteValue(string name, Guid value, Guid defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			TrySetParameterValue<Guid>(name, _parameterStore.SetParameterValue, value);
		}

		public override void WriteValue(string name, int value, int defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			TrySetParameterValue<int>(name, _parameterStore.SetParameterValue, value);
		}

		public override void WriteValue(string name, decimal value, decimal defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			TrySetParameterValue<decimal>(name, _parameterStore.SetParameterValue, value);
		}

		public override void WriteValue(string name, double value, double defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			TrySetParameterValue<double>(name, _parameterStore.SetParameterValue, value);
		}

		public override void WriteValue(string name, Enum value, Enum defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			TrySetParameterValue<Enum>(name, _parameterStore.SetParameterValue, value);
		}

		public override void WriteValue(string name, DateTime value, DateTime defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			TrySetParameterValue<DateTime>(name, _parameterStore.SetParameterValue, value);
		}

		public override void WriteValue(string name, bool value, bool defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			TrySetParameterValue<bool>(name, _parameterStore.SetParameterValue, value);
		}

		public override void WriteValue(string name, LocalizableString value, LocalizableString defValue) {
			if (_settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			TrySetParameterValue<LocalizableString>(name, _parameterStore.SetParameterValue, value);
		}

		public override void WriteValue(string name, Type valueType, object value, object defValue) {
			ValidateUtilities.CheckArgumentNullOrEmpty(name, "name");
			ValidateUtilities.CheckArgumentNull(valueType, "valueType");
			// Nulls become the type's default so the unboxing casts in WriteTypedValue succeed.
			// For example, an int with a null value is written as 0, or skipped if settings skip
			// defaults.
			object readValue = value ?? ReflectionUtilities.GetDefValue(valueType);
			object readDefValue = defValue ?? ReflectionUtilities.GetDefValue(valueType);
			try {
				WriteTypedValue(name, valueType, readValue, readDefValue);
			} catch (InvalidCastException) {
				throw new InvalidTypeCastException(name, valueType);
			}
		}

		public override void WriteValue(string name, System.IO.Stream value) {
			throw new NotSupportedException();
		}

		public override void WriteValue(string name, DataConverter converter, object value, object defValue) {
			throw new NotSupportedException();
		}

		public override void WriteValue(params object[] values) {
			throw new NotSupportedException();
		}

		#endregion

		#region Methods: Public Composite Write

		public override void WriteSerializableObjectValue(string name, object value, object defValue) { }

		public override void WriteStartObject() { }

		/// <summary>
		/// Starts a composite object only if its path resolves and is mapped. ForceWrite is not
		/// honoured here. An object that does not start leaves the current composite as it is and
		/// saves it, so its WriteFinishObject restores it.
		/// </summary>
		public override void WriteStartObject(string name) {
			if (!TryGetProcessParameterPath(name, out string parameterPath) ||
				!_parameterStore.GetContainsMapPath(parameterPath)) {
				_compositeObjectStack.Push(new Tuple<string, ProcessParameterInfo>(_compositeParameterPath,
					_compositeParameterInfo));
				return;
			}
			// A top-level start pushes nothing. For example, start A (mapped), then start B pushes
			// A, finish pops back to A, and the last finish finds the stack empty and leaves the
			// composite.
			if (_compositeParameterInfo != null) {
				_compositeObjectStack.Push(new Tuple<string, ProcessParameterInfo>(_compositeParameterPath,
					_compositeParameterInfo));
			}
			// The mapping check above uses the same info dictionary, so this indexer finds the
			// key.
			_compositeParameterInfo = _parameterStore.GetParameterInfo(parameterPath);
			_compositeParameterPath = parameterPath;
		}

		public override void WriteFinishObject() {
			if (_compositeObjectStack.Count > 0) {
				var oldCompositeObject = _compositeObjectStack.Pop();
				_compositeParameterPath = oldCompositeObject.Item1;
				_compositeParameterInfo = oldCompositeObject.Item2;
				return;
			}
			// Leaving a composite resets the path to an empty string, and the null info switches
			// name resolution back to schema parameters.
			_compositeParameterPath = string.Empty;
			_compositeParameterInfo = null;
		}

		public override void WriteStartCollection(string name) { }

		public override void WriteFinishCollection() { }

		#endregion

		public void CopyCurrentValue(IProcessParametersDataReader reader) {
			string parameterName = reader.CurrentName;
			if (ShouldSkipCopyingCurrentValue(parameterName)) {
				return;
			}
			if (TryGetProcessParameterPath(parameterName, out string parameterPath)) {
				// The reader's value is read only when the write would be allowed. The default is
				// passed as null, so it becomes the type's default in WriteValue.
				if (_settings.ForceWrite || _parameterStore.GetContainsMapPath(parameterPath)) {
					(object value, DataValueType type) = reader.ReadValue();
					WriteValue(parameterName, type.ValueType, value, null);
				}
			}
		}

		#endregion
	}
}
