/*
 * Configuration element holding one required name/value pair.
 */
using System.Configuration;

namespace DorraVex.Core.Store
{
	#region Class: ParameterElement

	public class ParameterElement : ConfigurationElement
	{
		#region Properties: Public

		/// <summary>
		/// The name also serves as the element's key in ParameterElementCollection.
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

		[ConfigurationProperty("value", IsRequired = true)]
		public string Value {
			get {
				return (string)this["value"];
			}
			set {
				this["value"] = value;
			}
		}

		#endregion
	}

	#endregion
}
