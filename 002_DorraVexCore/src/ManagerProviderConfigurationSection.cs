/*
 * Configuration section whose only property is an unnamed default collection of manager entries.
 * Entries therefore sit directly inside the section element, without a wrapper element. The static
 * property collection is shared by all instances and returned from the Properties override.
 */
namespace DorraVex.Core
{
	using System.Configuration;

	#region Class: ManagerProviderConfigurationSection

	/// <summary>
	/// Конфигурационный класс для описания провайдера менеджеров.
	/// </summary>
	public class ManagerProviderConfigurationSection : ConfigurationSection
	{
		
		public ManagerProviderConfigurationSection() {}

		/// <summary>
		/// Свойства класса.
		/// </summary>
		protected override ConfigurationPropertyCollection Properties {
			get {
				return _properties;
			}
		}

		#region Property: ManagerTypes

		/// <summary>
		/// The empty name together with IsDefaultCollection makes this the section's default
		/// collection.
		/// </summary>
		private static readonly ConfigurationProperty _managerTypesProperty =
			new ConfigurationProperty(string.Empty, typeof(ManagerProviderSectionCollection),
				null, ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);

		/// <summary>
		/// Возвращает коллекцию описаний менеджеров.
		/// </summary>
		public ManagerProviderSectionCollection ManagerTypes {
			get {
				return (ManagerProviderSectionCollection) base[_managerTypesProperty];
			}
		}

		#endregion

		/// <summary>
		/// Declared after _managerTypesProperty because static initialisers run in textual order;
		/// if the two were swapped, InitializeProperties would add a null property.
		/// </summary>
		private static readonly ConfigurationPropertyCollection _properties = InitializeProperties();

		private static ConfigurationPropertyCollection InitializeProperties() {
			var result = new ConfigurationPropertyCollection();
			result.Add(_managerTypesProperty);
			return result;
		}

	}

	#endregion

}
