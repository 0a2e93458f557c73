/*
 * Describes one manager entry in configuration: its name, the scope it applies in, and the manager
 * type. Each value is stored in the base element's property bag under its attribute name, and all
 * three are required. ManagerProvider filters these entries by Scope and instantiates ManagerType.
 */
namespace DorraVex.Core
{
	using System;
	using System.ComponentModel;
	using System.Configuration;

	#region Class: ManagerProviderConfigurationElement

	/// <summary>
	/// Конфигурационный класс для описания менеджера.
	/// </summary>
	public class ManagerProviderConfigurationElement : ConfigurationElement
	{

		#region Properties: Public

		/// <summary>
		/// Уровень применения менеджера.
		/// </summary>
		[ConfigurationProperty("scope", IsRequired = true)]
		public ManagerScope Scope {
			get {
				return (ManagerScope)this["scope"];
			}
			set {
				this["scope"] = value;
			}
		}

		/// <summary>
		/// Название менеджера.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true)]
		public string Name {
			get {
				return (string)this["name"];
			}
			set {
				this["name"] = value;
			}
		}

		/// <summary>
		/// Тип менеджера.
		/// </summary>
		[ConfigurationProperty("type", IsRequired = true)]
		[TypeConverter(typeof(TypeNameConverter))]
		public Type ManagerType {
			get {
				// The type attribute's text is converted to a Type by TypeNameConverter when the
				// configuration is read.
				return (Type)this["type"];
			}
			set {
				this["type"] = value;
			}
		}

		#endregion

	}

	#endregion

}
