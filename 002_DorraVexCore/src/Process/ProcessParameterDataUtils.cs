/*
 * Turns text parameter values into typed values for the parameters of a process schema, and
 * converts between value types. InitializeParameterValues looks up each named parameter, converts
 * its text with GetValue, and hands every non-null result to a callback or a data writer. GetValue
 * picks a parser by the parameter's ValueType. JSON arrays become object lists or composite object
 * lists. Date and time text may be wrapped in macros; the regexes from GeneratorUtilities unwrap
 * it, keeping capture group 1. Parse gives Option-based parsing driven by the _parsers table, and
 * ConvertValue changes an already-typed value to a requested type.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.IO;
	using System.Linq;
	using System.Diagnostics;
	using System.Globalization;
	using DorraVex.Common;
	using Newtonsoft.Json;
	using DorraVex.Common.Json;
	using DorraVex.Common.Data;
	using Newtonsoft.Json.Linq;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	#endregion

	/// <summary>
	/// Утилиты для работы с данными процесса.
	/// </summary>
	internal static class ProcessParameterDataUtils
	{

		#region Fields: Private

		/// <summary>
		/// Lookup table for Parse; a type that is not listed gives None. DateTime and double always
		/// give Some or throw. TimeSpan gives None when the text does not match the time macro.
		/// Decimal and double use the invariant culture, so "1.5" parses as 1.5 whatever the
		/// current culture.
		/// </summary>
		private static readonly Dictionary<Type, Func<string,Option<object>>> _parsers = new Dictionary<Type, Func<string,Option<object>>> {
			{ typeof(DateTime), value => Option<object>.Some(ParseDateTimeValue(value)) },
			{ typeof(TimeSpan), ParseTimeValue },
			{ typeof(decimal), ParseDecimal },
			{ typeof(double), value => Option<object>.Some(ParseDouble(value)) }
		};
		/// <summary>
		/// Passed to Deserialize so that floating-point numbers in the parameter JSON are read as
		/// decimal rather than double; 0.1, for example, stays exact.
		/// </summary>
		private static readonly JsonSerializerSettings _settings = new() {
			FloatParseHandling = FloatParseHandling.Decimal
		};

		#endregion

		#region Methods: Private

		/// <summary>
		/// Converts text to the parameter's value type; a parameter of any other type gives null and is never
		/// written. A malformed value throws from the parse calls used here.
		/// </summary>
		private static object GetValue(ProcessSchemaParameter parameter, string sourceValue, bool useSerializableObjectJson)
		{
			Type dataValueType = parameter.DataValueType.ValueType;
			if (dataValueType == typeof(string)) {
				// Removes every leading and trailing double quote, so "\"abc\"" becomes "abc".
				return sourceValue.Trim('\"');
			}
			if (dataValueType == typeof(Guid)) {
				return new Guid(sourceValue);
			}
			if (dataValueType == typeof(int)) {
				return int.Parse(sourceValue);
			}
			if (dataValueType == typeof(decimal)) {
				return sourceValue.ValueAsType<decimal>();
			}
			if (dataValueType == typeof(double)) {
				return double.Parse(sourceValue);
			}
			if (dataValueType == typeof(DateTime)) {
				return ParseDateTimeValue(sourceValue);
			}
			if (dataValueType == typeof(bool)) {
				return bool.Parse(sourceValue);
			}
			if (dataValueType == typeof(LocalizableString)) {
				return new LocalizableString(sourceValue);
			}
			// Object lists and composite lists go through GetSerializableObject when the JSON flag
			// is set; otherwise BaseSerializableObjectUtilities deserializes the text.
			if (typeof(ISerializableObject).IsAssignableFrom(dataValueType)) {
				return useSerializableObjectJson ? GetSerializableObject(parameter, sourceValue)
					: BaseSerializableObjectUtilities.DeserializeFromJson(sourceValue);
			}
			return null;
		}

		private static CompositeObjectList<CompositeObject> GetCompositeObjectList(ProcessSchemaParameter parameter, string sourceValue)
		{
			ProcessSchemaNestedParameterCollection innerParameters = parameter.ItemProperties;
            // The text must deserialize to a JSON array, because the cast to JArray throws on any
            // other JSON value. Each element is built from the parameter's ItemProperties.
            return GetCompositeObjectList((JArray) sourceValue.Deserialize(_settings), innerParameters);
		}

		private static CompositeObjectList<CompositeObject> GetCompositeObjectList(JArray items, ProcessSchemaNestedParameterCollection innerParameters)
		{
			var objectList = new CompositeObjectList<CompositeObject>();
			foreach (JToken item in items)
			{
				var compositeObject = GetCompositeObject(innerParameters, item);
				objectList.Add(compositeObject);
			}
			return objectList;
		}

        private static IObjectList GetObjectList(string sourceValue)
        {
			// The list type is chosen from the first element only, and every later element is
			// converted to that same type. An empty array makes First throw
			// InvalidOperationException.
			List<JToken> tokens = ((JArray) sourceValue.Deserialize(_settings)).ToList();
			JToken firstToken = tokens.First();
			// For example, [1, 2] gives ObjectList<int>.
			if (firstToken.Type is JTokenType.Integer) {
                var intObjectList = new ObjectList<int>();
                foreach (JToken item in tokens) {
					intObjectList.Add(item.ToObject<int>());
                }
                return intObjectList;
            }
            if (firstToken.Type is JTokenType.String) {
				string firstTokenValue = firstToken.ToObject<string>();
                // If the first string parses as a Guid, the whole list is read as Guids; ["x",
                // "y"] falls through to ObjectList<string>.
                if (Guid.TryParse(firstTokenValue, out _)) {
                    var guidObjectList = new ObjectList<Guid>();
					foreach (JToken item in tokens) {
						guidObjectList.Add(item.ToObject<Guid>());
					}
                    return guidObjectList;
                }
                var stringObjectList = new ObjectList<string>();
				foreach (JToken item in tokens) {
					stringObjectList.Add(item.ToObject<string>());
				}
                return stringObjectList;
            }
			// Arrays that start with any other token kind go through ObjectList.Create with
			// untyped values.
			var objectList = new List<object>();
			foreach (JToken item in tokens) {
				object value = item.ToObject<object>();
				objectList.Add(value);
			}
            return ObjectList.Create(objectList);
        }

		private static CompositeObject GetCompositeObject(ProcessSchemaNestedParameterCollection innerParameters, JToken item)
		{	
			var compositeObject = new CompositeObject();
			// Only the declared child parameters are read. JSON properties that are not declared
			// are ignored, and declared ones that are absent are left unset on the object.
			foreach (ProcessSchemaParameter childParameter in innerParameters)
			{
				if (item.HasProperty(childParameter.Name))
				{
					JToken childValue = item[childParameter.Name];
					DataValueType dataValueType = childParameter.DataValueType;
					// Nested composite lists recurse with the child's own ItemProperties; every
					// other value is converted with ToObject to the child's ValueType.
					if (dataValueType.UId == DataValueType.CompositeObjectListDataValueTypeUId)
					{
						var childCollectionValue = GetCompositeObjectList((JArray)childValue, childParameter.ItemProperties);
						compositeObject[childParameter.Name] = childCollectionValue;
					}
					else
					{
						object childParameterValue = childValue.ToObject(dataValueType.ValueType);
						compositeObject[childParameter.Name] = childParameterValue;
					}
				}
			}
			return compositeObject;
		}
		
		private static bool TryParseDateValue(string sourceValue, out string result) 
		{
			// On failure the out value is the empty string; on success it is the text captured by
			// group 1 of the date macro regex.
			result = string.Empty;
			Match matchResult = GeneratorUtilities.GetRegexDateValueMacros().Match(sourceValue);
			if (matchResult.Success) 
			{
				result = matchResult.Groups[1].Value;
				return true;
			}
			return false;
		}

		private static bool TryParseDateTimeValue(string sourceValue, out string result)
		{
			result = string.Empty;
			Match matchResult = GeneratorUtilities.GetRegexDateTimeValueMacros().Match(sourceValue);
			if (matchResult.Success) 
			{
				result = matchResult.Groups[1].Value;
				return true;
			}
			return false;
		}

		private static bool TryParseTimeValue(string sourceValue, out string result)
		{
			result = string.Empty;
			Match matchResult = GeneratorUtilities.GetRegexTimeValueMacros().Match(sourceValue);
			if (matchResult.Success) 
			{
				result = matchResult.Groups[1].Value;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gives None instead of throwing when the text is not a time macro.
		/// </summary>
		private static Option<object> ParseTimeValue(string value)
		{
			if (!TryParseTimeValueFromConst(value, out TimeSpan result)) 
			{
				return Option<object>.None;
			}
			return Option<object>.Some(result);
		}

		private static Option<object> ParseDecimal(string value)
		{
			return Option<object>.Some(decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
		}

		private static double ParseDouble(string value)
		{
			return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);	
		}

		private static object GetStringValue(LocalizableString localizableString) 
		{
			if (!localizableString.HasValue) 
			{
				return string.Empty;
			}
			return localizableString.Value;
		}

		/// <summary>
		/// Values that are not decimal go through Convert.ChangeType with the invariant culture;
		/// for example, the int 5 becomes 5m and the string "2.5" becomes 2.5m.
		/// </summary>
		private static object ConvertToDecimalValue(object currentValue) 
		{
			if (currentValue is decimal)
			{
				return currentValue;
			}
			return Convert.ChangeType(currentValue, typeof(decimal), CultureInfo.InvariantCulture);
		}

		private static object ConvertToDoubleValue(object currentValue) 
		{
			if (currentValue is double)
			{
				return currentValue;
			}
			return Convert.ChangeType(currentValue, typeof(double), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Null stays null and a LocalizableString becomes its Value, or the empty string when it
		/// has none. Any other value is returned unchanged, so the cast in ConvertValue succeeds
		/// only if that value is already a string.
		/// </summary>
		private static object ConvertToStringValue(object currentValue)
		{
			if (currentValue == null) 
			{
				return null;
			}
			LocalizableString localizableString = currentValue as LocalizableString;
			if (localizableString == null) 
			{
				return currentValue;
			}
			return GetStringValue(localizableString);
		}

		/// <summary>
		/// Only a string is wrapped in a new LocalizableString; anything else, null included, is
		/// returned as it is.
		/// </summary>
		private static object ConvertToLocalizableStringValue(object currentValue) 
		{
			string stringValue = currentValue as string;
			if (stringValue == null) 
			{
				return currentValue;
			}
			return new LocalizableString(stringValue);		
		}

		#endregion

		#region Methods: Internal

		internal static ISerializableObject GetSerializableObject(ProcessSchemaParameter parameter, string sourceValue) 
		{
            // Parameters whose type implements IObjectList get a flat typed list. All other
            // serializable types are read as a list of composite objects.
            if (typeof(IObjectList).IsAssignableFrom(parameter.DataValueType.ValueType))
            {
                return GetObjectList(sourceValue);
            }
			return GetCompositeObjectList(parameter, sourceValue);
		}

		internal static T ConvertValue<T>(object objectValue)
		{
			Type resultType = typeof(T);
			if (resultType == typeof(decimal))
			{
				return (T)ConvertToDecimalValue(objectValue);
			}
			if (resultType == typeof(double))
			{
				return (T)ConvertToDoubleValue(objectValue);
			}
			if (resultType == typeof(string))
			{
				return (T)ConvertToStringValue(objectValue);
			}
			if (resultType == typeof(LocalizableString))
			{
				return (T)ConvertToLocalizableStringValue(objectValue);
			}
			// Any other target type is a plain cast, so the object must already hold exactly T or
			// a type that casts to it.
			return (T)objectValue;
		}

		#endregion

		#region Methods: Public

		public static void InitializeParameterValues(IReadOnlyDictionary<string, string> parameterValues, BaseProcessSchema processSchema, IDataWriter parametersDataWriter, bool useSerializableObjectJson) {
			// Writes each converted value under the parameter's name and type, together with the
			// type's default value from ReflectionUtilities.GetDefValue.
			InitializeParameterValues(parameterValues, processSchema, useSerializableObjectJson, (parameter, value) => {
				Type dataValueType = parameter.DataValueType.ValueType;
				parametersDataWriter.WriteValue(parameter.Name, dataValueType, value,
					ReflectionUtilities.GetDefValue(dataValueType));
			});
		}

		/// <summary>
		/// Gives each value, converted to its parameter's type, to <paramref name="setValue"/>; a compiled process
		/// sets its properties with it.
		/// </summary>
		public static void InitializeParameterValues(IReadOnlyDictionary<string, string> parameterValues, BaseProcessSchema processSchema, bool useSerializableObjectJson, Action<ProcessSchemaParameter, object> setValue) {
			ProcessSchemaParameterCollection processSchemaParameterCollection = processSchema.ForceGetParameters();
			foreach (KeyValuePair<string, string> pair in parameterValues) {
				string parameterValue = pair.Value;
				// A null or empty value is skipped, so the parameter receives nothing from this
				// call.
				if (parameterValue.IsNullOrEmpty()) {
					continue;
				}
				string parameterName = pair.Key;
				ProcessSchemaParameter processSchemaParameter = processSchemaParameterCollection.FindByName(parameterName);
				// An unknown parameter name is logged as a warning with the schema name, and the
				// remaining values are still processed.
				if (processSchemaParameter == null) {
					CommonProcessUtilities.ProcessLog.
						WarnFormat((string)new LocalizableString("DorraVex.Core",
							"ProcessEngine.Exception.ParameterNotFoundBy.Name"), parameterName, processSchema.Name);
					continue;
				}
				object value = GetValue(processSchemaParameter, parameterValue, useSerializableObjectJson);
				// A null result means the parameter's type is not handled by GetValue, and such a
				// value is never passed on.
				if (value != null) {
					setValue(processSchemaParameter, value);
				}
			}
		}

		public static DateTime ParseDateTimeValue(string stringValue) 
		{
			// The date macro is tried before the date-time macro; text that matches neither is
			// parsed as it stands.
			if (TryParseDateValue(stringValue, out string result) || 
				TryParseDateTimeValue(stringValue, out result)) 
			{
				stringValue = result;
			}
			// DateTime.Parse uses the current culture. SpecifyKind then marks the result as Local
			// without shifting its clock value.
			return DateTime.SpecifyKind(DateTime.Parse(stringValue), DateTimeKind.Local);
		}

		public static bool TryParseDateValueFromConst(string parameterConstValue, out DateTime result) 
		{
			if (ProcessParameterDataUtils.TryParseDateValue(parameterConstValue, out string parsedResult)) 
			{
				// The time part is dropped with .Date; when the text does not match, the result is
				// DateTime.MinValue.
				result = Convert.ToDateTime(parsedResult).Date;
				return true;
			}
			result = DateTime.MinValue;
			return false;
		}

		public static bool TryParseDateTimeValueFromConst(string parameterConstValue, out DateTime result)
		{
			if (ProcessParameterDataUtils.TryParseDateTimeValue(parameterConstValue, out string parsedResult))
			{
				result = Convert.ToDateTime(parsedResult);
				return true;
			}
			result = DateTime.MinValue;
			return false;
		}

		public static bool TryParseTimeValueFromConst(string parameterValue, out TimeSpan result) 
		{
			if (TryParseTimeValue(parameterValue, out string parsedResult)) 
			{
				// Only the TimeOfDay of the parsed text is kept; when the text does not match, the
				// result is TimeSpan.MinValue.
				result = Convert.ToDateTime(parsedResult).TimeOfDay;
				return true;
			}
			result = TimeSpan.MinValue;
			return false;
		}

        public static Option<object> Parse(string value, Type type)
        {
            if (!_parsers.TryGetValue(type, out Func<string, Option<object>> parser))
            {
                return Option<object>.None;
            }

            return parser(value);
        }

        #endregion

	}

}
