/*
 * Reads a web.config section made of one required default collection of system settings; a single
 * static property set is returned through Properties, and SysSettings fetches the collection by
 * that same property object.
 */
using System.Configuration;

namespace DorraVex.Core {
	/// <summary>
	/// Предоставляетс в web.config секцию для настройки системных настроек.
	/// </summary>
	public class SysSettingsConfigurationSection : ConfigurationSection {

		/// <summary>
		/// The empty name with IsDefaultCollection lets setting entries sit directly under the
		/// section element instead of inside a named child.
		/// </summary>
		private static readonly ConfigurationProperty _sysSettingsProperty = new ConfigurationProperty(string.Empty,
			typeof(SysSettingsSectionCollection), null, ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsDefaultCollection);

		/// <summary>
		/// Must follow _sysSettingsProperty, since static fields initialize top to bottom and
		/// InitializeProperties reads that field.
		/// </summary>
		private static readonly ConfigurationPropertyCollection _properties = InitializeProperties();

		/// <inheritdoc />
		protected override ConfigurationPropertyCollection Properties {
			get {
				return _properties;
			}
		}

		/// <inheritdoc />
		public SysSettingsSectionCollection SysSettings {
			get {
				return (SysSettingsSectionCollection)this[_sysSettingsProperty];
			}
		}

		private static ConfigurationPropertyCollection InitializeProperties() {
			ConfigurationPropertyCollection properties = new ConfigurationPropertyCollection();
			properties.Add(_sysSettingsProperty);
			return properties;
		}
	}
}
