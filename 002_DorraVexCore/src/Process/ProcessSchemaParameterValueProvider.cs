namespace DorraVex.Core.Process {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Common.Json;
	using DorraVex.Core.Factories;
	using Newtonsoft.Json;

	/// <summary>
	/// Предоставляет источник значения схемы бизнес-процесса.
	/// </summary>
	/// <seealso cref="DorraVex.Core.Process.WebServiceDesignModeValuesProvider" />
	public class ProcessSchemaParameterValueProvider : WebServiceDesignModeValuesProvider {
		#region Fields: Private

		private Guid _dataValueTypeUId;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает маршрут к сервису получения данных.
		/// </summary>
		/// <value>
		/// Маршрут к сервису получения данных.
		/// </value>
		public override string DataService {
			get { return "Services/DataService"; }
		}

		/// <summary>
		/// Возвращает наименование метода, выполняющего операцию получения данных.
		/// </summary>
		/// <value>
		/// Наименование метода, выполняющего операцию получения данных.
		/// </value>
		public override string DataGetMethod {
			get { return "GetControlImageProperty"; }
		}

		/// <summary>
		/// Возвращает наименование метода, выполняющего операцию получения системного значения, используемого
		/// в качестве источника значения параметра схемы бизнес-процесса.
		/// </summary>
		/// <value>
		/// Наименование метода, выполняющего операцию получения системного значения, используемого
		/// в качестве источника значения параметра схемы бизнес-процесса.
		/// </value>
		public virtual string GetSysValueMethod {
			get { return "GetFilteredSystemValuesSources"; }
		}

		/// <summary>
		/// Возвращает наименование метода, выполняющего операцию получения системной настройки, используемой
		/// в качестве источника значения параметра схемы бизнес-процесса.
		/// </summary>
		/// <value>
		/// Наименование метода, выполняющего операцию получения системной настройки, используемой
		/// в качестве источника значения параметра схемы бизнес-процесса.
		/// </value>
		public virtual string GetSysSettingMethod {
			get { return "GetEntitySchemaColumnDefSettingsValueSources"; }
		}

		public string XType {
			get { return "processschemaparametervalueprovider"; }
		}

		/// <summary>
		/// Предоставляет доступ к идентификатору типа источника значения.
		/// </summary>
		/// <value>Идентификатор типа источника значения.</value>
		public Guid DataValueTypeUId {
			get { return _dataValueTypeUId; }
			set { _dataValueTypeUId = value; }
		}
		#endregion

		#region Methods: Public
		
		/// <summary>
		/// Выполняет сериализацию сведений об источнике значения.
		/// </summary>
		/// <param name="userConnection">Подключение к приложению.</param>
		/// <param name="sourceObject">Объект, предоставляющий источник значения.</param>
		/// <param name="valueType">Тип источника значения.</param>
		/// <param name="designValue">Сериализуемое значение.</param>
		/// <param name="value">Сериализованное значение.</param>
		/// <param name="displayValue">Отображаемое значение.</param>
		public override void SerializeValue(UserConnection userConnection, object sourceObject, Type valueType,
			object designValue, out object value,
			out string displayValue) {
			// A null value gives a null JSON value and an empty display text.
			if (designValue == null) {
				value = null;
				displayValue = string.Empty;
				return;
			}
			var stringWriter = new StringWriter(CultureInfo.InvariantCulture);
			var jsonWriter = new JsonTextWriter(stringWriter) {
				QuoteName = false
			};
			// Any designValue that is not a ProcessSchemaParameterValue throws
			// InvalidCastException here.
			var controlImageValue = (ProcessSchemaParameterValue) designValue;
			displayValue = controlImageValue.Source.ToString();
			var jsonConverter = new ProcessSchemaParameterValueJsonConverter();
			// The type is resolved before serializing so that the DataValueTypeUId written out
			// comes from the resolved type.
			if (controlImageValue.DataValueType == null) {
				controlImageValue.DataValueType = userConnection.DataValueTypeManager
					.GetInstanceByUId(controlImageValue.DataValueTypeUId);
			}
			// The converter ignores the serializer, so passing null is enough. Property names are
			// written without quotes.
			jsonConverter.WriteJson(jsonWriter, designValue, null);
			value = stringWriter.GetStringBuilder().ToString();
		}

		/// <summary>
		/// Выполняет десериализацию источника значения схему бизнес-процесса.
		/// </summary>
		/// <param name="userConnection">Подключение к приложению.</param>
		/// <param name="sourceObject">Объект, предоставляющий источник значения.</param>
		/// <param name="valueType">Тип источника значения.</param>
		/// <param name="designValue">Сериализованное значение.</param>
		/// <returns>
		/// Десериализованное значение источника значения схемы бизнес-процесса.
		/// </returns>
		public override object DeserializeValue(UserConnection userConnection, object sourceObject, Type valueType,
			string designValue) {
			return Json.Deserialize(designValue, valueType);
		}

		/// <summary>
		/// Возвращает перечень фильтров источника значения.
		/// </summary>
		/// <param name="userConnection">Подключение к приложению.</param>
		/// <param name="sourceObject">Объект, предоставляющий источник значения.</param>
		/// <param name="propertyName">Наименование свойства источника значения.</param>
		/// <param name="valueType">Тип источника значения.</param>
		/// <param name="value">Значение источника значения.</param>
		/// <returns>
		/// Перечень фильтров источника значения.
		/// </returns>
		public override Dictionary<string, string> GetFilters(UserConnection userConnection, object sourceObject,
			string propertyName,
			Type valueType, string value) {
			// Source captions are built once and cached, in the form "Name=Caption;Name=Caption".
			if (!this.ExtraParameters.ContainsKey("sourceCaptions")) {
				string[] sourceNames = Enum
					.GetNames(typeof (ProcessSchemaParameterValueSource));
				var sbSourceCaptions = new StringBuilder(string.Empty);
				bool needSeparator = false;
				foreach (string sourceName in sourceNames) {
					var sourceCaption = new LocalizableString("DorraVex.Core",
						"ProcessSchemaParameterValueSource." + sourceName);
					if (needSeparator) {
						sbSourceCaptions.Append(";");
					}
					sbSourceCaptions.AppendFormat("{0}={1}", sourceName, sourceCaption);
					needSeparator = true;
				}
				this.ExtraParameters.Add("sourceCaptions", sbSourceCaptions.ToString());
			}
			// Rebuilt on each call, so changes to the method names take effect.
			this.ExtraParameters["getDataMethods"] = ProcessSchemaParameterValueSource.SystemValue + "_sysValue=" +
				GetSysValueMethod + ";" + ProcessSchemaParameterValueSource.SystemSetting + "_sysSetting=" +
				GetSysSettingMethod;
			// The key is always present, with an empty value when no type is set.
			if (!this.ExtraParameters.ContainsKey("dataValueTypeId")) {
				this.ExtraParameters.Add("dataValueTypeId", string.Empty);
			}
			if (this._dataValueTypeUId.IsNotEmpty()) {
				// The Guid is written in lower case for the designer.
				this.ExtraParameters["dataValueTypeId"] = this._dataValueTypeUId.ToString().ToLower();
			}
			return this.ExtraParameters;
		}

		#endregion
	}
}
