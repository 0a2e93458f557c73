/*
 * Collection of image list items that passes localization and metadata calls from ImageListSchema
 * on to each item. Each item's resource group is the collection's group plus a dot and the item's
 * UId, which keeps the items' resources apart.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using DorraVex.Common;

	/// <exclude/>
	public class ImageListSchemaItemCollection : FactoryMetaItemCollection<ImageListSchemaItem>, ICloneable
	{
		#region Constructors: Public

		public ImageListSchemaItemCollection()
		{
		}

		public ImageListSchemaItemCollection(ImageListSchemaItemCollection source)
		{
			// Shares the source's parent schema but holds new copies of each item.
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (ImageListSchemaItem item in source) {
				Add(new ImageListSchemaItem(item));
			}
		}
		#endregion

		#region Methods: Internal

		internal void ReInitializeLocalizableValues(IResourceStorage storage, string resourceManagerName, string resourceGroupName)
		{
			foreach(ImageListSchemaItem itemOfCollection in this) {
				// Example: group "Items" and an item with UId u give the group "Items.u", with u
				// formatted by Guid.ToString.
				itemOfCollection.ReInitializeLocalizableValues(storage, resourceManagerName, resourceGroupName
					+ "." + itemOfCollection.UId.ToString());
			}
		}

		internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
			string resourceGroupName)
		{
			foreach (ImageListSchemaItem itemOfCollection in this) {
				itemOfCollection.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName + "." +
					itemOfCollection.UId.ToString());
			}
		}

		internal void GetLocalizableValues(ICollection<LocalizableValue> values)
		{
			foreach (ImageListSchemaItem item in this) {
				// Two values are added per item, the caption first and then the image.
				values.Add(item.Caption);
				values.Add(item.Image);
			}
		}

		internal void LoadLocalizableValues()
		{
			// Loads values for every culture in GeneralResourceStorage.Cultures.
			LoadLocalizableValues(GeneralResourceStorage.Cultures);
		}

		internal void LoadLocalizableValues(IEnumerable<CultureInfo> culturesInfo)
		{
			foreach (ImageListSchemaItem itemOfCollection in this) {
				itemOfCollection.Caption.LoadCultureValues(culturesInfo);
				itemOfCollection.Image.LoadCultureValues(culturesInfo);
			}
		}

		internal void GetMetaItems(ICollection<IMetaItem> metaItems)
		{
			foreach (ImageListSchemaItem item in this) {
				// Adds the items themselves, not copies.
				metaItems.Add(item);
			}
		}

		#endregion

		#region Methods: Public

		public object Clone()
		{
			return new ImageListSchemaItemCollection(this);
		}

		#endregion
	}
}
