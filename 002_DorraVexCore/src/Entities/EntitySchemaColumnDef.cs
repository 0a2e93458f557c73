namespace DorraVex.Core.Entities
{

	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Globalization;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;

	#endregion

	/// <summary>
	/// The class that represents the attributes of the <see cref="EntitySchemaColumn"/> object.
	/// </summary>
	/// <seealso cref="EntitySchemaColumn"/>
	/// <seealso cref="EntitySchemaColumnDef.Clone"/>
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeProperty(Name = "Source", Group = "General", MetaPropertyName = SourcePropertyName,
		UsageType = DesignModeUsageType.General, DefValue = EntitySchemaColumnDefSource.Const)]
	[DesignModeProperty(Name = "ValueSource", Group = "General", MetaPropertyName = ValueSourcePropertyName,
		UsageType = DesignModeUsageType.General)]
	[DesignModeProperty(Name = "ReferenceSchemaUId", Group = "General",
		MetaPropertyName = ReferenceSchemaUIdPropertyName, UsageType = DesignModeUsageType.General)]
	public class EntitySchemaColumnDef : IMetaDataSerializable, ICloneable {
		#region Constants: Private

		private const string SourcePropertyName = "FB1";

		private const string ValueSourcePropertyName = "FB2";

		private const string ReferenceSchemaUIdPropertyName = "FB3";

		/// <summary>
		/// Invariant-culture pattern used both to write DateTime constants and to recognise them
		/// again on read, so the two must stay identical.
		/// </summary>
		private const string DateTimeColumnConstFormat = "##dd#MM#yyyy#HH#mm#ss##";
		#endregion

		#region Fields: Private

		private object _valueSource;

		private bool _isSystemValueInitialized = false;

		private SystemValue _systemValue;

		private UserConnection _systemUserConnection = null;

		private Guid _referenceSchemaUId = Guid.Empty;

		private Guid _referenceValueListSchemaUId = Guid.Empty;
		#endregion

		#region Constructors: Public

		///<summary>
		/// Initializes a new instance of the <see cref="EntitySchemaColumnDef"/> object.
		///</summary>
		public EntitySchemaColumnDef() {

		}

		/// <summary>
		/// The cached system value is copied only when the source had resolved it, so the copy does
		/// not trigger a lookup through a connection.
		/// </summary>
		public EntitySchemaColumnDef(EntitySchemaColumnDef source) {
			Source = source.Source;
			// Setting ValueSource through the property resets the cache flag, so the cache copy
			// must come after this line.
			ValueSource = source.ValueSource;
			if (source._isSystemValueInitialized) {
				_systemValue = source.SystemValue;
				_isSystemValueInitialized = true;
			}
			ReferenceSchemaUId = source.ReferenceSchemaUId;
		}
		#endregion

		#region Properties: Public
		[DefaultValue(EntitySchemaColumnDefSource.None)]
		public EntitySchemaColumnDefSource Source {
			get;
			set;
		}

		///<summary>
		/// The actual value of the default value.
		///</summary>
		public object Value {
			get {
				EntitySchemaColumnDefSource columnDefSource = Source;
				switch (columnDefSource) {
					case EntitySchemaColumnDefSource.Const:
						// Without a parent column or its data value type the constant cannot be
						// converted, so null is returned.
						if (ParentColumn == null) {
							return null;
						}
						if (ParentColumn.DataValueType != null) {
							return DataTypeUtilities.ValueAsType(ValueSource, ParentColumn.DataValueType.ValueType);
						}
						return null;
					case EntitySchemaColumnDefSource.Settings:
						return GetSettingsValue(ValueSource);
					case EntitySchemaColumnDefSource.SystemValue:
						return GetSystemValue();
					default:
						// Reached for None as well, so reading Value of a column with no default
						// throws; this path also needs ParentColumn for its message.
						throw new UnsupportedTypeException(string.Format(
							(string)new LocalizableString("DorraVex.Core", "EntitySchemaColumnDef.Exception.InvalidSource"),
							Source.ToString(), ParentColumn.Caption));
				}
			}
		}

		///<summary>
		/// The value of the column of the settings as a string or the GUID of the system value.
		///</summary>
		public object ValueSource {
			get {
				if (IsConstantValue) {
					// Requires ParentColumn when the source is Const; a detached constant default
					// throws here.
					var valueListSchemaUId = ParentColumn.ReferenceValueListSchemaUId;

					if (IsValueListDataValueType && !valueListSchemaUId.Equals(Guid.Empty)
						&& _valueSource != null && StringUtilities.IsValidGuid(_valueSource.ToString())) {

						// A stored list item GUID is replaced once by the item's integer value, so
						// later reads return the int and skip this lookup.
						_valueSource = GetValueListItemValue(valueListSchemaUId, new Guid(_valueSource.ToString()));
					}
				}
				return _valueSource;
			}
			set {
				_valueSource = value;
				// Any new value invalidates the cached SystemValue so it is resolved again from
				// the new source.
				_isSystemValueInitialized = false;
				if (IsSystemValue) {
					string systemColumnName = Convert.ToString(_valueSource);
					if (string.IsNullOrEmpty(systemColumnName)) {
						return;
					} else {
						EntitySchemaColumnDefSourceSystemValueSource sysCn;
						// Names that do not parse, case-insensitively, as a known system value are
						// kept as given, for example a GUID string.
						if (!Enum.TryParse(systemColumnName, true, out sysCn)) {
							return;
						}
						switch (sysCn) {
							case EntitySchemaColumnDefSourceSystemValueSource.CurrentTime:
								_valueSource = new Guid("{0EC58691-F653-4C6B-927E-7CD26F7F5511}");
								return;
							case EntitySchemaColumnDefSourceSystemValueSource.CurrentDate:
								_valueSource = new Guid("{91BD3856-9686-4EB2-9E7C-99F1E6CA0F02}");
								return;
							case EntitySchemaColumnDefSourceSystemValueSource.CurrentDateTime:
								_valueSource = new Guid("{D7C295D3-3146-4EE1-AC49-3A7BD0EDC45D}");
								return;
							case EntitySchemaColumnDefSourceSystemValueSource.CurrentUser:
								_valueSource = new Guid("{B70AFA32-18C9-4E69-949E-89DDAC35CA98}");
								return;
							case EntitySchemaColumnDefSourceSystemValueSource.CurrentUserContact:
								_valueSource = new Guid("{4F367CA9-549B-4A1A-B64E-A40123F52AC0}");
								return;
							case EntitySchemaColumnDefSourceSystemValueSource.CurrentUserAccount:
								_valueSource = new Guid("{C9A1FA4A-0392-4DC0-887C-B6E3D67470B8}");
								return;
							case EntitySchemaColumnDefSourceSystemValueSource.GenerateUId:
								_valueSource = new Guid("{03FAC162-6A98-4F29-8D28-DC2F23AB48DA}");
								return;
							case EntitySchemaColumnDefSourceSystemValueSource.GenerateSequentialUId:
								_valueSource = new Guid("{4E8109A3-DFD7-45ED-BADD-6E8663EA7994}");
								return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks whether the column of the entity has the date and/or time data value type.
		/// </summary>
		public bool IsDateOrTimeDataValueType {
			get {
				if (ParentColumn == null) {
					return false;
				}
				if (ParentColumn.DataValueType == null) {
					return false;
				}
				DataValueType column = ParentColumn.DataValueType;
				DataValueTypeManager dataValueTypeManager = column.DataValueTypeManager;
				// Compared by instance identity against the manager's named types, so only those
				// exact instances count as date or time.
				return column == dataValueTypeManager.GetInstanceByName("DateTime")
				|| column == dataValueTypeManager.GetInstanceByName("Time")
				|| column == dataValueTypeManager.GetInstanceByName("Date");
			}
		}

		/// <summary>
		/// Checks whether the column in the table has the lookup setting metadata values.
		/// </summary>
		public bool IsValueListDataValueType {
			get {
				if (ParentColumn == null) {
					return false;
				}
				if (ParentColumn.DataValueType == null) {
					return false;
				}
				DataValueType columnType = ParentColumn.DataValueType;
				DataValueTypeManager dataValueTypeManager = ParentColumn.DataValueTypeManager;
				return columnType == dataValueTypeManager.GetInstanceByName("ValueList");
			}
		}

		/// <summary>
		/// Static display value of the column.
		/// </summary>
		public bool IsConstantValue {
			get {
				return Source == EntitySchemaColumnDefSource.Const;
			}
		}

		/// <summary>
		/// System value of the column.
		/// </summary>
		public bool IsSystemValue {
			get {
				return Source == EntitySchemaColumnDefSource.SystemValue;
			}
		}

		/// <summary>
		/// GUID of the reference schema to the main table, if the column being edited is a reference, or Guid.Empty.
		/// </summary>
		public Guid ReferenceSchemaUId {
			get {
				return _referenceSchemaUId;
			}
			set {
				_referenceSchemaUId = value;
			}
		}

		/// <summary>
		/// GUID of the reference schema to the lookup list, if the column being edited is a lookup list data value type,
		/// or Guid.Empty.
		/// </summary>
		public Guid ReferenceValueListSchemaUId {
			get {
				// An empty identifier is filled from the parent column on first read and cached;
				// with no parent it stays empty.
				if (_referenceValueListSchemaUId.Equals(Guid.Empty)) {
					if (ParentColumn == null) {
						return _referenceValueListSchemaUId;
					} else {
						_referenceValueListSchemaUId = ParentColumn.ReferenceValueListSchemaUId;
					}
				}
				return _referenceValueListSchemaUId;
			}
			set {
				_referenceValueListSchemaUId = value;
			}
		}

		/// <summary>
		/// System value.
		/// </summary>
		public SystemValue SystemValue {
			get {
				if (!IsSystemValue) {
					return null;
				}
				// The resolved system value is cached until ValueSource is set again.
				if (_isSystemValueInitialized) {
					return _systemValue;
				}
				_systemValue = ValueSource as SystemValue;
				if (_systemValue == null) {
					string sysColUId = Convert.ToString(ValueSource);
					if (!StringUtilities.IsValidGuid(sysColUId)) {
						// A system-value source that is neither a SystemValue object nor a GUID
						// string cannot be resolved.
						throw new InvalidObjectStateException((string)new LocalizableString("DorraVex.Core",
							"SystemValue.Exception.InvalidIdentifierOfSystemValueForValueSource"),
							ParentColumn.Caption);
					}
					_systemValue = SystemUserConnection.SystemValueManager.GetInstanceByUId(new Guid(sysColUId));
				}
				_isSystemValueInitialized = true;
				return _systemValue;
			}
		}

		/// <summary>
		/// Parent column object.
		/// </summary>
		public EntitySchemaColumn ParentColumn {
			get;
			set;
		}

		///<summary>
		///App connection without an active user.
		///</summary>
		///<remarks>Used only to get a value of a system value and of the settings. In the Value and SystemValue attributes</remarks>
		public UserConnection SystemUserConnection {
			get {
				// Taken lazily from the parent column's schema manager, so reading it without a
				// ParentColumn or explicit assignment throws.
				return _systemUserConnection
					?? (_systemUserConnection = ParentColumn.EntitySchemaManager.AppConnection.SystemUserConnection);
			}
			set {
				_systemUserConnection = value;
			}
		}

		private object GetSettingsValue(object valueSource) {
			return SysSettings.GetValue(SystemUserConnection, valueSource.ToString());
		}

		private object GetSystemValue() {
			return SystemValue.GetValue(SystemUserConnection);
		}

		private string GetSettingsDisplayValue(object valueSource) {
			return GetSettingsDisplayValue(valueSource, SystemUserConnection);
		}

		private string GetSettingsDisplayValue(object valueSource, UserConnection userConnection) {
			SysSettingsSchema sysSettSchema = new SysSettingsSchema(userConnection.EntitySchemaManager);
			SysSettings sysSetting = (SysSettings)sysSettSchema.CreateEntity(userConnection);
			// When no setting has this code, the raw code is shown instead of a name.
			if (!sysSetting.FetchFromDB(sysSettSchema.Columns.FindByName("Code"), valueSource, true)) {
				return valueSource.ToString();
			}
			string displayValue = sysSetting.Name;
			return displayValue;
		}

		private string GetConstDisplayValue() {
			return Value?.ToString() ?? string.Empty;
		}

		private int GetValueListItemValue(Guid valueListSchemaUId, Guid valueListSchemaItemUId) {
			return ParentColumn.ValueListSchemaManager
					.GetInstanceByUId(valueListSchemaUId).Items.GetByUId(valueListSchemaItemUId).Value;
		}

		protected virtual void ApplyMetaDataValue(DataReader reader) {
			switch (reader.CurrentName) {
				case SourcePropertyName:
					Source = reader.GetEnumValue<EntitySchemaColumnDefSource>();
					break;
				case ReferenceSchemaUIdPropertyName:
					ReferenceSchemaUId = reader.GetGuidValue();
					break;
				case ValueSourcePropertyName:
					var valueString = reader.GetStringValue();
					// Only strings matching the exact constant date format become DateTime;
					// everything else stays a string. Assigns the field directly so the
					// system-value name mapping in the setter is skipped.
					if (DateTime.TryParseExact(valueString, DateTimeColumnConstFormat, CultureInfo.InvariantCulture,
						DateTimeStyles.None, out DateTime dateTimeValue)) {
						_valueSource = dateTimeValue;
					} else {
						_valueSource = valueString;
					}
					break;
			}
		}

		/// <summary>
		/// Get list of settings filtered by the data value type.
		/// </summary>
		/// <param name="dataValueType">Data value type to filter by. <see cref="DBDataValueType"/></param>
		/// <param name="userConnection">User connection. <see cref="UserConnection"/></param>
		/// <returns>List of settings that have the specified data value type.</returns>
		/// <exception cref="UnsupportedTypeException"></exception>
		public static Dictionary<string, string> GetFilteredSettingsList(DataValueType dataValueType,
			UserConnection userConnection) {
			if (!(dataValueType is DBDataValueType)) {
				throw new UnsupportedTypeException();
			}
			var dbDataValueType = (dataValueType as DBDataValueType);
			// Float types are matched by the fixed name "Float" rather than their own type name.
			var valueTypeName = dataValueType is FloatDataValueType ? "Float" : dbDataValueType.Name;
			var sysSetSchema = new SysSettingsSchema(userConnection.EntitySchemaManager);
			sysSetSchema.InitializePrimaryInfo();
			var query = new EntitySchemaQuery(sysSetSchema);
			query.AddColumn("Code");
			query.AddColumn("Name");
			var filter = query.CreateFilterWithParameters(FilterComparisonType.Equal, "ValueTypeName", valueTypeName);
			query.Filters.Add(filter);
			Select selectSettingsByType = query.GetSelectQuery(userConnection);
			var result = new Dictionary<string, string>();
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = selectSettingsByType.ExecuteReader(dbExecutor)) {
					while (dataReader.Read()) {
						// Adding duplicate codes would throw, so each setting code is expected to
						// be unique.
						result.Add(dataReader.GetString(dataReader.GetOrdinal("Code")),
							dataReader.GetString(dataReader.GetOrdinal("Name")));
					}
				}
			}
			return result;
		}
		#endregion

		#region Methods: Public

		public override bool Equals(object obj) {
			return Equals(obj as EntitySchemaColumnDef);
		}

		public override int GetHashCode() {
			// Hash depends only on the type, so it stays consistent with Equals for all instances
			// at the cost of every instance sharing one hash.
			return GetType().GetHashCode();
		}

		/// <summary>
		/// Indicates whether the parameters of the current object are the same as the parameters of another object.
		/// </summary>
		public bool Equals(EntitySchemaColumnDef comparedValue) {
			if (comparedValue == null) {
				return false;
			}
			if (Source != comparedValue.Source) {
				return false;
			}
			if (ReferenceSchemaUId != comparedValue.ReferenceSchemaUId) {
				return false;
			}
			// With no source, the value is ignored and equal source and reference schema are
			// enough.
			if (Source == EntitySchemaColumnDefSource.None) {
				return true;
			}
			if (IsSystemValue) {
				// Resolves both system values, which may query through the system connection and
				// throws if either source is invalid.
				return SystemValue.UId == comparedValue.SystemValue.UId;
			} else {
				return object.Equals(ValueSource, comparedValue.ValueSource);
			}
		}

		#region Methods: Public

		///<summary>
		///Reads the metadata values of the object from the reader.
		///</summary>
		///<param name="reader"><see cref="DataReader"/> class object</param>
		public void ReadMetaData(DataReader reader) {
			// Consumes entries until the reader reports an empty name, applying each known
			// property and ignoring unknown ones.
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				ApplyMetaDataValue(reader);
				reader.Read();
			}
		}

		public void WriteMetaData(DataWriter writer) {
			writer.WriteValue(SourcePropertyName, Source, EntitySchemaColumnDefSource.None);
			writer.WriteValue(ReferenceSchemaUIdPropertyName, ReferenceSchemaUId, Guid.Empty);
			if (ValueSource != null) {
				string valueSource;
				if (IsSystemValue) {
					// System values are always stored by UId, regardless of whether a name or
					// object was assigned.
					valueSource = SystemValue.UId.ToString();
				} else if (IsConstantValue && ValueSource is DateTime) {
					valueSource = ((DateTime)ValueSource).ToString(DateTimeColumnConstFormat,
						CultureInfo.InvariantCulture);
				} else if (IsConstantValue && ValueSource is double) {
					// Doubles are written with the invariant culture so the decimal separator does
					// not depend on the current culture.
					valueSource = Convert.ToString(ValueSource, NumberFormatInfo.InvariantInfo);
				}else {
					valueSource = ValueSource.ToString();
				}
				writer.WriteValue(ValueSourcePropertyName, valueSource, string.Empty);
			}
		}

		///<summary>
		/// Gets the string presentation of the value of the metadata.
		///</summary>
		///<returns>A string representation of the metadata value.</returns>
		///<exception cref="UnsupportedTypeException">An unsupported default value type.</exception>
		public string GetDisplayValue() {
			return GetDisplayValue(null);
		}

		public string GetDisplayValue(UserConnection userConnection) {
			string displayValue;
			EntitySchemaColumnDefSource source = Source;
			switch (source) {
				case EntitySchemaColumnDefSource.Const:
					displayValue = GetConstDisplayValue();
					break;
				case EntitySchemaColumnDefSource.Settings:
					// Without a given connection, the lookup uses the system connection of the
					// parent column's manager.
					displayValue = userConnection == null ? GetSettingsDisplayValue(ValueSource) : GetSettingsDisplayValue(ValueSource, userConnection);
					break;
				case EntitySchemaColumnDefSource.SystemValue:
					displayValue = SystemValue.Caption;
					break;
				case EntitySchemaColumnDefSource.None:
					displayValue = "(" + (string)new LocalizableString("DorraVex.Core", "EntitySchemaColumnDefSource.None") + ")";
					break;

				default:
					throw new UnsupportedTypeException(string.Format(
						(string)new LocalizableString("DorraVex.Core", "EntitySchemaColumnDef.Exception.NotSuportedSourceDisplayValue"),
						Source.ToString()));
			}
			return displayValue;
		}
		#endregion

		/// <summary>
		/// Creates and returns a copy of the object.
		/// </summary>
		public object Clone() {
			return new EntitySchemaColumnDef(this);
		}
		#endregion
	}
}
