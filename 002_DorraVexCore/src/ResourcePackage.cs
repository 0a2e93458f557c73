namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using DorraVex.Common;

	#region Class: ResourcePackage

	/// <summary>
	/// Resources of one culture: a root group of string and image items, written as XML in a "Resources"
	/// element. Example: &lt;Resources Culture="en-US"&gt;&lt;Item Name="Caption" Type="String"&gt;Text&lt;/Item&gt;&lt;/Resources&gt;.
	/// </summary>
	[XmlRoot(ResourcesElementName)]
	public class ResourcePackage : IXmlSerializable
	{

		#region Constants: Private

		private const string ResourcesElementName = "Resources";
		private const string ItemElementName = "Item";
		private const string GroupElementName = "Group";
		private const string CultureAttributeName = "Culture";
		private const string NameAttributeName = "Name";
		private const string TypeAttributeName = "Type";
		private const string ContentTypeAttributeName = "ContentType";

		#endregion

		#region Fields: Private

		private readonly ResourceItem _rootGroup = new ResourceItem {
			Id = Guid.NewGuid(),
			Name = string.Empty,
			ItemType = ResourceItemType.Group
		};

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new empty instance of the invariant culture.
		/// </summary>
		public ResourcePackage() : this(string.Empty) {
		}

		/// <summary>
		/// Initializes a new empty instance of the culture.
		/// </summary>
		/// <param name="cultureName">Culture name.</param>
		public ResourcePackage(string cultureName) {
			CultureName = cultureName ?? string.Empty;
		}

		/// <summary>
		/// Initializes a new instance with the values of the culture. A value the culture has none of is
		/// taken from the parent cultures when <paramref name="useFallback"/> is set, and left empty otherwise.
		/// </summary>
		/// <param name="resources">Localizable values.</param>
		/// <param name="culture">Culture.</param>
		/// <param name="useFallback">Whether values are taken from the parent cultures.</param>
		public ResourcePackage(LocalizableValueCollection resources, CultureInfo culture, bool useFallback)
				: this(culture.Name) {
			foreach (LocalizableValue value in resources) {
				var item = new ResourceItem {
					Id = Guid.NewGuid(),
					Name = value.ResourceItemName,
					ParentGroup = RootGroup
				};
				switch (value) {
					case LocalizableImage image:
						item.ItemType = ResourceItemType.Image;
						item.ImageValue = useFallback
							? image.GetCultureValueWithFallback(culture, false)
							: image.GetCultureValue(culture, false);
						item.ContentType = item.ImageValue?.ContentType ?? DorraVexImageContentType.Empty;
						break;
					case LocalizableString text:
						item.ItemType = ResourceItemType.String;
						item.StringValue = useFallback
							? text.GetCultureValueWithFallback(culture, false)
							: text.GetCultureValue(culture, false);
						break;
					default:
						continue;
				}
				RootGroup.Items.Add(item);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the culture name of the resources.
		/// </summary>
		public string CultureName { get; private set; }

		/// <summary>
		/// Gets the root group of the items.
		/// </summary>
		public ResourceItem RootGroup => _rootGroup;

		#endregion

		#region Methods: Private

		private static void WriteItems(XmlWriter writer, ResourceItem group) {
			foreach (ResourceItem item in group.Items) {
				ResourceItemType itemType = item.ActualItemType;
				if (itemType == ResourceItemType.Group) {
					writer.WriteStartElement(GroupElementName);
					writer.WriteAttributeString(NameAttributeName, item.Name ?? string.Empty);
					WriteItems(writer, item);
					writer.WriteEndElement();
					continue;
				}
				writer.WriteStartElement(ItemElementName);
				writer.WriteAttributeString(NameAttributeName, item.Name ?? string.Empty);
				writer.WriteAttributeString(TypeAttributeName, itemType.ToString());
				if (itemType == ResourceItemType.Image) {
					writer.WriteAttributeString(ContentTypeAttributeName, item.ContentType.ToString());
					writer.WriteString(Convert.ToBase64String(item.ImageValue.ToByteArray()));
				} else {
					writer.WriteString(item.StringValue ?? string.Empty);
				}
				writer.WriteEndElement();
			}
		}

		private static void ReadItems(XmlReader reader, ResourceItem group) {
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty) {
				return;
			}
			while (reader.MoveToContent() == XmlNodeType.Element) {
				string name = reader.GetAttribute(NameAttributeName) ?? string.Empty;
				var item = new ResourceItem {
					Id = Guid.NewGuid(),
					Name = name,
					ParentGroup = group
				};
				if (reader.LocalName == GroupElementName) {
					item.ItemType = ResourceItemType.Group;
					ReadItems(reader, item);
				} else {
					item.ItemType = Enum.Parse<ResourceItemType>(
						reader.GetAttribute(TypeAttributeName) ?? nameof(ResourceItemType.String));
					string contentType = reader.GetAttribute(ContentTypeAttributeName);
					string text = reader.ReadElementContentAsString();
					if (item.ItemType == ResourceItemType.Image) {
						item.ContentType = contentType == null
							? DorraVexImageContentType.Empty
							: Enum.Parse<DorraVexImageContentType>(contentType);
						item.ImageValue = new DorraVexImage(Convert.FromBase64String(text), item.ContentType);
					} else {
						item.StringValue = text;
					}
				}
				group.Items.Add(item);
			}
			reader.ReadEndElement();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the items of the package that hold values, from every group.
		/// </summary>
		public IEnumerable<ResourceItem> GetValueItems() {
			var groups = new Stack<ResourceItem>();
			groups.Push(RootGroup);
			while (groups.Count > 0) {
				foreach (ResourceItem item in groups.Pop().Items) {
					if (item.ActualItemType == ResourceItemType.Group) {
						groups.Push(item);
					} else {
						yield return item;
					}
				}
			}
		}

		/// <inheritdoc />
		public XmlSchema GetSchema() {
			return null;
		}

		/// <summary>
		/// Reads the package from the "Resources" element the reader stands on. The culture written in the
		/// element is taken when the package has none.
		/// </summary>
		public void ReadXml(XmlReader reader) {
			reader.MoveToContent();
			string cultureName = reader.GetAttribute(CultureAttributeName);
			if (string.IsNullOrEmpty(CultureName) && cultureName != null) {
				CultureName = cultureName;
			}
			RootGroup.Items.Clear();
			ReadItems(reader, RootGroup);
		}

		/// <summary>
		/// Writes the culture and the items of the package into the "Resources" element.
		/// </summary>
		public void WriteXml(XmlWriter writer) {
			writer.WriteAttributeString(CultureAttributeName, CultureName);
			WriteItems(writer, RootGroup);
		}

		#endregion

	}

	#endregion

}
