namespace DorraVex.Common
{
	using System;
	using System.IO;
	using System.Resources;

	#region Class: LocalizableImage

	/// <summary>
	/// Image that has its own value for each culture. An image that is not set for a culture is read from the
	/// resource the image is bound to.
	/// </summary>
	[Serializable]
	public class LocalizableImage : LocalizableValue<DorraVexImage>
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalizableImage"/> class.
		/// </summary>
		public LocalizableImage() {
		}

		/// <summary>
		/// Initializes a new instance bound to the resource item of the resource manager.
		/// </summary>
		public LocalizableImage(string resourceManagerName, string resourceItemName)
			: base(null, resourceManagerName, resourceItemName) {
		}

		/// <summary>
		/// Initializes a new instance bound to the resource item of the resource manager of the storage.
		/// </summary>
		public LocalizableImage(IResourceStorage resourceStorage, string resourceManagerName,
				string resourceItemName) : base(resourceStorage, resourceManagerName, resourceItemName) {
		}

		/// <summary>
		/// Initializes a new instance with the resource and the images of the source.
		/// </summary>
		public LocalizableImage(LocalizableImage source) : base(source) {
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override DorraVexImage ReadResourceValue(ResourceSet resourceSet, string resourceItemName) {
			object value = resourceSet.GetObject(resourceItemName);
			switch (value) {
				case DorraVexImage image:
					return image;
				case byte[] data:
					return DorraVexImage.FromStream(data);
				case Stream stream:
					return DorraVexImage.FromStream(stream);
				default:
					return null;
			}
		}

		/// <inheritdoc />
		protected override bool AreValuesEqual(DorraVexImage value, DorraVexImage otherValue) {
			if (value == null || otherValue == null) {
				return value == otherValue;
			}
			return value.ContentType == otherValue.ContentType
				&& value.ToByteArray().AsSpan().SequenceEqual(otherValue.ToByteArray());
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override object Clone() {
			return new LocalizableImage(this);
		}

		#endregion

	}

	#endregion

}
