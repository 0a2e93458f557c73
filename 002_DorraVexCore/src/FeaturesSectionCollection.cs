namespace DorraVex.Core
{

	#region Class: FeaturesSectionCollection

	using System.Configuration;

	/// <summary>
	/// Коллекция флагов функциональности секции features.
	/// </summary>
	public class FeaturesSectionCollection : ConfigurationElementCollection
	{

		#region Properties: Public

		/// <summary>
		/// Child elements of this collection are written as &lt;feature&gt; in the configuration file.
		/// </summary>
		protected override string ElementName {
			get { return "feature"; }
		}

		/// <inheritdoc />
		public override ConfigurationElementCollectionType CollectionType {
			get { return ConfigurationElementCollectionType.BasicMap; }
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override ConfigurationElement CreateNewElement() {
			return new FeatureConfigurationElement();
		}

		/// <summary>
		/// Elements are keyed by the feature code.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element) {
			return ((FeatureConfigurationElement)element).Key;
		}

		#endregion

	}

	#endregion

}
