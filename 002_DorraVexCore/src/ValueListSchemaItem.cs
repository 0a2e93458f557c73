/*
 * Models one item of a value list schema: a name, an integer value, and a caption and description
 * that are created on first read. Items read Name and Value from metadata, write Value back, and
 * every copy gets a fresh UId. InitializeSysLocalizableValues picks the resource key by where the
 * item was created: the key passed in for the schema's own items, the creating schema's name for
 * inherited ones.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;
	using System;

	/// <summary>
	/// Элемент справочника на уровне схемы.
	/// </summary>
	[MetaType("{609D6F99-9885-41C7-9539-E5B876D7FFF9}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core", OverrideResources = true)]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeProperty(Name = "Caption", Group = "General", OverrideResources = true, Position = 1,
		UsageType = DesignModeUsageType.General, AllowEditInherited = true, MetaPropertyName = "HF2",
		ValuesProvider = "LocalizableStringProvider", Editor = "xtype=localizabletextedit",
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "Name", Group = "General", OverrideResources = true, Position = 2,
		UsageType = DesignModeUsageType.General, IsRequired = true, AllowEditInherited = true, MetaPropertyName = "A2")]
	[DesignModeProperty(Name = "Value", Group = "General", OverrideResources = true, Position = 3,
		UsageType = DesignModeUsageType.General, AllowEditInherited = true, MetaPropertyName = "HF1")]
	public class ValueListSchemaItem : SchemaProperty
	{
		#region Constructors: Public

		/// <summary>
		/// Every new item gets a random UId; AssignParentSchema overwrites it afterwards to keep
		/// the parent item's UId.
		/// </summary>
		public ValueListSchemaItem() {
			UId = Guid.NewGuid();
		}

		/// <summary>
		/// The copy takes name, caption and value but gets a new UId, so it counts as a separate
		/// item.
		/// </summary>
		public ValueListSchemaItem(ValueListSchemaItem source) : base(source) {
			UId = Guid.NewGuid();
			Name = source.Name;
			Caption = source.Caption;
			Value = source.Value;
		}

		#endregion

		#region Constants: Private

		private const string ValuePropertyName = "HF1";

		private const string CaptionPropertyName = "HF2";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Because the setters also raise these flags, a caption or description set explicitly to
		/// null stays null instead of becoming a new empty LocalizableString on the next read.
		/// </summary>
		private bool _isCaptionInitialized;

		private LocalizableString _caption;

		private bool _isDescriptionInitialized;

		private LocalizableString _description;

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{DF0493F5-22A6-4719-B47B-AC2B716690C6}", "DorraVex.Core", "ValueListSchemaItem.Caption")]
		public override LocalizableString Caption {
			get {
				if (!_isCaptionInitialized) {
					_caption = new LocalizableString();
					_isCaptionInitialized = true;
				}
				return _caption;
			}

			set {
				_caption = value;
				_isCaptionInitialized = true;
			}
		}

		[MetaTypeProperty("{9A96D148-207E-49EB-A743-897394BEA31B}", "DorraVex.Core",
			"ValueListSchemaItem.Description.Caption")]
		public override LocalizableString Description {
			get {
				if (!_isDescriptionInitialized) {
					_description = new LocalizableString();
					_isDescriptionInitialized = true;
				}
				return _description;
			}
			set {
				_description = value;
				_isDescriptionInitialized = true;
			}
		}

		public int Value { get; set; }

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				// Only Name and Value are read here; the base class has already handled the
				// current key.
				case NamePropertyName:
					Name = reader.GetStringValue();
					break;
				case ValuePropertyName:
					Value = reader.GetIntValue();
					break;
			}
		}

		#endregion

		#region Methods: Internal

		internal void InitializeSysLocalizableValues(string resourceManagerName, string resourceGroupName) {
			var schema = ParentMetaSchema as ValueListSchema;
			// Items created in this schema use the key passed in. Inherited items use the creating
			// schema's type name after its last dot: TypeName DorraVex.Configuration.BaseStatus
			// with item Active gives the key BaseStatus.Items.Active.
			if (CreatedInSchemaUId == schema.UId) {
				InitializeLocalizableValues(null, resourceManagerName, resourceGroupName, false);
				return;
			}
			ISchemaManagerItem<ValueListSchema> createdInSchemaItem =
				schema.ValueListSchemaManager.GetItemByUId(CreatedInSchemaUId);
			int fullNameLastClosingBraceIndex = createdInSchemaItem.TypeName.LastIndexOf('.');
			string createdInSchemaName = createdInSchemaItem.TypeName.Substring(fullNameLastClosingBraceIndex + 1);
			InitializeLocalizableValues(null, resourceManagerName, createdInSchemaName + ".Items." + Name, false);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns a copy of this item with a new UId.
		/// </summary>
		public override object Clone() {
			return new ValueListSchemaItem(this);
		}

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(ValuePropertyName, Value, 0);
		}

		#endregion

	}
}
