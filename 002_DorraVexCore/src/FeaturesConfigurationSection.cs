/*
 * Reads a web.config section holding one required default collection of feature flags; the
 * property set is built once statically, handed to the configuration system through Properties,
 * and Features reads the collection via the same property object.
 */
using System.Configuration;

namespace DorraVex.Core {
	/// <summary>
	/// web.config содержит коллекцию флагов, управляющих включением/выключением функциональности.
	/// </summary>
	public class FeaturesConfigurationSection : ConfigurationSection {

		/// <summary>
		/// The empty name together with IsDefaultCollection puts the collection items directly
		/// inside the section element, with no wrapping child element.
		/// </summary>
		private static readonly ConfigurationProperty _featuresProperty = new ConfigurationProperty(string.Empty,
			typeof(FeaturesSectionCollection), null,
			ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsDefaultCollection);

		/// <summary>
		/// Declared after _featuresProperty because static initializers run in textual order;
		/// swapping them would make InitializeProperties see that field still unset.
		/// </summary>
		private static readonly ConfigurationPropertyCollection _properties = InitializeProperties();

		/// <inheritdoc />
		protected override ConfigurationPropertyCollection Properties {
			get {
				return _properties;
			}
		}

		/// <inheritdoc />
		public FeaturesSectionCollection Features {
			get {
				return (FeaturesSectionCollection)this[_featuresProperty];
			}
		}

		private static ConfigurationPropertyCollection InitializeProperties() {
			ConfigurationPropertyCollection properties = new ConfigurationPropertyCollection();
			properties.Add(_featuresProperty);
			return properties;
		}
	}
}
