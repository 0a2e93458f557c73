/*
 * Writes and rebuilds a collection of process schema items. Writing wraps each item's meta data in
 * its own object. Reading clears the collection, then for each stored object creates an item, adds
 * it and lets it read its own values. When a stored type name comes first, the item's class is
 * created by that name.
 */
namespace DorraVex.Core.Process
{

	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using DorraVex.Common;

	#endregion

	#region Class: BaseProcessSchemaFactoryMetaItemCollection<T>

	/// <summary>
	/// Collection of process schema meta-items for deserialization.
	/// </summary>
	///<typeparam name="T">Type of meta item.</typeparam>
	public class BaseProcessSchemaFactoryMetaItemCollection<T> : FactoryMetaItemCollection<T>
			where T : BaseProcessSchemaItem, new() {

		private Type _type;
		private Type Type => _type ?? (_type = GetType());

		private Assembly Assembly => Type.Assembly;


		#region Methods: Protected

		protected T CreateItem(DataReader reader) {
			T item;
			// This key matches the type name that BaseProcessSchemaItem.WriteMetaData writes
			// first; if present, that class is instantiated, otherwise the parameterless
			// CreateItem is used.
			if (reader.CurrentName == "BL1") {
				string typeName = reader.GetStringValue();
				item = CreateItemInstance(typeName);
			} else {
				item = CreateItem();
			}
			Type type = item.GetType();
			// Name starts as the short class name, and ReadMetaData runs only afterwards.
			item.Name = type.Name;
			return item;
		}

		#endregion
		#region Methods: Protected

		protected virtual T CreateItemInstance(string typeName) {
			// The type is looked up in the assembly of this collection's runtime type;
			// Assembly.CreateInstance returns null when it is not found there.
			return (T)Assembly.CreateInstance(typeName);
		}

		#endregion

		#region Methods: Internal

		internal void GetMetaItems(ICollection<IMetaItem> metaItems) {
			foreach (var item in this) {
				item.GetMetaItems(metaItems);
			}
		}

		#endregion

		#region Methods: Public

		///<inheritdoc/>
		public override void WriteMetaData(DataWriter writer) {
			foreach (T item in this) {
				writer.WriteStartObject();
				item.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}
		///<inheritdoc/>
		public override void ReadMetaData(DataReader reader) {
			// Clearing first makes a read replace the contents instead of appending to them.
			Clear();
			while (reader.ReadNextCollectionItem()) {
				reader.ReadInto();
				// Each item is added before it reads its own values, and ReadOut then leaves that
				// item's object.
				T item = CreateItem(reader);
				Add(item);
				item.ReadMetaData(reader);
				reader.ReadOut();
			}
		}

		#endregion

	}

	#endregion
}
