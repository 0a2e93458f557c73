/*
 * Exposes the repeated "manager" elements of a configuration section as a collection of
 * ManagerProviderConfigurationElement items keyed by their Name. The configuration runtime builds
 * each element through CreateNewElement and keys it through GetElementKey, and both indexers
 * replace an entry by removing any existing one before adding the new one.
 */
namespace DorraVex.Core
{

	#region Class: ManagerProviderSectionCollection

	using System.Configuration;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Колекция конфигурационных настроек менеджеров элементов схемы.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface",
		Justification = "Соответствует спецификации")]
	public class ManagerProviderSectionCollection : ConfigurationElementCollection
	{

		#region Properties: Public

		/// <summary>
		/// With the BasicMap collection type, each child tag with this name becomes one entry.
		/// </summary>
		protected override string ElementName
		{
			get { return "manager"; }
		}

		public ManagerProviderConfigurationElement this[string name]
		{
			get { return (ManagerProviderConfigurationElement)BaseGet(name); }
			set {
				ConfigurationElement item = BaseGet(name);
				if (item != null) {
					BaseRemove(item);
				}
				// The new entry is keyed by value.Name, not by the name argument.
				BaseAdd(value);
			}
		}
		public override ConfigurationElementCollectionType CollectionType {
			get { return ConfigurationElementCollectionType.BasicMap; }
		}
		public ManagerProviderConfigurationElement this[int index] {
			get { return (ManagerProviderConfigurationElement)BaseGet(index); }
			set {
				if (BaseGet(index) != null) {
					BaseRemoveAt(index);
				}
				// Inserting at the same index puts the replacement where the old entry stood.
				BaseAdd(index, value);
			}
		}

		#endregion



		#region Methods: Protected

		protected override ConfigurationElement CreateNewElement()
		{
			return new ManagerProviderConfigurationElement();
		}

		protected override object GetElementKey(ConfigurationElement element) {
			return (element as ManagerProviderConfigurationElement).Name;
		}

		#endregion

	}

	#endregion
}
