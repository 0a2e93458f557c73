/*
 * Configuration element for one store adapter: a required type and level name, plus optional proxy
 * and parameter collections.
 */
using System;
using System.ComponentModel;
using System.Configuration;

namespace DorraVex.Core.Store
{
	public class StoreAdaptersSectionElement : ConfigurationElement
	{
		#region Properties: Public

		/// <summary>
		/// The adapter type is read from its type name through TypeNameConverter.
		/// </summary>
		[ConfigurationProperty("type", IsRequired = true)]
		[TypeConverter(typeof(TypeNameConverter))]
		public Type AdapterType {
			get {
				return (Type)this["type"];
			}
			set {
				this["type"] = value;
			}
		}

		[ConfigurationProperty("levelName", IsRequired = true)]
		public string LevelName {
			get {
				return (string)this["levelName"];
			}
			set {
				this["levelName"] = value;
			}
		}

		[ConfigurationProperty("proxies")]
		public ProxyElementCollection Proxies {
			get {
				return (ProxyElementCollection)this["proxies"];
			}
			set {
				this["proxies"] = value;
			}
		}

		[ConfigurationProperty("parameters")]
		public ParameterElementCollection Parameters {
			get {
				return (ParameterElementCollection)this["parameters"];
			}
			set {
				this["parameters"] = value;
			}
		}

		#endregion
	}
}
