/*
 * Converts localizable values to and from an XML resource package for one culture. On
 * serialization every value becomes an item under the root group: images become image items, with
 * SVG marked by content type, and strings keep their text. On deserialization the root group's
 * items become new SysLocalizableValue objects bound to the stored user connection. Item
 * identifiers are generated fresh on each serialization and are not read back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DorraVex.Common;
using System.Xml.Serialization;
using DorraVex.Core;
using DorraVex.Core.Configuration;

namespace DorraVex.Core.Packages
{
	internal class PackageResourceXmlSerializer : IPackageResourceSerializer
	{

		#region Fields: Private

		/// <summary>
		/// This connection is passed to every SysLocalizableValue created during deserialization.
		/// </summary>
		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		public PackageResourceXmlSerializer(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Private

		private ResourcePackage GetResourcePackage(IEnumerable<SysLocalizableValue> localizableValues,
			string cultureName) {
			var resourcePackage = new ResourcePackage(cultureName);
			resourcePackage.RootGroup.ItemType = ResourceItemType.Group;
			localizableValues.ForEach((localizableValue) => {
				var resourceItem = new ResourceItem {
					Id = System.Guid.NewGuid(),
					Name = localizableValue.Key,
					ParentGroup = resourcePackage.RootGroup
				};
				// A resource type other than these three leaves the item with its name but no
				// value.
				switch(localizableValue.ResourceType) {
					case LocalizableResourceType.BinaryImage:
						resourceItem.ItemType = ResourceItemType.Image;
						resourceItem.ImageValue = DorraVexImage.FromStream(localizableValue.ImageData);
						break;
					case LocalizableResourceType.SvgImage:
						resourceItem.ItemType = ResourceItemType.Image;
						resourceItem.ImageValue = DorraVexImage.FromStream(localizableValue.ImageData, ".svg");
						resourceItem.ContentType = DorraVexImageContentType.Svg;
						break;
					case LocalizableResourceType.String:
						resourceItem.StringValue = localizableValue.Value;
						break;
				}
				resourcePackage.RootGroup.Items.Add(resourceItem);

			});
			return resourcePackage;
		}

		private IEnumerable<SysLocalizableValue> GetLocalizableValues(ResourcePackage resourcePackage) {
			var localizableValues = new List<SysLocalizableValue>();
			resourcePackage.RootGroup.Items.ForEach((resourceItem) => {
				var localizableValue = new SysLocalizableValue(_userConnection) {
					Key = resourceItem.Name
				};
				// ActualItemType picks the branch, and any item that is not an image becomes a
				// string value.
				if(resourceItem.ActualItemType == ResourceItemType.Image) {
					localizableValue.ResourceType = resourceItem.ContentType == DorraVexImageContentType.Svg
						? LocalizableResourceType.SvgImage
						: LocalizableResourceType.BinaryImage;
					// ImageData is filled through SetBytesValue, with the column name taken by
					// nameof so it follows the property name.
					localizableValue.SetBytesValue(nameof(SysLocalizableValue.ImageData),
						resourceItem.ImageValue.ToByteArray());
				} else {
					localizableValue.ResourceType = LocalizableResourceType.String;
					localizableValue.Value = resourceItem.StringValue;
				}
				localizableValues.Add(localizableValue);
			});
			return localizableValues;
		}

		/// <summary>
		/// Copies the remaining stream into memory in 16 KB chunks, stopping when Read returns 0.
		/// </summary>
		public static byte[] StreamToByteArray(Stream input) {
			byte[] buffer = new byte[16 * 1024];
			using(MemoryStream memoryStream = new MemoryStream()) {
				int read;
				while((read = input.Read(buffer, 0, buffer.Length)) > 0) {
					memoryStream.Write(buffer, 0, read);
				}
				return memoryStream.ToArray();
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void Serialize(Stream stream, IEnumerable<SysLocalizableValue> entityCollection, string cultureName) {
			var package = GetResourcePackage(entityCollection, cultureName);
			// The XML is written in UTF-8 and indented with one tab per level.
			var xmlResourceWriter = new XmlResourceWriter(stream, Encoding.UTF8) {
				Formatting = System.Xml.Formatting.Indented,
				IndentChar = '\t',
				Indentation = 1
			};
			var serializer = new XmlSerializer(typeof(ResourcePackage));
			serializer.Serialize(xmlResourceWriter, package);
		}

		/// <inheritdoc />
		public IEnumerable<SysLocalizableValue> Deserialize(Stream resourceStream, string cultureName) {
			// The stream is disposed on every path, including the empty case, so callers cannot
			// reuse it. Reading starts at position 0 wherever the caller left the stream.
			using(resourceStream) {
				if(resourceStream.IsNullOrEmpty()) {
					return Enumerable.Empty<SysLocalizableValue>();
				}
				resourceStream.Position = 0;
				using(var xmlResourceReader = new XmlResourceReader(resourceStream)) {
					// The reader moves to the "Resources" element before the package reads its
					// content.
					xmlResourceReader.ReadToNextSibling("Resources");
					var package = new ResourcePackage(cultureName);
					package.ReadXml(xmlResourceReader);
					return GetLocalizableValues(package);
				}
			}
		}

		#endregion

	}
}
