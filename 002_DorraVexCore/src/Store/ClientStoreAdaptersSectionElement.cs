namespace DorraVex.Core.Store
{
	using System.Configuration;

	/// <summary>
	/// Client store adapter config section collection.
	/// </summary>
	public class ClientStoreAdaptersSectionElement : ConfigurationElement
	{
		#region Properties: Public

		/// <summary>
		/// Client store adapter type.
		/// </summary>
		[ConfigurationProperty("clientType", IsRequired = true)]
		public string ClientAdapterType
		{
			get
			{
				// Required attribute; loading the configuration fails when it is absent.
				return (string)this["clientType"];
			}
			set
			{
				this["clientType"] = value;
			}
		}

		/// <summary>
		/// Client store adapter storage level type.
		/// </summary>
		[ConfigurationProperty("levelName", IsRequired = true)]
		public string LevelName
		{
			get
			{
				// Kept as a raw string; matching it to a level is left to the reader of this
				// section.
				return (string)this["levelName"];
			}
			set
			{
				this["levelName"] = value;
			}
		}

		/// <summary>
		/// Adapter parameters.
		/// </summary>
		[ConfigurationProperty("parameters")]
		public ParameterElementCollection Parameters
		{
			get
			{
				// Optional; when absent the framework supplies an empty collection.
				return (ParameterElementCollection)this["parameters"];
			}
			set
			{
				this["parameters"] = value;
			}
		}

		#endregion
	}
}
