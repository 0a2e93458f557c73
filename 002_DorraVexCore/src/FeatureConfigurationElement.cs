using System.Configuration;

namespace DorraVex.Core {
	/// <summary>
	/// Элемент web.config, описывающий отдельный флаг включения/выключения функциональноcти.
	/// </summary>
	public class FeatureConfigurationElement : ConfigurationElement {

		/// <summary>
		/// Код функциональности.
		/// </summary>
		[ConfigurationProperty("key", IsRequired = true)]
		public string Key {
			// Required, so an element without a key fails when the section is loaded.
			get => (string)this["key"];
			set => this["key"] = value;
		}

		/// <summary>
		/// Статус функциональности.
		/// </summary>
		[ConfigurationProperty("value", IsRequired = true)]
		public bool Value {
			// Required and parsed as bool, so a missing or non-boolean value fails when the
			// section is loaded.
			get => (bool)this["value"];
			set => this["value"] = value;
		}

		/// <summary>
		/// Максимальная версия продукта, при которой применяется данная функциональность.
		/// </summary>
		[ConfigurationProperty("maxVersion", IsRequired = false)]
		public string MaxVersion {
			// Kept as a raw string; nothing here parses or compares it as a version, and it is
			// null when omitted.
			get => (string)this["maxVersion"];
			set => this["maxVersion"] = value;
		}

		/// <summary>
		/// Код родительский функциональности. Относиться только
		/// к динамическим функциональностям.
		/// </summary>
		[ConfigurationProperty("parent", IsRequired = false)]
		public string Parent {
			// Optional; null when the attribute is absent.
			get => (string)this["parent"];
			set => this["parent"] = value;
		}
	}
}
