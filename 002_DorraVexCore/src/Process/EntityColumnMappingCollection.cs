/*
 * Maps entity columns, identified by schema UId and column meta path, to process parameter values,
 * and converts these mappings between forms. A collection can be built from a dictionary,
 * deserialized from a JSON string or from a parameter value, or cast from a localizable values
 * list. ToLocalizableList splits each item into a serialized parameterValue plus separately
 * stored, possibly localizable value and display value entries, and the explicit cast joins them
 * again. EntityColumnMappingItem resolves its schema and column through the UserConnection's
 * EntitySchemaManager, and EntityColumnMappingValues uses those columns to sort mappings into
 * ready values and meta paths that still have to be fetched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorraVex.Common;
using DorraVex.Common.Json;
using Newtonsoft.Json;

namespace DorraVex.Core.Process
{
	/// <summary>
	/// Represents a typed collection of EntityColumnMappingItem.
	/// </summary>
	public class EntityColumnMappingCollection : Collection<EntityColumnMappingItem>
	{
		#region Constructor: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityColumnMappingCollection"/> class.
		/// </summary>
		public EntityColumnMappingCollection()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityColumnMappingCollection"/> class.
		/// </summary>
		public EntityColumnMappingCollection(Dictionary<string, ProcessSchemaParameterValue> columnsInfo,
			Guid entitySchemaUId)
			: this()
		{
			// Each dictionary entry becomes one item: its key becomes the column meta path, its
			// value the parameter value, and all items share the given schema UId.
			columnsInfo.ForEach(columnValuePair => {
				Add(new EntityColumnMappingItem {
					SchemaUId = entitySchemaUId,
					ColumnMetaPath = columnValuePair.Key,
					Value = columnValuePair.Value
				});
				});
		}
		
		#endregion

		#region Methods: Private


		/// <summary>
		/// Create custom JsonSerializerSettings
		/// </summary>
		private static JsonSerializerSettings CreateJsonSerializerSettings() {
			// TypeNameHandling.All writes a type name for every object, with simple assembly
			// names, so that deserialization can restore the concrete types.
			return new JsonSerializerSettings {
				TypeNameHandling = TypeNameHandling.All,
				TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
			};
		}

		/// <summary>
		/// Serialize object
		/// </summary>
		private static string SerializeObject(object value) {
			JsonSerializerSettings settings = CreateJsonSerializerSettings();
			return JsonConvert.SerializeObject(value, Formatting.None, settings);
		}

		#endregion
		
		#region Conversions: Implicit and Explicit

		/// <summary>
		/// Convert list to  EntityColumnMappingCollection
		/// </summary>
		/// <param name="localizableList">List of localizable values</param>
		/// <returns>An EntityColumnMappingCollection</returns>
		public static explicit operator EntityColumnMappingCollection(LocalizableParameterValuesList localizableList)
		{
			// A null list yields an empty collection, never null.
			if (localizableList == null) {
				return new EntityColumnMappingCollection();
			}
			var mappingItemCollection = new EntityColumnMappingCollection();
			foreach (LocalizableParameterValues localizableEntityMapping in localizableList) {
				// Entries named parameterValue, columnMetaPath and schemaUId are required; value
				// is required only when parameterValue deserializes, and displayValue is optional.
				var ppValue = localizableEntityMapping["parameterValue"];
				ValidateUtilities.CheckDependencyNull(ppValue, "EntityColumnMappingCollection[parameterValue]");
				// The stored parameterValue has blank Value and DisplayValue (see
				// ToLocalizableList); they are filled again from the separate entries below.
				var parameterValue = Json.Deserialize(ppValue.Value, typeof(ProcessSchemaParameterValue)) as ProcessSchemaParameterValue;
				// If the JSON does not yield a ProcessSchemaParameterValue, the item is still
				// added, with a null Value.
				if (parameterValue != null) {
					var value = localizableEntityMapping["value"];
					var displayValue = localizableEntityMapping["displayValue"];
					ValidateUtilities.CheckDependencyNull(value, "EntityColumnMappingCollection[value]");
					parameterValue.Value = value.Value;
					// A missing displayValue entry becomes an empty string.
					parameterValue.DisplayValue = displayValue == null ? string.Empty : displayValue.Value;
				}
				var columnMetaPath = localizableEntityMapping["columnMetaPath"];
				var schemaUId = localizableEntityMapping["schemaUId"];
				ValidateUtilities.CheckDependencyNull(columnMetaPath, "EntityColumnMappingCollection[columnMetaPath]");
				ValidateUtilities.CheckDependencyNull(schemaUId, "EntityColumnMappingCollection[schemaUId]");
				mappingItemCollection.Add(new EntityColumnMappingItem {
					ColumnMetaPath = columnMetaPath.Value,
					SchemaUId = new Guid(schemaUId.Value),
					Value = parameterValue
				});
			}
			return mappingItemCollection;
		}

		#endregion

		#region Methods: Public

		
		/// <summary>
		/// Convert parameter value to EntityColumnMappingCollection
		/// </summary>
		/// <param name="sourceValue">Process parameter</param>
		/// <returns>An EntityColumnMappingCollection</returns>
		public static EntityColumnMappingCollection DeserializeValue(ProcessSchemaParameterValue sourceValue) {
			// A localizable collection value takes priority over the plain string and goes through
			// the explicit cast above.
			if (sourceValue.LocalizableCollectionValue != null) {
				return (EntityColumnMappingCollection)sourceValue.LocalizableCollectionValue;
			}
			return DeserializeValue(sourceValue.Value);
		}

		/// <summary>
		/// Convert diagram string to EntityColumnMappingCollection
		/// </summary>
		/// <param name="value">Diagram value</param>
		/// <returns>An EntityColumnMappingCollection</returns>
		public static EntityColumnMappingCollection DeserializeValue(string value) {
			// Null or empty text gives an empty collection.
			if (StringUtilities.IsNullOrEmpty(value)) {
				return new EntityColumnMappingCollection();
			}
			// The "as" cast returns null if the JSON yields some other type.
			return Json.Deserialize(value, typeof(EntityColumnMappingCollection)) as EntityColumnMappingCollection;
		}

		/// <summary>
		/// Serialize EntityColumnMappingCollection
		/// </summary>
		/// <returns>Serialized <see cref="EntityColumnMappingCollection"/></returns>
		public string SerializeValue() {
			return SerializeObject(this);
		}
		
		/// <summary>
		/// Convert to list of localizable values
		/// </summary>
		/// <param name="dataValueTypeManager">Data value type manager</param>
		public LocalizableParameterValuesList ToLocalizableList(DataValueTypeManager dataValueTypeManager) {
			// Throws when the manager is null, since the data value type lookup below needs it.
			ValidateUtilities.CheckArgumentNull(dataValueTypeManager, "dataValueTypeManager");
			var localizableValueList = new LocalizableParameterValuesList();
			foreach (EntityColumnMappingItem valueItem in this) {
				ProcessSchemaParameterValue value = valueItem.Value;
				string reservedValue = value.Value;
				string reservedDisplayValue = value.DisplayValue;
				// Value and DisplayValue are blanked so the serialized parameterValue carries only
				// metadata; they are stored separately as possibly localizable entries. The
				// blanked values are restored after serialization, so the items keep them.
				value.Value = string.Empty;
				value.DisplayValue = string.Empty;
				string valueToSave = SerializeObject(value);
				value.Value = reservedValue;
				value.DisplayValue = reservedDisplayValue;
				// Manual productivity optimization.
				bool isLocaizable = !value.IsFormula;
				// Formulas are never localizable; for other values the data value type is looked
				// up, and an unknown type or a non-localizable-text type also gives false.
				if (isLocaizable) {
					DataValueType dataValueType = dataValueTypeManager.FindInstanceByUId(value.DataValueTypeUId);
					isLocaizable = dataValueType != null && dataValueType.IsLocalizableText;
				}
				// The third element of each entry is the localizable flag, so only value and
				// displayValue can be localizable, e.g. a constant value whose type is localizable
				// text.
				var localizableCollectionValue = new LocalizableParameterValues {
					{ "columnMetaPath", valueItem.ColumnMetaPath, false },
					{ "schemaUId", valueItem.SchemaUId, false },
					{ "value", reservedValue, isLocaizable },
					{ "displayValue", reservedDisplayValue, isLocaizable },
					{ "parameterValue", valueToSave, false },
				};
				localizableValueList.Add(localizableCollectionValue);
			}
			return localizableValueList;
		}

		#endregion
	}
	
	#region Class: EntityColumnMappingItem

	/// <summary>
	/// One mapping of an entity column to a process parameter value.
	/// </summary>
	public class EntityColumnMappingItem
	{
		public Guid SchemaUId { get; set; }
		public string ColumnMetaPath { get; set; }
		public ProcessSchemaParameterValue Value { get; set; }

		private static Guid GetPackageUId(ProcessSchema processSchema)
		{
			// The owner schema's package is preferred; the process schema's own package is used
			// when OwnerSchema is null.
			return processSchema.OwnerSchema?.PackageUId ?? processSchema.PackageUId;
		}

		public Entities.EntitySchemaColumn GetSchemaColumnByMetaPath(UserConnection userConnection,
			ProcessSchema schema) {
			var packageUId = GetPackageUId(schema);
			Entities.EntitySchemaColumn schemaColumn = GetSchemaColumnByMetaPath(userConnection, packageUId);
			return schemaColumn;
		}

		public Entities.EntitySchemaColumn GetSchemaColumnByMetaPath(UserConnection userConnection, Guid packageUId) {
			Entities.EntitySchemaColumn schemaColumn = GetSchema(userConnection, packageUId)
				.GetSchemaColumnByMetaPath(ColumnMetaPath);
			return schemaColumn;
		}

		/// <summary>
		/// Loads the entity schema from metadata in the context of the given package.
		/// </summary>
		public Entities.EntitySchema GetSchema(UserConnection userConnection, Guid packageUId) {
			Entities.EntitySchema entitySchema = userConnection.EntitySchemaManager
				.GetInstanceFromMetaData(SchemaUId, userConnection, packageUId);

			return entitySchema;
		}
	}

	#endregion

	#region Class: EntityColumnMappingValues
	
	public class EntityColumnMappingValues
	{
		#region Constructor: Public

		/// <summary>
		/// Keeps the passed dictionaries themselves, so later changes to them show through Values
		/// and FetchMetaPathes.
		/// </summary>
		public EntityColumnMappingValues(Dictionary<string, object> values, Dictionary<string, string> fetchMetaPaths) {
			Values = values;
			FetchMetaPathes = fetchMetaPaths;
		}

		public EntityColumnMappingValues(UserConnection userConnection, Guid packageUId,
			EntityColumnMappingCollection mappingCollection, string parameterName,
				Func<string, object> getColumnValueFunc) {
			Values = new Dictionary<string, object>();
			FetchMetaPathes = new Dictionary<string, string>();
			// Each mapping is sorted by its value source; Dictionary.Add throws ArgumentException
			// if two mappings have the same column meta path.
			foreach (EntityColumnMappingItem entityColumnMapping in mappingCollection) {
				Entities.EntitySchemaColumn column = entityColumnMapping.GetSchemaColumnByMetaPath(userConnection,
					packageUId);
				// E.g. parameter "RecordData" and column "Name" give "_recordData_Name", the name
				// passed to getColumnValueFunc.
				string fieldName = GenerateEntityColumnMappingFieldName(parameterName, column.Name);
				string columnMetaPath = entityColumnMapping.ColumnMetaPath;
				string metaPath = entityColumnMapping.Value.Value;
				// Constant values are stored as they are, computed sources are read through the
				// callback, entity mappings keep their meta path for a later fetch, and any other
				// source is left out of both dictionaries.
				switch (entityColumnMapping.Value.Source) {
					case ProcessSchemaParameterValueSource.ConstValue:
						Values.Add(columnMetaPath, metaPath);
						break;
					case ProcessSchemaParameterValueSource.Mapping:
					case ProcessSchemaParameterValueSource.Script:
					case ProcessSchemaParameterValueSource.SystemValue:
					case ProcessSchemaParameterValueSource.SystemSetting:
					case ProcessSchemaParameterValueSource.SamplingEntityMapping:
						object value = getColumnValueFunc.Invoke(fieldName);
						Values.Add(columnMetaPath, value);
						break;
					case ProcessSchemaParameterValueSource.EntityMapping:
						FetchMetaPathes.Add(columnMetaPath, metaPath);
						break;
				}
			}
		}

		#endregion
		

		#region Properties: Public

		/// <summary>
		/// Gets entity column data
		/// <value>Key - column metapath, value - column value</value>
		/// </summary>
		public Dictionary<string, object> Values { get; private set; }

		/// <summary>
		/// Gets entity column fetch metapath
		/// <value>Key - column metapath, value - fetch metapath</value>
		/// </summary>
		public Dictionary<string, string> FetchMetaPathes { get; private set; }

		#endregion
		
		#region Methods: Private

		/// <summary>
		/// Lower-camel-cases the parameter name and appends the column name unchanged after an
		/// underscore.
		/// </summary>
		private string GenerateEntityColumnMappingFieldName(string parameterName, string columnName) {
			return "_" + StringUtilities.ToLowerCamelCase(parameterName) + "_" + columnName; 
		}

		#endregion
		
	}
	#endregion

}
