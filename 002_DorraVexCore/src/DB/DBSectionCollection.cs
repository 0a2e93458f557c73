/*
 * Holds the "item" elements of a configuration section as DBConfigurationElement objects, keyed by
 * each element's Key. The .NET configuration system calls CreateNewElement and GetElementKey while
 * it reads the section, and the indexers then look up or replace entries by name or position.
 */
namespace DorraVex.Core.DB {
	#region Using Directives

	using System.Diagnostics.CodeAnalysis;
	using System.Configuration;

	#endregion

	#region Class: DBSectionCollection

	[SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface",
		Justification = "Соответствует спецификации")]
	public class DBSectionCollection : ConfigurationElementCollection {

		#region Properties: Protected
		/// <summary>
		/// With BasicMap, entries are written directly as item tags, without add, remove or clear
		/// tags.
		/// </summary>
		protected override string ElementName
		{
			get { return "item"; }
		}
		#endregion

		#region Properties: Public
		public new DBConfigurationElement this[string name]
		{
			get { return (DBConfigurationElement)BaseGet(name); }
			set
			{
				// Removing any existing entry under this name before adding keeps one entry per
				// name.
				ConfigurationElement item = BaseGet(name);
				if (item != null)
				{
					BaseRemove(item);
				}
				BaseAdd(value);
			}
		}

		public override ConfigurationElementCollectionType CollectionType {
			get { return ConfigurationElementCollectionType.BasicMap; }
		}

		public new DBConfigurationElement this[int index] {
			get { return (DBConfigurationElement)BaseGet(index); }
			set {
				if (BaseGet(index) != null) {
					BaseRemoveAt(index);
				}

				// Inserting at the same index keeps the replaced entry's position in the
				// collection.
				BaseAdd(index, value);
			}
		}
		#endregion

		#region Methods: Protected

		protected override ConfigurationElement CreateNewElement() {
			return new DBConfigurationElement();
		}

		protected override object GetElementKey(ConfigurationElement element) {
			// This key is what name lookups use, and what the base collection uses to tell
			// duplicate entries apart.
			return (element as DBConfigurationElement).Key;
		}

		#endregion
	}

	#endregion
}
