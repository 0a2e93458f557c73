/*
 * Schema that holds a list of image items and is bound to the ImageListSchemaManager that created
 * it. Items are read from and written to metadata under the FU1 collection name. After reading,
 * localizable captions and images are attached to resources and loaded. InitializePrimaryInfo
 * calls the virtual InitializeProperties and InitializeItems first, so a derived class can supply
 * the UId, name and items before localizable values load and the base finishes. The schema also
 * looks items up by name or UId and generates unique item names.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	using DorraVex.Common;

	/// <exclude/>
	[DesignModeClass(ResourceManager = "DorraVex.Core")]
	[DesignModeProperty(Name = "UId", UsageType = DesignModeUsageType.Advanced, IsReadOnly = true)]
	[DesignModeProperty(Name = "Items", UsageType = DesignModeUsageType.None, MetaPropertyName = "FU1")]
	[DesignModeProperty(Name = "Name", Group = "General", UsageType = DesignModeUsageType.General, IsRequired = true)]
	public class ImageListSchema: Schema, ISchemaManagerSchema<ImageListSchema>
	{
		#region Constants: Private
		private const string ItemsPropertyName = "FU1";
		#endregion

		#region Fields: Private
		private ImageListSchemaItemCollection _items;

		private Guid _parentSchemaUId;

		private ImageListSchema _parentSchema;
		private readonly ImageListSchemaManager _imageListSchemaManager;
		
		#endregion

		#region Constructors: Public

		public ImageListSchema(ImageListSchemaManager imageListManager) : base(imageListManager)
		{
			_imageListSchemaManager = imageListManager;
		}

		public ImageListSchema(ImageListSchema source) : base(source)
		{
			_imageListSchemaManager = source._imageListSchemaManager;
			// Copies each source item into a fresh collection rather than sharing the source's
			// collection.
			_items = new ImageListSchemaItemCollection(source.Items);
		}
		#endregion
		#region Properties: Public
		public static Guid BaseSchemaUId {
			get {
				return new Guid("{0A908E8C-D74D-4C66-8830-3FDF57718838}");
			}
		}
		
		public override IManager Manager {
			get {
				return _imageListSchemaManager;
			}
		}
		public ImageListSchemaItemCollection Items {
			get {
				// Created lazily on first access, with this schema set as the collection's parent.
				return (_items) ?? (_items = new ImageListSchemaItemCollection() {
					ParentMetaSchema = this
				});
			}
		}

		public Guid ParentSchemaUId {
			get {
				return _parentSchemaUId;
			}
			set {
				_parentSchemaUId = value;
			}
		}

		public ImageListSchema ParentSchema {
			get {
				return _parentSchema;
			}
			set {
				// Setting the parent schema keeps ParentSchemaUId in step, using Guid.Empty for
				// null; setting ParentSchemaUId alone leaves ParentSchema unchanged.
				_parentSchemaUId = (value == null) ? Guid.Empty : value.UId;
				_parentSchema = value;
			}
		}

		public ImageListSchemaManager ImageListSchemaManager
		{
			get
			{
				return _imageListSchemaManager;
			}
		}
		#endregion

		#region Methods: Protected
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// Items sit under the FU1 name: the existing items are cleared, the reader steps into
			// the collection, reads the items and steps back out, mirroring WriteMetaData.
			if (reader.CurrentName == ItemsPropertyName) {
				Items.Clear();
				reader.ReadInto();
				Items.ReadMetaData(reader);
				reader.ReadOut();
			}
		}

		protected override void CompleteApplyingMetaDataValues()
		{
			base.CompleteApplyingMetaDataValues();
			// Runs after all metadata values are applied, so resource info is attached to the
			// items just read before their culture values load.
			InitializeLocalizableValues();
			LoadLocalizableValues();			
		}

		protected virtual void InitializeProperties() {
			UId = ImageListSchema.BaseSchemaUId;
			Name = "ImageList";
		}
		protected virtual void InitializeItems() {
		}
		#endregion

		#region Methods: Public
		public override void InitializePrimaryInfo() {
			// Order matters: properties and items must exist before their localizable values are
			// loaded.
			InitializeProperties();
			InitializeItems();
			LoadLocalizableValues();
			base.InitializePrimaryInfo();
		}
		public override void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName = null)
		{
			base.InitializeLocalizableValues(resourceManagerName, resourceGroupName);
			// Items get their own resource group, made by joining the schema's group and "Items"
			// with a dot.
			var itemsResourceGroupName = StringUtilities.ConcatIfNotEmpty(new[] { resourceGroupName, "Items" }, ".");
			Items.InitializeLocalizableValues(Storage, resourceManagerName, itemsResourceGroupName);
		}

		public override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited)
		{
			base.GetLocalizableValues(values, includeInherited);
			Items.GetLocalizableValues(values);
		}

		public override void LoadLocalizableValues()
		{
			base.LoadLocalizableValues();
			Items.LoadLocalizableValues();
		}
		public override void InitializeCreatedInSchemaUId() {
			
		}
		public override void InitializeModifiedInSchemaUId() {
			
		}
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteStartCollection(ItemsPropertyName);
			Items.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}
		public override object Clone() {
			return new ImageListSchema(this);
		}
		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			base.GetMetaItems(metaItems);
			Items.GetMetaItems(metaItems);
		}

		public string GenerateItemUniqueName(string prefix) {
			// Tries the prefix plus 1, 2, 3 and so on until no item has that name: with "Image1"
			// taken and "Image2" free, the prefix "Image" yields "Image2". Digits use the
			// invariant culture.
			int index = 0;
			string itemName;
			do {
				index ++;
				itemName = prefix + index.ToString(CultureInfo.InvariantCulture);
			} while (FindItemByName(itemName) != null);
			return itemName;
		}

		public ImageListSchemaItem FindItemByName(string itemName)
		{
			return Items.FindByName(itemName);
		}
		public ImageListSchemaItem FindItemByUId(Guid id)
		{
			return Items.FindByUId(id);
		}

		public void AddImage(Guid uid) {
			// The new item has only its UId set; its name, caption and image stay at their
			// defaults.
			var item = new ImageListSchemaItem { UId = uid };
			Items.Add(item);
		}
		
		public bool AssignParentSchema(ImageListSchema parentSchema) {
			return false;
		}

		#endregion

	}
}
