/*
 * A configuration section whose only property is a required default collection of client store
 * adapter elements, so adapter entries sit directly inside the section element. The property set
 * is built once into a static field, and Properties returns it.
 */
namespace DorraVex.Core.Store
{
	using System.Configuration;

	public class ClientStoreAdaptersConfigurationSection : ConfigurationSection
	{
		#region Fields: Private

		private static readonly ConfigurationProperty _clientStoreAdaptersProperty =
			new ConfigurationProperty(string.Empty, typeof(ClientStoreAdaptersSectionCollection), null,
				ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsDefaultCollection);

		/// <summary>
		/// This must come after _clientStoreAdaptersProperty because static fields initialize in
		/// textual order; in reverse order, null would be passed to Add.
		/// </summary>
		private static readonly ConfigurationPropertyCollection _properties = InitializeProperties();

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Returns a collection of section element properties, which is describing the section as a whole.
		/// </summary>
		protected override ConfigurationPropertyCollection Properties
		{
			get { return _properties; }
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets client adapters configuration collection.
		/// </summary>
		public ClientStoreAdaptersSectionCollection StoreAdapters => 
			(ClientStoreAdaptersSectionCollection)this[_clientStoreAdaptersProperty];

		#endregion

		#region Methods: Private

		private static ConfigurationPropertyCollection InitializeProperties()
		{
			var properties = new ConfigurationPropertyCollection();
			properties.Add(_clientStoreAdaptersProperty);
			return properties;
		}

		#endregion
	}
}
