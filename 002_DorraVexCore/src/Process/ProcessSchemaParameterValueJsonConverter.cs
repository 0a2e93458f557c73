namespace DorraVex.Core.Process {
	using System;
	using Common.Json;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	
	/// <summary>
	/// Конвертер источника значения параметра схемы бизнес-процесса с произвольной настройкой сериализации.
	/// </summary>
	public class ProcessSchemaParameterValueJsonConverter : DorraVexJsonConverter {
		#region Methods: Private

		private static void WriteControlImage(JsonWriter writer, object source) {
			// A null or foreign object writes nothing at all, not even a JSON null.
			if (source == null || !(source is ProcessSchemaParameterValue)) {
				return;
			}
			if (writer == null) {
				return;
			}
			var value = source as ProcessSchemaParameterValue;
			writer.WriteStartObject();
			writer.WritePropertyName("source");
			// Source is written as its enum name, not as its number.
			writer.WriteRawValue(Common.Json.Json.Serialize(value.Source.ToString()));
			writer.WritePropertyName("value");
			writer.WriteRawValue(Common.Json.Json.Serialize(value.Value));
			writer.WritePropertyName("displayValue");
			writer.WriteRawValue(Common.Json.Json.Serialize(value.DisplayValue));
			writer.WritePropertyName("dataValueTypeUId");
			writer.WriteRawValue(Common.Json.Json.Serialize(value.DataValueTypeUId));
			writer.WritePropertyName("referenceSchemaUId");
			writer.WriteRawValue(Common.Json.Json.Serialize(value.ReferenceSchemaUId));
			writer.WritePropertyName("schemaManagerName");
			writer.WriteRawValue(Common.Json.Json.Serialize(value.SchemaManagerName));
			writer.WritePropertyName("schemaUId");
			writer.WriteRawValue(Common.Json.Json.Serialize(value.SchemaUId));
			writer.WriteEndObject();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Выполняет сериализацию параметра схемы бизнес-процесса в формат JSON.
		/// </summary>
		/// <param name="writer">Средство для записи в JSON.</param>
		/// <param name="value">Объект для сериализации.</param>
		/// <param name="serializer">Сериализатор для конвертера.</param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			ProcessSchemaParameterValueJsonConverter.WriteControlImage(writer, value);
		}

		/// <summary>
		/// Десериализация параметра схемы бизнес-процесса из формата JSON не поддерживается.
		/// </summary>
		/// <param name="reader">Средство чтения из JSON.</param>
		/// <param name="objectType">Объект для десериализации.</param>
		/// <param name="existingValue">Существующее значение свойства.</param>
		/// <param name="serializer">Десериализатор для конвертера.</param>
		/// <returns>
		/// Объект для десериализации.
		/// </returns>
		/// <exception cref="NotSupportedException">Всегда.</exception>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
			JsonSerializer serializer) {
			// The designer JSON can only be written; reading it back goes through other code.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Определяет, можно ли преобразовывать объект заданного типа.
		/// </summary>
		/// <param name="objectType">Тип десериализуемого/сериализуемого объекта.</param>
		/// <returns>
		/// <c>true</c>, если можно преобразовывать объекты заданного типа, в противном случае — <c>false</c>.
		/// </returns>
		public override bool CanConvert(Type objectType) {
			// Derived value types are handled too.
			return typeof (ProcessSchemaParameterValue).IsAssignableFrom(objectType);
		}

		#endregion
	}
}
