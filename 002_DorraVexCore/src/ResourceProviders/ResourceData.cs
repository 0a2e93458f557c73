/*
 * Holds one localized resource row as produced by HierarchySchemaResourceReader. The Value and
 * ImageData setters turn null into an empty string or an empty array, so once set these properties
 * never return null.
 */
namespace DorraVex.Core.ResourceProviders {
	using System;
	using DorraVex.Common;

	internal class ResourceData
	{

		#region Fields: Private

		private string _value;
		private byte[] _imageData;

		#endregion

		#region Properties: Public

		public string PackageName { get; set; }
		public Guid PackageId { get; set; }
		public string SchemaName { get; set; }
		public Guid SchemaId { get; set; }
		public Guid SchemaUId { get; set; }
		public string ResourceName { get; set; }
		public Guid CultureId { get; set; }
		public DateTime ModifiedOn { get; set; }
		public string Value {
			get { return _value; }
			set { _value = value ?? string.Empty; }
		}
		public LocalizableResourceType ResourceType { get; set; }
		public byte[] ImageData {
			get { return _imageData; }
			set { _imageData = value ?? new byte[0]; }
		}

		#endregion

	}
}
