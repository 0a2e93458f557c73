namespace DorraVex.Core
{

	#region Class: SysSettingsSectionCollection

	using System.Configuration;

	/// <summary>
	/// Коллекция правил системных настроек секции sysSettings.
	/// </summary>
	public class SysSettingsSectionCollection : ConfigurationElementCollection
	{

		#region Properties: Public

		/// <summary>
		/// Child elements of this collection are written as &lt;sysSetting&gt; in the configuration file.
		/// </summary>
		protected override string ElementName {
			get { return "sysSetting"; }
		}

		/// <inheritdoc />
		public override ConfigurationElementCollectionType CollectionType {
			get { return ConfigurationElementCollectionType.BasicMap; }
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override ConfigurationElement CreateNewElement() {
			return new SysSettingConfigurationElement();
		}

		/// <summary>
		/// A setting may have several rules, so elements are keyed by code and operation.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element) {
			var setting = (SysSettingConfigurationElement)element;
			return setting.Key + ":" + setting.Operation;
		}

		#endregion

	}

	#endregion

}
