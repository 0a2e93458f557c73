/*
 * Configuration section whose content is a single required collection of store adapter elements.
 */
using System.Configuration;

namespace DorraVex.Core.Store
{
	#region Class: StoreAdaptersConfigurationSection

	/// <summary>
	/// Configuration section of store adapters.
	/// </summary>
	public class StoreAdaptersConfigurationSection : ConfigurationSection
	{
		#region Fields: Private

		/// <summary>
		/// The empty name with IsDefaultCollection places the adapter elements directly inside the
		/// section element, with no wrapper element. IsRequired makes a section without them
		/// invalid.
		/// </summary>
		private static readonly ConfigurationProperty _storeAdaptersProperty = new ConfigurationProperty(string.Empty,
																										typeof(StoreAdaptersSectionCollection), null,
																										ConfigurationPropertyOptions.IsRequired |
																										ConfigurationPropertyOptions.IsDefaultCollection);


		/// <summary>
		/// Must be declared after the property above, because static initializers run in textual
		/// order; in the other order, a null property would be added.
		/// </summary>
		private static readonly ConfigurationPropertyCollection _properties = InitializeProperties();

		#endregion

		#region Constructors: Private

		private static ConfigurationPropertyCollection InitializeProperties() {
			var properties = new ConfigurationPropertyCollection();
			properties.Add(_storeAdaptersProperty);
			return properties;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Returning this fixed set limits the section to the one collection property.
		/// </summary>
		protected override ConfigurationPropertyCollection Properties { get { return _properties; } }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets state adapters collection.
		/// </summary>
		public StoreAdaptersSectionCollection StoreAdapters {
			get {
				return (StoreAdaptersSectionCollection)this[_storeAdaptersProperty];
			}
		}

		#endregion
	}

	#endregion
}
