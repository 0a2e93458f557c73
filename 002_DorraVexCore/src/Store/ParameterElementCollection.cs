/*
 * Configuration collection of ParameterElement entries keyed by name.
 */
using System.Configuration;

namespace DorraVex.Core.Store
{
	#region Class: ParameterElementCollection

	public class ParameterElementCollection : ConfigurationElementCollection
	{
		#region Properties: Protected

		/// <summary>
		/// Each entry is written as an "add" element.
		/// </summary>
		protected override string ElementName {
			get {
				return "add";
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// A basic map allows no clear or remove directives, only add elements.
		/// </summary>
		public override ConfigurationElementCollectionType CollectionType {
			get {
				return ConfigurationElementCollectionType.BasicMap;
			}
		}

		#region Indexers

		public new ParameterElement this[int index] {
			get {
				return (ParameterElement)BaseGet(index);
			}
			set {
				// An existing element at the index is replaced in place; an index equal to Count
				// appends.
				if (Count > index && BaseGet(index) != null) {
					BaseRemoveAt(index);
				}
				BaseAdd(index, value);
			}
		}

		#endregion

		#endregion

		#region Methods: Protected

		protected override ConfigurationElement CreateNewElement() {
			return new ParameterElement();
		}

		/// <summary>
		/// Elements are keyed by their Name value.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element) {
			return ((ParameterElement)element).Name;
		}

		#endregion
	}

	#endregion
}
