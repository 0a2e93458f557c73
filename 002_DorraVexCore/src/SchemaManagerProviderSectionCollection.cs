/*
 * Holds the schema manager provider elements of a configuration section, keyed by their Name. The
 * setters replace an entry by removing any element already at that name or index, then adding the
 * new one.
 */
#define CODE_ANALYSIS

namespace DorraVex.Core
{
	using System.Configuration;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// SuppressMessageAttribute only takes effect when CODE_ANALYSIS is defined, which is why the
	/// define above is there.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Соответствует спецификации")]
	public class SchemaManagerProviderSectionCollection : ConfigurationElementCollection
	{
		protected override string ElementName => "manager";

		public new SchemaManagerProviderConfigurationElement this[string name]
		{
			get {
				return (SchemaManagerProviderConfigurationElement)BaseGet(name);
			}
			set {
				ConfigurationElement el = BaseGet(name);
				// Проверяет, есть ли элемент, который нужно заменить
				if (el != null) {
					BaseRemove(el);
				}
				BaseAdd(value);
			}
		}

		/// <summary>
		/// With BasicMap, each child element named by ElementName becomes an item, with no add or
		/// remove tags.
		/// </summary>
		public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

		public new SchemaManagerProviderConfigurationElement this[int index]
		{
			get => (SchemaManagerProviderConfigurationElement)BaseGet(index);
			set {
				// Проверяет, есть ли элемент, который нужно заменить
				if (BaseGet(index) != null) {
					BaseRemoveAt(index);
				}
				// Inserting at the freed index keeps the other elements in their original order.
				BaseAdd(index, value);
			}
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new SchemaManagerProviderConfigurationElement();
		}

		/// <summary>
		/// The Name key is what the string indexer looks up.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element)
		{
			var providerElement = element as SchemaManagerProviderConfigurationElement;
			return providerElement.Name;
		}
	}
}
