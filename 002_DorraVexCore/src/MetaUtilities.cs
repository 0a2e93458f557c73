/*
 * Turns an item's stored meta data into readable JSON, and reads property ids from attributes.
 * GetReadableMetaItemMetaData serializes the item through WriteMetaData into a JSON string.
 * GetReadableMetaData then resolves the design-mode descriptor of the item's type into a map from
 * stored property names to display names. ConvertMetaNamesToReadable renames the parsed properties
 * in place, recursing into nested objects and arrays. GetObjectPropertyUId separately reads the
 * MetaTypePropertyAttribute id of a named property by reflection.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.IO;
	using System.CodeDom.Compiler;
	using System.Reflection;

	using DorraVex.Core.DI;
	using DorraVex.Core.Process;
	using DorraVex.Common;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using DorraVex.Common.Json;
	using Microsoft.Extensions.DependencyInjection;

	/// <summary>
	/// Операции с мета данными.
	/// </summary>
	public static class MetaUtilities
	{
		/// <summary>
		/// JProperty.Name has no setter, so renaming a property in place is done by writing its
		/// private name field through reflection.
		/// </summary>
		private static readonly FieldInfo _propertyNameFiledMemberInfo =
			typeof(JProperty).GetField("_name", BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>
		/// The same map is applied at every depth; names missing from it keep their text but still
		/// pass through ToLowerCamelCase when asked. Inside arrays only object elements are
		/// visited, so objects within nested arrays keep their names.
		/// </summary>
		private static void ConvertMetaNamesToReadable(JEnumerable<JProperty> jsonData,
			Dictionary<string, DesignModePropertyMapItem> metaPropertyNameMap, bool toLowerCamelCase = false) {
			foreach (JProperty jsonProperty in jsonData) {
				string propName = jsonProperty.Name;
				if (metaPropertyNameMap.ContainsKey(propName)) {
					propName = metaPropertyNameMap[propName].Name;
				}
				_propertyNameFiledMemberInfo.SetValue(jsonProperty, toLowerCamelCase ? propName.ToLowerCamelCase() : propName);
				if (jsonProperty.Value.Type == JTokenType.Object) {
					ConvertMetaNamesToReadable(jsonProperty.Value.Children<JProperty>(), metaPropertyNameMap, toLowerCamelCase);
				}
				if (jsonProperty.Value.Type == JTokenType.Array) {
					foreach (JToken item in jsonProperty.Value) {
						if (item.Type == JTokenType.Object) {
							ConvertMetaNamesToReadable((item).Children<JProperty>(), metaPropertyNameMap, toLowerCamelCase);
						}
					}
				}
			}
		}

		#region Methods: Public

		/// <summary>
		/// Получить значение атрибута <see cref="MetaTypePropertyAttribute"/> свойства объекта.
		/// </summary>
		/// <param name="source">Объект источник.</param>
		/// <param name="propertyName">Имя свойства.</param>
		/// <exception cref="InvalidObjectStateException"></exception>
		public static Guid GetObjectPropertyUId(object source, string propertyName) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			if (string.IsNullOrEmpty(propertyName)) {
				throw new ArgumentNullOrEmptyException("propertyName");
			}
			// GetProperty matches the name case-sensitively among public properties, so a name in
			// the wrong case ends in the not-exists exception.
			PropertyInfo info = source.GetType().GetProperty(propertyName);
			if (info == null) {
				string type = source.GetType().ToString();
				throw new InvalidObjectStateException(
					string.Format(new LocalizableString("DorraVex.Core", "MetaUtilities.Exception.NotExists.Property"), type, propertyName));
			}
			// Inherited attributes count too; only the first one found supplies the id, and a
			// property without the attribute throws instead of returning Guid.Empty.
			object[] attributes = info.GetCustomAttributes(typeof(MetaTypePropertyAttribute), true);
			if (attributes == null || attributes.Length == 0) {
				string type = source.GetType().ToString();
				throw new InvalidObjectStateException(string.Format(
					new LocalizableString("DorraVex.Core", "MetaUtilities.Exception.NotExists.MetaTypeProperty"), type,
					propertyName));
			}
			return ((MetaTypePropertyAttribute)attributes[0]).UId;
		}

		/// <summary>
		/// Получение читаемого вида <see cref="MetaItem"/>.
		/// </summary>
		/// <param name="userConnection">Пользовательское подключение.</param>
		/// <param name="metaItem">Мета <see cref="MetaItem"/>, с которым работаем.</param>
		/// <param name="toLowerCamelCase"> Преобразовать имена свойств в camelCase.</param>
		public static string GetReadableMetaItemMetaData(UserConnection userConnection, MetaItem metaItem, bool toLowerCamelCase) {
			StringBuilder sb = new StringBuilder();
			JsonDataWriterSettings writeSettings = new JsonDataWriterSettings {
				WriteDefValues = true,
				WriteStringNullAsValue = false,
				QuoteName = true
			};
			using (StringWriter stringWriter = new StringWriter(sb)) {
				// Both using blocks close before sb is read, so the writer has finished its output
				// by then.
				using (ProcessJsonDataWriter writer = new ProcessJsonDataWriter(writeSettings, stringWriter)) {
					metaItem.WriteMetaData(writer);
				}
			}
			string jsonMetaData = sb.ToString();
			jsonMetaData = GetReadableMetaData(userConnection, jsonMetaData, metaItem.GetType(), toLowerCamelCase);
			jsonMetaData = jsonMetaData.FormatJsonString(Formatting.Indented);
			return jsonMetaData;
		}

		/// <summary>
		/// Преобразует <paramref name="metaData"/> из формата хранения мета данных в читаемый формат.
		/// </summary>
		/// <param name="metaData">Мета данные в формате хранения.</param>
		/// <param name="type">Тип объекта.</param>
		/// <param name="userConnection">Текущее пользовательское подключение.</param>
		/// <param name="toLowerCamelCase">Преобразовать имена свойств в camelCase.</param>
		/// <returns>Мета данные в читаемом формате.</returns>
		public static string GetReadableMetaData(UserConnection userConnection, string metaData, Type type, bool toLowerCamelCase) {
			var resolver = new DesignModeClassResolver();
			DesignModeClassDescriptor descriptor = resolver.ResolveClass(type,
				userConnection.Workspace, DesignModeItemKind.All, DesignModeUsageType.Available);
			var metaPropertyNameMap = new Dictionary<string, DesignModePropertyMapItem>();
			descriptor.GetMetaPropertyNameMap(resolver, metaPropertyNameMap);
			// DateParseHandling.None keeps date-like strings as plain strings, so their text is
			// serialized back unchanged.
			JsonSerializerSettings settings = new JsonSerializerSettings {
				DateParseHandling = DateParseHandling.None
			};
			// The cast requires the meta data to be a JSON object at its top level.
			var dataObject = (JObject)DorraVex.Common.Json.Json.Deserialize(metaData, settings);
			ConvertMetaNamesToReadable(dataObject.Children<JProperty>(), metaPropertyNameMap, toLowerCamelCase);
			return (DorraVex.Common.Json.Json.Serialize(dataObject));
		}

		#endregion
	}
}
