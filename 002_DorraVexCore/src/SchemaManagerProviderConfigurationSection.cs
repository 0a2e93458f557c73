namespace DorraVex.Core
{
	using System.Configuration;
	using DorraVex.Common;
	using ConfigurationException = System.Configuration.ConfigurationException;

	#region Class: SchemaManagerProviderConfigurationSection

	/// <summary>
	/// Represents schema management elemenet configuration section of the configuration file,
	/// contains collection of <see cref="SchemaManagerProviderConfigurationElement" />.
	/// </summary>
	public class SchemaManagerProviderConfigurationSection: ConfigurationSection
	{

		#region Fields: Private

		/// <summary>
		/// The empty name together with IsDefaultCollection lets the manager elements sit directly
		/// in the section.
		/// </summary>
		private static readonly ConfigurationProperty _managerTypesProperty = new ConfigurationProperty(string.Empty,
			typeof(SchemaManagerProviderSectionCollection), null, ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);

		private static readonly ConfigurationPropertyCollection _properties = InitializeProperties();

		#endregion

		#region Properties : Protected

		protected override ConfigurationPropertyCollection Properties {
			get {
				return _properties;
			}
		}

		#endregion

		#region Properties Public

		/// <summary>
		/// Gets schema management providers configuration colection.
		/// </summary>
		public SchemaManagerProviderSectionCollection ManagerTypes {
			get {
				// The property is keyed by the ConfigurationProperty object and not by its empty
				// name.
				return (SchemaManagerProviderSectionCollection)base[_managerTypesProperty];
			}
		}
		#endregion

		#region Methods : Private

		private static ConfigurationPropertyCollection InitializeProperties() {
			var result = new ConfigurationPropertyCollection();
			result.Add(_managerTypesProperty);
			return result;
		}

		#endregion

	}
	#endregion

	#region Clas: SchemaManagerProviderConfigurationElement

	/// <summary>
	/// Represents schema management providers configuration element.
	/// </summary>
	public class SchemaManagerProviderConfigurationElement: ConfigurationElement
	{

		#region Properties : Public

		/// <summary>
		/// Gets or sets schema manager name.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true)]
		public string Name {
			get {
				return (string) base["name"];
			}
			set {
				base["name"] = value;
			}
		}

		/// <summary>
		/// Gets schema manager type.
		/// </summary>
		[ConfigurationProperty("type", IsRequired = true)]
		[System.ComponentModel.TypeConverter(typeof(System.Configuration.TypeNameConverter))]
		public System.Type ManagerType {
			get {
				return (System.Type)base["type"];
			}
			set {
				base["type"] = value;
			}
		}

		/// <summary>
		/// Gets or sets schema manager compile dependencies.
		/// </summary>
		[ConfigurationProperty("compileDependencies", IsRequired = false)]
		public string CompileDependencies {
			get {
				return (string)base["compileDependencies"];
			}
			set {
				base["compileDependencies"] = value;
			}
		}
		#endregion

	}
	#endregion

}
