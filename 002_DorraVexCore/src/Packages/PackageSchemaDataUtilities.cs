/*
 * Turns entity rows into a JSON package-data layout and reads them back. Serialize writes a
 * PackageData collection in which each entity becomes an object holding a Row collection, with one
 * object per requested column carrying its SchemaColumnUId, an optional ColumnName, a Value and,
 * for lookups, a DisplayValue. Deserialize walks the same layout back into new entities of a given
 * schema. When UseLookupUIdValue is set, lookups to SysSchema and SysPackage are stored as the
 * referenced row's UId and are mapped back to the Id in the current workspace on read. Separate
 * helpers move secure system setting text values into and out of TripleDes form.
 */
namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using DorraVex.Common;
    using DorraVex.Core.Configuration;
    using DorraVex.Core.DB;
    using DorraVex.Core.Entities;

    /// <summary>
    /// Represents the utility class for serializing and deserializing schema data related to a package.
    /// </summary>
    public class PackageSchemaDataUtilities : IPackageSchemaDataSerializer
    {
        #region Fields: Private

        /// <summary>
        /// Parameter names shared by the query builders below and by the code that fills in their
        /// values before execution.
        /// </summary>
        private const string IdParameterName = "IdParam";
        private const string UIdParameterName = "UIdParam";

        private readonly UserConnection _userConnection;
        private readonly SysSettings _sysSettings;
        /// <summary>
        /// Decides column order and entity order for the descriptor-based Serialize overload.
        /// </summary>
        private readonly IPackageSchemaDataSorter _packageSchemaDataSorter;
        private Collection<string> _useUIdSchemaNames;
        private JsonDataWriterSettings _dataWriterSettings;

        #endregion

        #region Constructors: Internal

        /// <summary>
        /// Takes the settings and sorter from the caller; the public constructor builds both itself
        /// and always uses DefaultPackageSchemaDataSorter.
        /// </summary>
        internal PackageSchemaDataUtilities(UserConnection userConnection, SysSettings sysSettings,
		    IPackageSchemaDataSorter packageSchemaDataSorter)
        {
            _userConnection = userConnection;
            _sysSettings = sysSettings;
            _packageSchemaDataSorter = packageSchemaDataSorter;
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageSchemaDataUtilities" /> class.
        /// </summary>
        /// <param name="userConnection">The user connection.</param>
        public PackageSchemaDataUtilities(UserConnection userConnection)
	    : this(userConnection, CreateSysSettings(userConnection), new DefaultPackageSchemaDataSorter())
	{ }

        #region Properties: Private

        /// <summary>
        /// Created on first use and holds exactly the two reference schema names whose lookup
        /// values IsUsedUIdSchema swaps between Id and UId.
        /// </summary>
        private Collection<string> UseUIdSchemaNames
        {
            get
            {
                if (_useUIdSchemaNames == null)	{
                    _useUIdSchemaNames = new Collection<string> {"SysSchema", "SysPackage"};
                }
                return _useUIdSchemaNames;
            }
        }

        /// <summary>
        /// Created once per instance and reused by every write: indented output, with default
        /// values written too.
        /// </summary>
        private JsonDataWriterSettings DataWriterSettings
        {
            get
            {
                if (_dataWriterSettings == null) {
                    _dataWriterSettings = new JsonDataWriterSettings {
                        Formatting = Newtonsoft.Json.Formatting.Indented,
                        WriteDefValues = true
                    };
                }
                return _dataWriterSettings;
            }
        }

        #endregion

        #region Properties: Internal

        /// <summary>
        /// Off by default; when true, lookups to the schemas in UseUIdSchemaNames are written as
        /// UIds and read back as workspace Ids.
        /// </summary>
        internal bool UseLookupUIdValue
        {
            get;
            set;
        }

        #endregion

        #region Methods: Private

        /// <summary>
        /// The first property of each column object must be SchemaColumnUId, or an exception is
        /// thrown. An unknown UId gives null from FindByUId, and ReadColumnValue then reads past
        /// the column without setting it.
        /// </summary>
        private static EntitySchemaColumn GetEntitySchemaColumn(DataReader dataReader, EntitySchema schema)
        {
            if (dataReader.CurrentName != "SchemaColumnUId") {
                throw new InvalidObjectStateException(string.Format(
                    new LocalizableString("DorraVex.Core", "PackageFileStorage.Exception.WrongProperty"),
                    "SchemaColumnUId"	,
                    dataReader.CurrentName));
            }
            return schema.Columns.FindByUId(dataReader.GetGuidValue());
        }

        /// <summary>
        /// A null column returns null before the property name is checked, so unknown columns never
        /// throw here.
        /// </summary>
        private static string GetColumnDisplayValue(DataReader dataReader, EntitySchemaColumn column)
        {
            if (column == null)	{
                return null;
            }
            if (dataReader.CurrentName != "DisplayValue") {
                throw new InvalidObjectStateException(string.Format(
                    new LocalizableString("DorraVex.Core", "PackageFileStorage.Exception.WrongProperty"),
                    "DisplayValue",
                    dataReader.CurrentName));
            }
            return dataReader.GetStringValue();
        }

        private static void WriteSchemaColumnUId(JsonDataWriter writer, Guid value)
        {
            writer.WriteValue("SchemaColumnUId", value, Guid.Empty);
        }

        private static void WriteGuidValue(JsonDataWriter writer, Guid value)
        {
            // An empty GUID is written as a null string rather than as all zeros, and
            // GetColumnValue reads an empty value back as null.
            writer.WriteValue("Value", typeof(string), GuidUtilities.IsEmpty(value) ? null : value.ToString(), null);
        }

        /// <summary>
        /// Writes a single row object with only SchemaColumnUId and Value;
        /// GetSerializedPrimaryColumnValueString uses it.
        /// </summary>
        private static void WriteGuidRow(JsonDataWriter writer, Guid columnUId, Guid value)
        {
        	writer.WriteStartObject();
            WriteSchemaColumnUId(writer, columnUId);
            WriteGuidValue(writer, value);
        	writer.WriteFinishObject();
        }

        private static SysSettings CreateSysSettings(UserConnection userConnection)
        {
            return new SysSettings(userConnection);
        }

        private SysSettings GetSysSettings()
        {
            // Falls back to a new instance whenever none was supplied to the constructor.
            return _sysSettings ?? CreateSysSettings(_userConnection);
        }

        #endregion

        #region Methods: Internal

        /// <summary>
        /// Throws on null or whitespace input before Json.NET parses the text into a
        /// PackageDataContent.
        /// </summary>
        internal static PackageDataContent Deserialize(string data)
        {
            ValidateUtilities.CheckArgumentNullOrWhiteSpace(data, "data");
            return Newtonsoft.Json.JsonConvert.DeserializeObject<PackageDataContent>(data);
        }

        internal virtual bool GetIsSysSettingsValueData(EntityCollection entities)
        {
            return (entities.Schema.Name == "SysSettingsValue");
        }

        /// <summary>
        /// For each secure setting row, the stored TextValue is passed through the SecureText
        /// type's GetValueForLoad, then encrypted to TripleDes and written back into the entity.
        /// Rows that are not secure settings are left unchanged.
        /// </summary>
        internal virtual void EncryptSecureSysSettingValuesToTripleDes(EntityCollection entities)
        {
            DataValueType dataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("SecureText");
            foreach (Entity entity in entities) {
                if (!GetIsSecureSettings(entity)) {
                    continue;
                }
                string textValue = entity.GetTypedColumnValue<string>("TextValue");
                string textValueTripleDes = PasswordCryptoProvider.EncryptValueToTripleDes(dataValueType.GetValueForLoad(_userConnection, textValue));
                entity.SetColumnValue("TextValue", textValueTripleDes);
            }
        }

        /// <summary>
        /// Reverses EncryptSecureSysSettingValuesToTripleDes for one entity: it decrypts TextValue
        /// and converts it with GetValueForSave. Non-secure rows and empty values are left as they
        /// are.
        /// </summary>
        internal virtual void DecryptSecureSysSettingValuesFromTripleDes(Entity entity)
        {
            if (!GetIsSecureSettings(entity)) {
                return;
            }
            DataValueType dataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("SecureText");
            string encryptedTextValue = entity.GetTypedColumnValue<string>("TextValue");
            if (StringUtilities.IsNullOrEmpty(encryptedTextValue)) {
                return;
            }
            string textValue = PasswordCryptoProvider.DecryptValueFromTripleDes(encryptedTextValue);
            string textValueForSave = dataValueType.GetValueForSave(_userConnection, textValue) as string;
            entity.SetColumnValue("TextValue", textValueForSave);
        }

        /// <summary>
        /// Creates a new entity and fills it from one Row collection, one column object at a time.
        /// </summary>
        private Entity ReadDataEntity(DataReader reader, EntitySchema schema)
        {
            Entity result = schema.CreateEntity(_userConnection);
            reader.ReadInto();
            while (reader.ReadNextCollectionItem()) {
                ReadColumnValue(reader, result, schema);
            }
            reader.ReadOut();
            return result;
        }

        /// <summary>
        /// Expects the properties of a column object in this order: SchemaColumnUId, an optional
        /// ColumnName, Value, then DisplayValue only for lookup columns in non-localization
        /// schemas. The Read calls must match that order exactly.
        /// </summary>
        private void ReadColumnValue(DataReader dataReader, Entity entity, EntitySchema schema)
        {
            dataReader.ReadInto();
            EntitySchemaColumn column = GetEntitySchemaColumn(dataReader, schema);
            dataReader.Read();
            object value;
            try {
                value = GetColumnValue(dataReader, column);
                // Old version have null in Values.
                if (value != null && value.ToString() == "null") {
                    value = null;
                }
            } catch (FormatException ex) {
                throw new ArgumentException(string.Format(
                    new LocalizableString("DorraVex.Core", "PackageSchemaDataUtilities.Exception.ColumnValueInvalidFormat"),
                    column.Name, column.UId), ex);
            }
            dataReader.Read();
            string displayValue = null;
            bool shouldLoadDisplayValue = false;
            if (column != null) {
	            // Localization schemas never get a display value, even for lookup columns.
	            shouldLoadDisplayValue = column.IsLookupType && (schema.Kind != EntitySchemaKind.Localization);
                if (shouldLoadDisplayValue) {
                    displayValue = GetColumnDisplayValue(dataReader, column);
                    dataReader.Read();
                }
            } else {
                // An unknown column still moves the reader one property further before ReadOut,
                // and its value is dropped.
                dataReader.Read();
            }
            dataReader.ReadOut();
            if (column == null) {
                return;
            }
            // Lookups set the value and the display text together, binary columns go in as
            // streams, and everything else is set as a plain value.
            if (shouldLoadDisplayValue) {
                entity.SetColumnBothValues(column, value, displayValue);
            } else if (column.DataValueType is BinaryDataValueType) {
                entity.SetStreamValue(column.ColumnValueName, (Stream)value);
            } else {
                entity.SetColumnValue(column, value);
            }
        }

        /// <summary>
        /// Only SysSchema and SysPackage have a mapping; any other name yields Guid.Empty.
        /// </summary>
        private Guid GetLookupUIdValueForRead(string referenceSchemaName, Guid value)
        {
            switch (referenceSchemaName) {
                case "SysSchema":
                    return GetSysSchemaIdValueByUId(value);
                case "SysPackage":
                    return GetSysPackageIdValueByUId(value);
                default:
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns the GUID unchanged unless IsUsedUIdSchema applies, in which case it becomes the
        /// Id found for that UId.
        /// </summary>
        private object GetLookupValueForRead(EntitySchemaColumn column, Guid value)
        {
            object result = value;
            if (IsUsedUIdSchema(column)) {
                return GetLookupUIdValueForRead(column.ReferenceSchema.Name, value);
            }
            return result;
        }
        private object GetColumnValue(DataReader dataReader, EntitySchemaColumn column)
        {
            if (column == null) {
                return null;
            }
            // ColumnName is optional in the input, because it is written only when
            // SerializeColumnName is set, so it is skipped when present.
            if (dataReader.CurrentName == "ColumnName") {
                dataReader.Read();}
            if (dataReader.CurrentName != "Value") {
                throw new InvalidObjectStateException(string.Format(
                    new LocalizableString("DorraVex.Core", "PackageFileStorage.Exception.WrongProperty"),
                    "Value",
                    dataReader.CurrentName));
            }
            // GUID columns are parsed from text. For example, an empty string returns null, while
            // "1b4e28ba-2fa1-11d2-883f-0016d3cca427" becomes a Guid that may then be mapped
            // through GetLookupValueForRead.
            if (column.DataValueType is GuidDataValueType) {
                string textValue = dataReader.GetStringValue();
                if (string.IsNullOrEmpty(textValue)) {
                    return null;
                }
                return GetLookupValueForRead(column, new Guid(textValue));
            } else {
                return dataReader.GetValue(column.DataValueType.ValueType);
            }
        }

        /// <summary>
        /// Looks up the UId of the referenced row by its Id in the column's reference schema; a
        /// null value gives Guid.Empty without a query.
        /// </summary>
        private Guid GetLookupValueForWrite(EntitySchemaColumn column, object value)
        {
            if (value == null) {
                return Guid.Empty;
            }
            Select select = InitializeUIdByIdSelect();
            // Replaces the empty source name left by InitializeUIdByIdSelect with the column's
            // reference schema.
            select.SourceExpression.SchemaName = column.ReferenceSchema.Name;
            select.Parameters.FindByName(IdParameterName).Value = value;
            return select.ExecuteScalar<Guid>();
        }

        private void WriteSchemaColumnName(JsonDataWriter writer, string value)
        {
            if (SerializeColumnName) {
                writer.WriteValue("ColumnName", value, string.Empty);
            }
        }

        private bool GetIsSecureSettings(Entity entity)
        {
            // A row counts as a secure setting only if it belongs to SysSettingsValue, both
            // SysSettingsId and TextValue are loaded, and the referenced setting can be fetched
            // with value type SecureText. Each call queries the database once.
            if (entity.SchemaName != "SysSettingsValue" || !entity.GetIsColumnValueLoaded("SysSettingsId") || !entity.GetIsColumnValueLoaded("TextValue")) {
                return false;
            }
            SysSettings sysSettings = GetSysSettings();
            Guid sysSettingUId = entity.GetTypedColumnValue<Guid>("SysSettingsId");
            // FetchFromDB loads the shared settings object, so ValueTypeName describes the setting
            // just fetched.
            return sysSettings.FetchFromDB(sysSettingUId, true) && sysSettings.ValueTypeName == "SecureText";
        }

        /// <summary>
        /// Determines whether the specified entity column requires storing its value as GUID.
        /// </summary>
        private bool IsUsedUIdSchema(EntitySchemaColumn column)
        {
            return UseLookupUIdValue &&
            column.IsLookupType &&
            UseUIdSchemaNames.Contains(column.ReferenceSchema.Name);
        }

        /// <summary>
        /// Resolves a schema UId to the Id of a SysSchema row whose package belongs to the current
        /// workspace. If no row matches, ItemNotFoundException is thrown.
        /// </summary>
        private Guid GetSysSchemaIdValueByUId(Guid uidValue)
        {
            Select select = InitializeIdByUIdSysSchemaSelect();
            select.Parameters.GetByName(UIdParameterName).Value = uidValue;
            var result = select.ExecuteScalar<Guid>();
            if (GuidUtilities.IsEmpty(result)) {
                throw new ItemNotFoundException(result.ToString());
            }
            return result;
        }

        /// <summary>
        /// Resolves a package UId to a SysPackage Id within the current workspace. If no row
        /// matches, ItemNotFoundException is thrown.
        /// </summary>
        private Guid GetSysPackageIdValueByUId(Guid uidValue)
        {
            Select select = InitializeIdByUIdSysPackageSelect();
            select.Parameters.GetByName(UIdParameterName).Value = uidValue;
            var result = select.ExecuteScalar<Guid>();
            if (GuidUtilities.IsEmpty(result)) {
                throw new ItemNotFoundException(result.ToString());
            }
            return result;
        }

        private void WriteRow(JsonDataWriter writer, Entity entity, Guid columnUId)
        {
            // GetByUId is used here, unlike FindByUId on read, so every requested column UId must
            // exist in the entity's schema.
            EntitySchemaColumn column = entity.Schema.Columns.GetByUId(columnUId);
            DataValueType dataValueType = column.DataValueType;
            writer.WriteStartObject();
            WriteSchemaColumnUId(writer, columnUId);
            WriteSchemaColumnName(writer, column.Name);
            if (dataValueType is BinaryDataValueType) {
                Stream value = entity.GetStreamValue(column.ColumnValueName);
                writer.WriteValue("Value", value);
            } else if (dataValueType is GuidDataValueType) {
            	// A null GUID column is treated as Guid.Empty before it is cast or mapped.
            	object entityValue = entity.GetColumnValue(column.ColumnValueName) ?? Guid.Empty;
            	Guid value = IsUsedUIdSchema(column) ? GetLookupValueForWrite(column, entityValue) : (Guid)entityValue;
            	WriteGuidValue(writer, value);
                if (dataValueType is LookupDataValueType) {
                    object displayValue = null;
                    // The display text is written only when it was loaded; otherwise an empty
                    // default is written.
                    if (entity.ColumnValues.GetByName(column.DisplayColumnValueName).IsLoaded) {
                        displayValue = entity.GetColumnValue(column.DisplayColumnValueName);
                    }
                    writer.WriteValue("DisplayValue", typeof(string), displayValue, string.Empty);
                }
            } else if (dataValueType is DateTimeDataValueType) {
                object value = entity.GetColumnValue(column.ColumnValueName);
                // A null date is written with string as its type, because the typed branch would
                // need a value.
                Type valueType = value != null ? dataValueType.ValueType : typeof(string);
                // Time-only values are widened to today's date. For example, 14:30:05.250 is
                // written as today at 14:30:05, and the milliseconds are dropped.
                if (value is TimeSpan) {
                    TimeSpan tsValue = (TimeSpan)value;
                    value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, tsValue.Hours, tsValue.Minutes, tsValue.Seconds);
                }
                writer.WriteValue("Value", valueType, value, null);
            } else {
                object value = entity.GetColumnValue(column.ColumnValueName);
                writer.WriteValue("Value", dataValueType.ValueType, value, null);
            }
            writer.WriteFinishObject();
        }

        /// <summary>
        /// Built fresh for each call. The source is left empty, and the parameter value stays null
        /// until GetLookupValueForWrite fills in both.
        /// </summary>
        private Select InitializeUIdByIdSelect()
        {
            Select select = new Select(_userConnection)
                .Column("UId")
                .From(string.Empty)
                .Where("Id").IsEqual(new QueryParameter(IdParameterName, null)) as Select;
            select.InitializeParameters();
            return select;
        }

        private Select InitializeIdByUIdSysSchemaSelect()
        {
            Select select = new Select(_userConnection)
                .Top(1)
                .Column("SysSchema", "Id")
                .From("SysSchema")
                .InnerJoin("SysPackage").On("SysSchema", "SysPackageId").IsEqual("SysPackage", "Id")
                .Where("SysSchema", "UId").IsEqual(new QueryParameter(UIdParameterName, null))
                .And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(_userConnection.Workspace.Id))
                as Select;
            select.InitializeParameters();
            return select;
        }

        private Select InitializeIdByUIdSysPackageSelect()
        {
            Select select = new Select(_userConnection)
                .Top(1)
                .Column("Id")
                .From("SysPackage")
                .Where("SysWorkspaceId").IsEqual(Column.Parameter(_userConnection.Workspace.Id))
                .And("UId").IsEqual(new QueryParameter(UIdParameterName, null))
                as Select;
            select.InitializeParameters();
            return select;
        }

        #endregion

        #region Properties: Public

        /// <summary>
        /// Gets or sets a value indicating whether to serialize the column name.
        /// </summary>
        public bool SerializeColumnName
        {
            get;
            set;
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Serializes the primary column value into a string representation.
        /// </summary>
        /// <param name="columnUId">The unique identifier of the column.</param>
        /// <param name="value">The value to be serialized.</param>
        /// <returns>A string representation of the serialized value.</returns>
        public string GetSerializedPrimaryColumnValueString(Guid columnUId, Guid value)
        {
            // Writes a full PackageData document holding one row, then cuts out only that row
            // object.
            using (MemoryStream memoryStream = new MemoryStream()) {
                using (JsonDataWriter writer = new JsonDataWriter(DataWriterSettings, memoryStream)) {
                    writer.WriteStartCollection("PackageData");
                    writer.WriteStartObject();
                    writer.WriteStartCollection("Row");
                    WriteGuidRow(writer, columnUId, value);
                    writer.WriteFinishCollection();
                    writer.WriteFinishObject();
                    writer.WriteFinishCollection();
                }

                memoryStream.Position = 0;
                string resultWithoutWhiteSpace = StreamUtilities.GetContent(memoryStream);
                // The last '{' opens the innermost object, which is the row, and the first '}'
                // closes it. The substring is that single object, for example {"SchemaColumnUId":
                // ..., "Value": ...}.
                int rootIndex = resultWithoutWhiteSpace.LastIndexOf('{');
                int rootIndexCloseBrace = resultWithoutWhiteSpace.IndexOf('}');
                return resultWithoutWhiteSpace.Substring(rootIndex, rootIndexCloseBrace - rootIndex + 1);
            }
        }

        /// <summary>
        /// Reads the data form <paramref name="stream" /> and converts it to a list of entities.
        /// </summary>
        /// <param name="stream">The stream that contains the data to be read.</param>
        /// <param name="schema">The entity schema.</param>
        /// <returns>The collection of entities read from the stream.</returns>
        public ICollection<Entity> Deserialize(Stream stream, EntitySchema schema)
        {
            // The stream itself is not checked here, and disposing the StreamReader also closes
            // it.
            ValidateUtilities.CheckArgumentNull(schema, "schema");
            Collection<Entity> resultEntityList = new Collection<Entity>();
            using (StreamReader streamReader = new StreamReader(stream)) {
                using (JsonDataReader dataReader = new JsonDataReader(streamReader)) {
                    // Steps into the root PackageData collection; each item is one entity object
                    // whose Row collection ReadDataEntity reads.
                    dataReader.Read();
                    dataReader.ReadInto();
                    while (dataReader.ReadNextCollectionItem()) {
                        resultEntityList.Add(ReadDataEntity(dataReader, schema));
                    }
                    dataReader.ReadOut();
                }
            }
            return resultEntityList;
        }

        /// <summary>
        /// Serializes the entities to the provided stream.
        /// </summary>
        /// <param name="stream">The stream to which the entities will be serialized.</param>
        /// <param name="entities">The collection of entities to be serialized.</param>
        /// <param name="columnUIds">The collection of column UIDs to be included in the serialization.</param>
        public void Serialize(Stream stream, IEnumerable<Entity> entities, IEnumerable<Guid> columnUIds)
        {	
            // Rows are written in the order the entities arrive, and each row lists its columns in
            // the order of columnUIds.
            using (JsonDataWriter dataWriter = new JsonDataWriter(DataWriterSettings, stream)) {
		        dataWriter.WriteStartCollection("PackageData");
		        foreach (var entity in entities) {
		            dataWriter.WriteStartObject();
		            dataWriter.WriteStartCollection("Row");
		            foreach (var columnUid in columnUIds) {
		                WriteRow(dataWriter, entity, columnUid);
		            }
		            dataWriter.WriteFinishCollection();
		            dataWriter.WriteFinishObject();
		        }
		        dataWriter.WriteFinishCollection();
		    }
		}
		/// <summary>
		/// Serializes a collection of entities to a stream.
		/// </summary>
		/// <param name="stream">The stream to which the entities will be serialized.</param>
		/// <param name="entities">The collection of entities to be serialized.</param>
		/// <param name="descriptorColumns">The collection of descriptor columns for sorting the entities.</param>
		public void Serialize(Stream stream, IEnumerable<Entity> entities, IEnumerable<PackageSchemaDataColumnDescriptor> descriptorColumns)
		{	
		    // Columns are ordered first, and entities are then ordered using that column list
		    // before the first overload writes them.
		    IEnumerable<Guid> columnUIds = _packageSchemaDataSorter.SortColumns(descriptorColumns);
			IEnumerable<Entity> sortedEntities = _packageSchemaDataSorter.SortEntities(entities, columnUIds);
			Serialize(stream, sortedEntities, columnUIds);
		}
		#endregion
	}
}
