namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: ResourceItem

	/// <summary>
	/// Item of a resource package: a string, an image or a group of items.
	/// </summary>
	public class ResourceItem
	{

		#region Fields: Private

		private List<ResourceItem> _items;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the identifier of the item.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the name (resource key) of the item.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the group that holds the item.
		/// </summary>
		public ResourceItem ParentGroup { get; set; }

		/// <summary>
		/// Gets or sets the declared kind of the item.
		/// </summary>
		public ResourceItemType ItemType { get; set; }

		/// <summary>
		/// Gets the kind of the item by its content: a group stays a group, an item with an image is an image,
		/// any other item is a string.
		/// </summary>
		public ResourceItemType ActualItemType {
			get {
				if (ItemType == ResourceItemType.Group) {
					return ResourceItemType.Group;
				}
				return ImageValue != null ? ResourceItemType.Image : ResourceItemType.String;
			}
		}

		/// <summary>
		/// Gets or sets the string value.
		/// </summary>
		public string StringValue { get; set; }

		/// <summary>
		/// Gets or sets the image value.
		/// </summary>
		public DorraVexImage ImageValue { get; set; }

		/// <summary>
		/// Gets or sets the content type of the image value.
		/// </summary>
		public DorraVexImageContentType ContentType { get; set; }

		/// <summary>
		/// Gets the items of a group.
		/// </summary>
		public List<ResourceItem> Items => _items ?? (_items = new List<ResourceItem>());

		#endregion

	}

	#endregion

}
