/*
 * Image list entry with a UId, a name, a localizable caption and a localizable image. The UId and
 * name are read from metadata under FU1 and FU2. The caption and image are bound to resources
 * under a group that the owning collection supplies, either keeping or resetting their current
 * values.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;

	/// <exclude/>
	[DesignModeClass(ResourceManager = "DorraVex.Core")]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeProperty(Name = "Name", Group = "General", AllowEditInherited = false, DefValue = "")]
	[DesignModeProperty(Name = "UId", UsageType = DesignModeUsageType.Advanced, IsReadOnly = true)]
	[DesignModeProperty(Name = "Caption", Group = "General", UsageType = DesignModeUsageType.Advanced, Position = 2,
		ValuesProvider = "LocalizableStringProvider", Editor = "xtype=localizabletextedit",
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "Image", Group = "General", UsageType = DesignModeUsageType.General, Position = 3,
		FormatType = DesignModePropertyScriptFormatType.SetMethod, ClientScriptFormat = "{0}.setImage({1});",
		Editor = "xtype=fileuploadedit")]
	public class ImageListSchemaItem : MetaItem
	{
		#region Constants: Private
		private const string ImageListSchemaItemUIdPropertyName = "FU1";
		private const string ImageListSchemaItemNamePropertyName = "FU2";
		#endregion

		#region Fields: Private
		/// <exclude/>
		private LocalizableString _caption;

		private LocalizableImage _image;
		#endregion

		#region Constructors: Public

		public ImageListSchemaItem()
		{
		}
		#endregion

		public ImageListSchemaItem(ImageListSchemaItem source)
			: base(source)
		{
			// Reads through the source's getters, which create empty caption or image values on
			// the source if it had none.
			Caption = source.Caption;
			Image = source.Image;
		}
		#region Properties: Public

		public LocalizableString Caption
		{
			get
			{
				// Lazily created, so the getter never returns null.
				return _caption ?? (_caption = new LocalizableString());
			}
			set
			{
				_caption = value;
			}
		}

		public LocalizableImage Image {
			get
			{
				return _image ?? (_image = new LocalizableImage());
			}
			set
			{
				_image = value;
			}
		}
		#endregion

		#region Methods: Private

		private void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
			string resourceGroupName, bool resetValue)
		{
			// Resource names add ".Caption" and ".Image" to the group: with group G, the caption
			// uses G.Caption. resetValue is passed on unchanged.
			Caption.SetResourceInfo(storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName,
				"Caption", "."), resetValue);
			Image.SetResourceInfo(storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName,
				"Image", "."), resetValue);
		}
		protected override void ApplyMetaDataValue(DataReader reader)
		{
			base.ApplyMetaDataValue(reader);
			string propertyName = reader.CurrentName;
			// A property name matches at most one branch; the return skips the name check once the
			// UId has been read.
			if (propertyName == ImageListSchemaItemUIdPropertyName) {
				UId = reader.GetGuidValue();
				return;
			}
			if (propertyName == ImageListSchemaItemNamePropertyName) {
				Name = reader.GetStringValue();
			}
		}

		#endregion

		#region Methods: Internal

		internal void ReInitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
			string resourceGroupName)
		{
			// Passes true for resetValue, while InitializeLocalizableValues below passes false;
			// otherwise the two calls are the same.
			InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName, true);
		}

		internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
			string resourceGroupName)
		{
			InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName, false);
		}

		#endregion

		#region Methods: Public

		public override object Clone()
		{
			return new ImageListSchemaItem(this);
		}
		#endregion
	}
}
