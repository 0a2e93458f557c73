using System.Configuration;

namespace DorraVex.Core {
	/// <summary>
	/// Элемент web.config, описывающий правило для значения системной настройки.
	/// </summary>
	public class SysSettingConfigurationElement : ConfigurationElement {

		/// <summary>
		/// Код системной настройки.
		/// </summary>
		[ConfigurationProperty("key", IsRequired = true)]
		public string Key {
			get => (string)this["key"];
			set => this["key"] = value;
		}

		/// <summary>
		/// Значение правила.
		/// </summary>
		[ConfigurationProperty("value", IsRequired = true)]
		public string Value {
			get => (string)this["value"];
			set => this["value"] = value;
		}

		/// <summary>
		/// Тип значения правила (<see cref="SysSettingRuleType"/>).
		/// </summary>
		[ConfigurationProperty("valueType", IsRequired = true)]
		public string ValueType {
			get => (string)this["valueType"];
			set => this["valueType"] = value;
		}

		/// <summary>
		/// Операция правила (<see cref="SysSettingRuleOperation"/>).
		/// </summary>
		[ConfigurationProperty("operation", IsRequired = true)]
		public string Operation {
			get => (string)this["operation"];
			set => this["operation"] = value;
		}
	}
}
