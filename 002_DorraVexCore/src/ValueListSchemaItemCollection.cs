/*
 * Holds the items of a value list schema. It passes localization and meta-item collection on to
 * each item, appending the item's name to the resource group so that every item gets its own key.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;
	using System.Collections.Generic;

	/// <summary>
	/// Коллекция элементов справочника на уровне схемы.
	/// </summary>
	public class ValueListSchemaItemCollection : FactoryMetaItemCollection<ValueListSchemaItem>
	{
		#region Constructors: Public

		public ValueListSchemaItemCollection() {}

		/// <summary>
		/// Copies each source item, so the copies carry new UIds.
		/// </summary>
		public ValueListSchemaItemCollection(ValueListSchemaItemCollection source) {
			foreach (ValueListSchemaItem sourceItem in source) {
				Add(new ValueListSchemaItem(sourceItem));
			}
		}

		#endregion

		#region Methods: Internal

		internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
				string resourceGroupName) {
			foreach (ValueListSchemaItem item in this) {
				item.InitializeLocalizableValues(storage, resourceManagerName,
				resourceGroupName + "." + item.Name, false);
			}
		}

		internal void InitializeSysLocalizableValues(string resourceManagerName, string resourceGroupName) {
			foreach (ValueListSchemaItem item in this) {
				item.InitializeSysLocalizableValues(resourceManagerName, resourceGroupName + "." + item.Name);
			}
		}

		internal void GetMetaItems(ICollection<IMetaItem> metaItems) {
			foreach (ValueListSchemaItem item in this) {
				metaItems.Add(item);
			}
		}

		#endregion
	}
}
