/*
 * Configuration element for one cache proxy: a required name, a required type, and an optional
 * parameter collection.
 */
using System;
using System.ComponentModel;
using System.Configuration;

namespace DorraVex.Core.Store
{
	#region Class: ProxyElement

	public class ProxyElement : ConfigurationElement
	{
		#region Properties: Public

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
		/// TypeNameConverter turns the attribute's type name into a Type when the configuration is
		/// read.
		/// </summary>
		[ConfigurationProperty("type", IsRequired = true)]
		[TypeConverter(typeof(TypeNameConverter))]
		public Type Type {
			get {
				return (Type)this["type"];
			}
			set {
				this["type"] = value;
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

	#endregion
}
