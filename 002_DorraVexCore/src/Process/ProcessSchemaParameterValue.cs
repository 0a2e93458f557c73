/*
 * Holds a process parameter's value and where it comes from (Source). The value is stored either
 * as a localizable string or as a raw MetaDataValue string, depending on whether it is a formula,
 * a complex localizable collection or a plain text type. The type, its UId and the reference
 * schema are taken lazily from the owning ProcessSchemaParameter when they are not set directly.
 * The value travels three ways: binary serialization through GetObjectData and the private
 * constructor, metadata through WriteMetaData and ReadMetaData keyed by short codes, and copying
 * through the copy constructor and Clone.
 */
namespace DorraVex.Core.Process {
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
	using System.Security;
	using DorraVex.Common;
	using Newtonsoft.Json;

	/// <summary>
	/// Предоставляет доступ к значению параметра процесса.
	/// </summary>
	[Serializable]
	[JsonObject]
	[DesignModeClass(ResourceManager = "DorraVex.Core")]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeProperty(Name = "Source", Position = 1, MetaPropertyName = "GS1", Group = "General")]
	[DesignModeProperty(Name = "Value", Position = 2, MetaPropertyName = "GS2", Group = "General")]
	[DesignModeProperty(Name = "DisplayValue", Position = 3, Group = "General")]
	[DesignModeProperty(Name = "MetaPath", MetaPropertyName = "GS4")]
	[DesignModeProperty(Name = "ModifiedInSchemaUId", MetaPropertyName = "GS5", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "DefValueForExistingProcess", MetaPropertyName = "GS8",
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "DefValueForDcm", MetaPropertyName = "GS9", UsageType = DesignModeUsageType.None)]
	[DebuggerDisplay("Source = \"{Source}\" Display = {DisplayValue} Value = {Value}")]
	public class ProcessSchemaParameterValue : ICloneable, ISerializable, IMetaDataSerializable {

		/// <summary>
		/// Not serialized, so after binary deserialization it is null until the internal
		/// ProcessParameter setter assigns it; until then the type and reference schema come only
		/// from the stored fields.
		/// </summary>
		[NonSerialized] private ProcessSchemaParameter _processParameter;
		private ProcessSchemaParameterValueSource _source;
		[NonSerialized] private DataValueType _dataValueType;
		/// <summary>
		/// Serialized, so the type identity survives even though the resolved _dataValueType object
		/// is not serialized.
		/// </summary>
		private Guid _dataValueTypeUId;
		[NonSerialized] private LocalizableString _localizableValue;
		[NonSerialized] private LocalizableString _localizableDisplayValue;
		[NonSerialized] private LocalizableParameterValuesList _localizableCollectionValue;
		private Guid _schemaUId = Guid.Empty;
		private string _schemaManagerName = string.Empty;
		private Guid _referenceSchemaUId = Guid.Empty;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessSchemaParameterValue"/>.
		/// </summary>
		/// <param name="info">Данные сериализованного объекта.</param>
		/// <param name="context">Контекст сериализации.</param>
		private ProcessSchemaParameterValue(SerializationInfo info, StreamingContext context) {
			// The UId is assigned before Value because the Value setter picks its storage by type.
			// With no ProcessParameter and no resolved type, the DataValueTypeUId getter returns
			// exactly this stored field.
			_source = (ProcessSchemaParameterValueSource)info.GetInt32("Source");
			Guid dataValueTypeUId = (Guid)info.GetValue("DataValueTypeUId", typeof(Guid));
			DataValueTypeUId = dataValueTypeUId;
			ReferenceSchemaUId = (Guid)info.GetValue("ReferenceSchemaUId", typeof(Guid));
			DisplayValue = info.GetString("DisplayValue");
			if (DataValueType.GetIsComplexLocalizableValueType(dataValueTypeUId)) {
				LocalizableCollectionValue = (LocalizableParameterValuesList)info.GetValue("LocalizableCollectionValue",
					typeof(LocalizableParameterValuesList));
			} else {
				// MetaDataValue is set first, then Value. For localizable text types, the Value
				// setter moves the value into LocalizableValue and clears MetaDataValue; for other
				// types it overwrites MetaDataValue with Value.
				MetaDataValue = info.GetString("MetaDataValue");
				Value = info.GetString("Value");
			}
			MetaPath = info.GetString("MetaPath");
			ResourceItemName = info.GetString("ResourceItemName");
			ModifiedInSchemaUId = (Guid)info.GetValue("ModifiedInSchemaUId", typeof(Guid));
		}

		#region Constants: Private

		/// <summary>
		/// Short keys for metadata reading and writing, matching the MetaPropertyName values in the
		/// class attributes. GS6 and GS7 are only read by ApplyMetaDataValue; WriteMetaData never
		/// writes them.
		/// </summary>
		private const string SourcePropertyName = "GS1";
		private const string ValuePropertyName = "GS2";
		private const string MetaPathPropertyName = "GS4";
		private const string ModifiedInSchemaUIdPropertyName = "GS5";
		private const string MetaDataCollectionValuePropertyName = "GS6";
		private const string MetaDataValuePropertyName = "GS7";
		private const string DefValueForExistingProcessPropertyName = "GS8";
		private const string DefValueForDcmPropertyName = "GS9";
		
		/// <summary>
		/// Raw value store. It is the main store for formulas, complex collections and non-text
		/// types, and it is null for localizable text types once Value has been set.
		/// </summary>
		private string MetaDataValue { get; set; }

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Script and Mapping sources count as formulas, so their text always goes to MetaDataValue
		/// whatever the data type.
		/// </summary>
		internal bool IsFormula => Source == ProcessSchemaParameterValueSource.Script ||
			(Source == ProcessSchemaParameterValueSource.Mapping);
		
		/// <summary>
		/// When MetaDataValue still equals this default, a GS2 value read from metadata may replace
		/// it (see ApplyMetaDataValue).
		/// </summary>
		internal string DefValue { get; set; }
		#endregion

		#region Constructors: Public
			/// <summary>
			/// Инициализирует новый экземпляр класса <see cref="ProcessSchemaParameterValue"/>.
			/// </summary>
			public ProcessSchemaParameterValue() {
			}

			/// <summary>
			/// Инициализирует новый экземпляр класса <see cref="ProcessSchemaParameterValue"/>.
			/// </summary>
			/// <param name="source">
			/// Экземпляр класса <see cref="ProcessSchemaParameterValue"/>, описывающий параметр процесса.
			/// </param>
			public ProcessSchemaParameterValue(ProcessSchemaParameterValue source) {
				// Only the members assigned here are carried over; ProcessParameter, SchemaUId,
				// SchemaManagerName, ResourceItemName and DefValue keep their defaults. The
				// collection instance is assigned as is, so both objects refer to the same list.
				_source = source._source;
				LocalizableValue = new LocalizableString(source.LocalizableValue);
				LocalizableDisplayValue = new LocalizableString(source.LocalizableDisplayValue);
				MetaDataValue = source.MetaDataValue;
				DataValueTypeUId = source.DataValueTypeUId;
				LocalizableCollectionValue = source.LocalizableCollectionValue;
				MetaPath = source.MetaPath;
				ModifiedInSchemaUId = source.ModifiedInSchemaUId;
				ReferenceSchemaUId = source.ReferenceSchemaUId;
				DefValueForExistingProcess = source.DefValueForExistingProcess;
				DefValueForDcm = source.DefValueForDcm;
			}

			/// <summary>
			/// Инициализирует новый экземпляр класса <see cref="ProcessSchemaParameterValue" />.
			/// </summary>
			/// <param name="processParameter">
			/// Экземпляр класса <see cref="ProcessSchemaParameter" />, описывающий параметр процесса.
			/// </param>
			public ProcessSchemaParameterValue(ProcessSchemaParameter processParameter) {
				// Type, UId and reference schema are then resolved from this parameter on first
				// access.
				_processParameter = processParameter;
			}
			#endregion
			
			#region Properties: Public

		/// <summary>
		/// Предоставляет доступ к экземпляру класса <see cref="ProcessSchemaParameter"/> параметра процесса.
		/// </summary>
		[JsonIgnore]
		public ProcessSchemaParameter ProcessParameter {
			get { return _processParameter; }
			internal set { _processParameter = value; }
		}

			/// <summary>
			/// Предоставляет доступ к типу источника получения значения параметра.
			/// </summary>
			public ProcessSchemaParameterValueSource Source {
				get { return _source; }
				set { _source = value; }
			}

			/// <summary>
			/// Предоставляет доступ к идентификатору схемы страницы.
			/// </summary>
			public Guid SchemaUId {
				get { return _schemaUId; }
				set { _schemaUId = value; }
			}

			/// <summary>
			/// Предоставляет доступ к имени менеджера страницы.
			/// </summary>
			public string SchemaManagerName {
				get { return _schemaManagerName; }
				set { _schemaManagerName = value; }
			}

			/// <summary>
			/// Предоставляет доступ к типу значения параметра.
			/// </summary>
			[JsonIgnore]
			public DataValueType DataValueType {
				// The parameter's type is cached on first read, so a later change of the
				// parameter's type is not picked up once a type has been cached.
				get {
					if (_dataValueType != null) {
						return _dataValueType;
					}
					if (ProcessParameter != null) {
						_dataValueType = ProcessParameter.DataValueType;
					}
					return _dataValueType;
				}
				set {
					// Keeps the stored UId in step with the type; a null type resets it to
					// Guid.Empty.
					_dataValueType = value;
					_dataValueTypeUId = (value == null) ? Guid.Empty : value.UId;
				}
			}

			/// <summary>
			/// Предоставляет доступ к идентификатору типа значения параметра.
			/// </summary>
			public Guid DataValueTypeUId {
				// Priority: the resolved type's UId, which is also written back to the field; then
				// the parameter's UId if it is not empty; then the stored field. While a type is
				// resolved, a value given to the setter is ignored by this getter.
				get {
					if (DataValueType == null) {
						if (ProcessParameter != null && ProcessParameter.DataValueTypeUId.IsNotEmpty()) {
							return ProcessParameter.DataValueTypeUId;
						}
						return _dataValueTypeUId;
					}
					_dataValueTypeUId = DataValueType.UId;
					return _dataValueTypeUId;
				}
				set { _dataValueTypeUId = value; }
			}

			/// <summary>
			/// Предоставляет доступ к идентификатору схемы таблицы, на которую ссылается параметр.
			/// </summary>
			/// <value>Идентификатор схемы таблицы страницы, на которую ссылается поле.</value>
			public Guid ReferenceSchemaUId {
				// A stored non-empty UId wins. Otherwise the parameter's UId is copied in; if that
				// is empty too, the lookup is repeated on the next read.
				get {
					if (!_referenceSchemaUId.Equals(Guid.Empty)) {
						return _referenceSchemaUId;
					}
					if (ProcessParameter != null) {
						_referenceSchemaUId = ProcessParameter.ReferenceSchemaUId;
					}
					return _referenceSchemaUId;
				}
				set { _referenceSchemaUId = value; }
			}

			/// <summary>
			/// Предоставляет доступ к значению параметра.
			/// </summary>
			public string Value {
				// Complex types return the serialized collection, or MetaDataValue when no
				// collection can be restored. For other types: MetaDataValue "" with localizable
				// "abc" gives "abc"; MetaDataValue "x" gives "x"; MetaDataValue null gives the
				// localizable value.
				get {
					if (DataValueType.GetIsComplexLocalizableValueType(DataValueTypeUId)) {
						LocalizableParameterValuesList localizableCollectionValue = LocalizableCollectionValue;
						return localizableCollectionValue == null ? MetaDataValue : localizableCollectionValue.GetSerializedItems();
					}
					string localizableValue = LocalizableValue.Value;
					if (StringUtilities.IsNullOrEmpty(MetaDataValue) && StringUtilities.IsNotNullOrEmpty(localizableValue)) {
						return localizableValue;
					}
					return MetaDataValue ?? localizableValue;
				}
				set {
				// Same routing as WriteMetaData: formulas, complex types and non-text types keep
				// the raw string, and localizable text types store it in LocalizableValue.
				Guid dataValueTypeUId = DataValueTypeUId;
					if (IsFormula ||
						DataValueType.GetIsComplexLocalizableValueType(dataValueTypeUId) ||
						!GetIsLocalizableValueType(dataValueTypeUId)) {
						MetaDataValue = value;
					} else {
						LocalizableValue.Value = value;
						MetaDataValue = null;
					}
				}
			}

			/// <summary>
			/// Предоставляет доступ к значению, поддерживающему локализацию.
			/// </summary>
			/// <value>Значение, поддерживающее локализацию.</value>
			[JsonIgnore]
			public LocalizableString LocalizableValue {
				// Never returns null, because an empty LocalizableString is created on first
				// access; the setter merges into the current instance.
				get { return _localizableValue ?? (_localizableValue = new LocalizableString()); }
				set { _localizableValue = LocalizableString.Merge(_localizableValue, value); }
			}

			/// <summary>
			/// Предоставляет доступ к пути к системной настройке в дереве системных настроек или к имени
			/// источника системного значения.
			/// </summary>
			public string MetaPath { get; set; }

			/// <summary>
			/// Предоставляет доступ к имени ресурса.
			/// </summary>
			/// <value>
			/// Имя ресурса.
			/// </value>
			public string ResourceItemName { get; set; }

			/// <summary>
			/// Предоставляет доступ к значению параметра, отображаемому значению из ресурсов.
			/// </summary>
			/// <value>Отображаемое значение из ресурсов.</value>
			[JsonIgnore]
			public LocalizableString LocalizableDisplayValue {
				get { return _localizableDisplayValue ?? (_localizableDisplayValue = new LocalizableString()); }
				set { _localizableDisplayValue = LocalizableString.Merge(_localizableDisplayValue, value); }
			}

			/// <summary>
			/// Предоставляет доступ к отображаемому значению.
			/// </summary>
			public string DisplayValue {
				// Reads and writes the current value of LocalizableDisplayValue, which is created
				// on demand.
				get { return LocalizableDisplayValue.Value; }
				set { LocalizableDisplayValue.Value = value; }
			}

			/// <summary>
			/// Предоставляет доступ к идентификатору схемы бизнес-процесса, в которой данный параметр первый раз появился.
			/// </summary>
			/// <value>
			/// Идентификатор схемы бизнес-процесса.
			/// </value>
			public Guid ModifiedInSchemaUId { get; set; }

			[JsonIgnore]
			public LocalizableParameterValuesList LocalizableCollectionValue {
				// Restores and caches the list only for complex types, and refreshes MetaDataValue
				// with its serialized metadata form. If restoring yields null, it is tried again
				// on the next read.
				get {
					if (_localizableCollectionValue != null) {
						return _localizableCollectionValue;
					}
					if (DataValueType.GetIsComplexLocalizableValueType(DataValueTypeUId)) {
						_localizableCollectionValue = GetRestoredComplexLocalizableValue();
						if (_localizableCollectionValue != null) {
							MetaDataValue = _localizableCollectionValue.GetSerializedMetaDataItems();
						}
					}
					return _localizableCollectionValue;
				}
				set {
					_localizableCollectionValue = value;
					if (_localizableCollectionValue != null) {
						MetaDataValue = _localizableCollectionValue.GetSerializedMetaDataItems();
					}
				}
			}

			public string DefValueForExistingProcess { get; set; }

			public string DefValueForDcm { get; set; }
			#endregion

			#region Methods: Private

		/// <summary>
		/// Text types whose value lives in LocalizableValue rather than in MetaDataValue.
		/// </summary>
		private bool GetIsLocalizableValueType(Guid dataValueTypeUId) {
			return dataValueTypeUId == DataValueType.ShortTextDataValueTypeUId ||
				(dataValueTypeUId == DataValueType.MediumTextDataValueTypeUId) ||
				(dataValueTypeUId == DataValueType.LongTextDataValueTypeUId) ||
				(dataValueTypeUId == DataValueType.MaxSizeTextDataValueTypeUId) ||
				(dataValueTypeUId == DataValueType.TextDataValueTypeUId) ||
				(dataValueTypeUId == DataValueType.SecureTextDataValueTypeUId) ||
				(dataValueTypeUId == DataValueType.HashTextDataValueTypeUId) ||
				(dataValueTypeUId == DataValueType.DbObjectNameDataValueTypeUId) ||
				(dataValueTypeUId == DataValueType.LocalizableStringDataValueTypeUId);
		}
		
		/// <summary>
		/// MetaDataValue takes precedence. Without it, the localizable string is parsed according
		/// to the type: the parameter-list type uses DeserializeFrom77FormatData with the "Caption"
		/// field, and the entity column mapping type is converted to a list. Any other type, or an
		/// empty string, gives null.
		/// </summary>
		private LocalizableParameterValuesList GetRestoredComplexLocalizableValue() {
			if (MetaDataValue.IsNotNullOrEmpty()) {
				return LocalizableParameterValuesList.DeserializeData(MetaDataValue);
			}
			string serializedData = LocalizableValue.Value;
			if (string.IsNullOrEmpty(serializedData)) {
				return null;
			}
			Guid dataValueTypeUId = DataValueTypeUId;
			if (dataValueTypeUId == DataValueType.LocalizableParameterValuesListDataValueTypeUId) {
				return LocalizableParameterValuesList.DeserializeFrom77FormatData(serializedData, "Caption");
			}
			if (dataValueTypeUId == DataValueType.EntityColumnMappingCollectionDataValueTypeUId) {
				EntityColumnMappingCollection collection = EntityColumnMappingCollection.DeserializeValue(serializedData);
				DataValueTypeManager dataValueTypeManager = GetDataValueTypeManager();
				return collection.ToLocalizableList(dataValueTypeManager);
			}
			return null;
		}
		
		/// <summary>
		/// Uses the owning parameter's manager when present, otherwise a new DataValueTypeManager.
		/// </summary>
		private DataValueTypeManager GetDataValueTypeManager() {
			DataValueTypeManager dataValueTypeManager;
			if (ProcessParameter?.DataValueTypeManager != null) {
				dataValueTypeManager = ProcessParameter.DataValueTypeManager;
			} else {
				dataValueTypeManager = new DataValueTypeManager();
			}
			return dataValueTypeManager;
		}

		/// <summary>
		/// Dispatches on the reader's current key and ignores unknown keys. GS2 is written straight
		/// into MetaDataValue, even for text types, but only when MetaDataValue is empty or equals
		/// DefValue. For example, with DefValue "0" and MetaDataValue "0", GS2 "5" gives "5". GS6
		/// and GS7 are taken only when MetaDataValue is still empty.
		/// </summary>
		protected virtual void ApplyMetaDataValue(DataReader reader) {
			switch (reader.CurrentName) {
				case SourcePropertyName: {
					Source = reader.GetEnumValue<ProcessSchemaParameterValueSource>();
					break;
				}
				case ValuePropertyName: {
					if (MetaDataValue.IsNullOrEmpty() || MetaDataValue == DefValue) {
						MetaDataValue = reader.GetStringValue();
					}
					break;
				}
				case MetaPathPropertyName: {
					MetaPath = reader.GetStringValue();
					break;
				}
				case MetaDataValuePropertyName:
				case MetaDataCollectionValuePropertyName: {
					if (MetaDataValue.IsNullOrEmpty()) {
						MetaDataValue = reader.GetStringValue();
					}
					break;
				}
				case DefValueForExistingProcessPropertyName: {
					DefValueForExistingProcess = reader.GetStringValue();
					break;
				}
				case DefValueForDcmPropertyName: {
					DefValueForDcm = reader.GetStringValue();
					break;
				}
				case ModifiedInSchemaUIdPropertyName: {
					ModifiedInSchemaUId = reader.GetGuidValue();
					break;
				}
				case "DisplayValue": {
					DisplayValue = reader.GetStringValue();
					break;
				}
				case "ReferenceSchemaUId": {
					ReferenceSchemaUId = reader.GetGuidValue();
					break;
				}
			}
		}

		/// <summary>
		/// Runs once after all keys are applied, so the parameter's virtual schema reflects the
		/// loaded values.
		/// </summary>
		protected virtual void CompleteApplyingMetaDataValues() {
			ProcessParameter?.CreateVirtualSchema();
		}

		/// <summary>
		/// Restoring through the setter, not the field, also refreshes MetaDataValue with the
		/// collection's metadata form.
		/// </summary>
		internal void ActualizeFormatData() {
			if (DataValueType.GetIsComplexLocalizableValueType(DataValueTypeUId) &&
				_localizableCollectionValue == null) {
				LocalizableCollectionValue = GetRestoredComplexLocalizableValue();
			}
		}

		/// <summary>
		/// Value = null goes through the setter. Raw-stored kinds get a null MetaDataValue; text
		/// kinds get a null localizable value and a null MetaDataValue, and then their culture
		/// values are cleared.
		/// </summary>
		internal void ClearParameterSourceValue() {
			Source = ProcessSchemaParameterValueSource.None;
			Value = null;
			LocalizableValue.ClearCultureValues();
			LocalizableDisplayValue.ClearCultureValues();
			MetaPath = null;
		}

		#endregion

		/// <summary>
		/// Equality uses only Source and ordinal comparison of Value, DisplayValue and MetaPath;
		/// type, schema UIds and default values are ignored.
		/// </summary>
		public override bool Equals(object obj) {
			var value2 = obj as ProcessSchemaParameterValue;
			if (value2 == null) {
				return false;
			}
			if (!Source.Equals(value2.Source)) {
				return false;
			}
			if (string.CompareOrdinal(Value, value2.Value) != 0) {
				return false;
			}
			if (string.CompareOrdinal(DisplayValue, value2.DisplayValue) != 0) {
				return false;
			}
			if (string.CompareOrdinal(MetaPath, value2.MetaPath) != 0) {
				return false;
			}
			return true;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public virtual object Clone() {
			return new ProcessSchemaParameterValue(this);
		}

		/// <summary>
		/// Source and ModifiedInSchemaUId are passed with None and Guid.Empty as default arguments.
		/// Value is written only for raw-stored kinds, so localizable text values are not written
		/// under GS2 by this method.
		/// </summary>
		public virtual void WriteMetaData(DataWriter writer) {
			writer.WriteValue(SourcePropertyName, Source, ProcessSchemaParameterValueSource.None);
			Guid dataValueTypeUId = DataValueTypeUId;
			if (IsFormula ||
				DataValueType.GetIsComplexLocalizableValueType(dataValueTypeUId) ||
				!GetIsLocalizableValueType(dataValueTypeUId)) {
				// Falls back to Value when MetaDataValue is null, for example when only
				// LocalizableValue holds text for a formula source.
				writer.WriteValue(ValuePropertyName, MetaDataValue ?? Value);
			}
			writer.WriteValue(MetaPathPropertyName, MetaPath);
			writer.WriteValue(ModifiedInSchemaUIdPropertyName, ModifiedInSchemaUId, Guid.Empty);
			writer.WriteValue(DefValueForExistingProcessPropertyName, DefValueForExistingProcess);
			writer.WriteValue(DefValueForDcmPropertyName, DefValueForDcm);
		}

		/// <summary>
		/// Expects the reader to be positioned on the first key; it applies keys until the current
		/// name is empty, then completes.
		/// </summary>
		public virtual void ReadMetaData(DataReader reader) {
			while (!String.IsNullOrEmpty(reader.CurrentName)) {
				ApplyMetaDataValue(reader);
				reader.Read();
			}
			CompleteApplyingMetaDataValues();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Source", _source);
			// The UId is computed once so that the stored UId and the chosen branch agree with
			// what the constructor will read.
			Guid dataValueTypeUId = DataValueTypeUId;
			info.AddValue("DataValueTypeUId", dataValueTypeUId);
			info.AddValue("ReferenceSchemaUId", ReferenceSchemaUId);
			info.AddValue("DisplayValue", DisplayValue);
			// Complex localizable types write the collection. Other types write MetaDataValue
			// and Value, as the constructor expects.
			if (DataValueType.GetIsComplexLocalizableValueType(dataValueTypeUId)) {
				// The getter may restore the collection lazily here, and that also updates
				// MetaDataValue.
				info.AddValue("LocalizableCollectionValue", LocalizableCollectionValue);
			} else {
				info.AddValue("MetaDataValue", MetaDataValue);
				info.AddValue("Value", Value);
			}
			info.AddValue("MetaPath", MetaPath);
			info.AddValue("ResourceItemName", ResourceItemName);
			info.AddValue("ModifiedInSchemaUId", ModifiedInSchemaUId);
		}
	}
}
