/*
 * Defines the metadata schema of a value list: named items with integer values, optional automatic
 * numbering, flags semantics and an optional parent schema whose items can be inherited. A schema
 * is filled either from code through InitializePrimaryInfo or from metadata through
 * ApplyMetaDataValue and CompleteApplyingMetaDataValues, and WriteMetaData writes it back under
 * the same short keys. The item collection and the parent schema are both resolved lazily and
 * cached. InitializeLocalizableValues remembers its resource names so that a collection created
 * later can be localized as well.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Схема справочника.
	/// </summary>
	[MetaType("{8ADB9C88-8372-4996-AA4D-D8EB8B3A6936}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core", OverrideResources = true)]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeGroup(Name = "Behaviour", Position = 2)]
	[DesignModeProperty(Name = "Caption", Group = "General", OverrideResources = true, Position = 1,
		UsageType = DesignModeUsageType.General, AllowEditInherited = true,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "Name", Group = "General", OverrideResources = true, Position = 2,
		UsageType = DesignModeUsageType.General, IsRequired = true, AllowEditInherited = true)]
	[DesignModeProperty(Name = "AutoValues", Group = "Behaviour", OverrideResources = true, Position = 3,
		UsageType = DesignModeUsageType.General, AllowEditInherited = true)]
	[DesignModeProperty(Name = "Flags", Group = "Behaviour", OverrideResources = true, Position = 4,
		UsageType = DesignModeUsageType.General, AllowEditInherited = true)]
	[DesignModeProperty(Name = "Items", UsageType = DesignModeUsageType.None, MetaPropertyName = "HE2")]
	public class ValueListSchema : Schema, ISchemaManagerSchema<ValueListSchema>
	{
		#region Constants: Private

		/// <summary>
		/// Keys under which each property is stored in metadata; ApplyMetaDataValue and
		/// WriteMetaData must use the same constant for a property, or a written value is not read
		/// back.
		/// </summary>
		private const string ParentSchemaUIdPropertyName = "HE1";
		private const string ItemsPropertyName = "HE2";
		private const string AutoValuesPropertyName = "HE3";
		private const string FlagsPropertyName = "HE4";

		#endregion

		#region Fields: Protected

		/// <summary>
		/// Resource names saved by InitializeLocalizableValues and reused when the Items getter
		/// creates the collection later.
		/// </summary>
		protected string _resourceManagerName;
		protected string _resourceGroupName;

		#endregion

		#region Fields: Private

		/// <summary>
		/// Separates "not resolved yet" from "resolved to null", so a missing parent is looked up
		/// once rather than on every read.
		/// </summary>
		private bool _isParentSchemaInitialized;
		private ValueListSchema _parentSchema;
		private ValueListSchemaItemCollection _items;

		#endregion

		#region Constructors: Public

		public ValueListSchema(ValueListSchemaManager valueListSchemaManager)
				: base(valueListSchemaManager) {
			_valueListSchemaManager = valueListSchemaManager;
			Caption = new LocalizableString("DorraVex.Core", "ValueListSchema.Caption");
		}

		/// <summary>
		/// A shallow clone leaves _items null, so Items is rebuilt lazily on first access.
		/// AutoValues and Flags are copied from the source.
		/// </summary>
		public ValueListSchema(ValueListSchema source, bool isShallowClone) : base(source) {
			_valueListSchemaManager = source.ValueListSchemaManager;
			// Assigning through the ParentSchemaUId setter leaves the parent unresolved, so the
			// new schema looks its parent up on first access instead of taking the source's cached
			// instance.
			ParentSchemaUId = source.ParentSchemaUId;
			AutoValues = source.AutoValues;
			Flags = source.Flags;
			if (!isShallowClone) {
				_items = new ValueListSchemaItemCollection(source.Items);
			}
		}

		/// <summary>
		/// Full copy: every item goes through ValueListSchemaItem's copy constructor, which gives
		/// each copy a new UId.
		/// </summary>
		public ValueListSchema(ValueListSchema source) : base(source) {
			_valueListSchemaManager = source.ValueListSchemaManager;
			ParentSchemaUId = source.ParentSchemaUId;
			AutoValues = source.AutoValues;
			Flags = source.Flags;
			_items = new ValueListSchemaItemCollection(source.Items);
		}

		#endregion

		#region Properties: Public

		public override IManager Manager => _valueListSchemaManager;

		private readonly ValueListSchemaManager _valueListSchemaManager;

		public ValueListSchemaManager ValueListSchemaManager => _valueListSchemaManager;

		private Guid _parentSchemaUId;

		public Guid ParentSchemaUId {
			get => _parentSchemaUId;
			// Any assignment, even of the same value, clears the cached parent, so the next
			// ParentSchema read repeats the lookup.
			set {
				_parentSchemaUId = value;
				_parentSchema = null;
				_isParentSchemaInitialized = false;
			}
		}

		public ValueListSchema ParentSchema {
			get {
				if (!_isParentSchemaInitialized) {
					// A schema not built from metadata finds its parent among the manager's
					// instances; a deserialized schema loads the parent from metadata under the
					// system user connection, and a missing item gives a null parent.
					if (!IsDeserializedFromMetaData) {
						_parentSchema = ValueListSchemaManager.FindInstanceByUId(ParentSchemaUId);
					} else {
						ISchemaManagerItem<ValueListSchema> parentSchemaItem = ValueListSchemaManager
								.GetItemFromMetaData(ParentSchemaUId, SystemUserConnection);
						_parentSchema = parentSchemaItem != null ? parentSchemaItem.Instance : null;
					}
					_isParentSchemaInitialized = true;
				}
				return _parentSchema;
			}
			// Assigning null stores Guid.Empty and marks the parent as resolved, so no lookup
			// follows.
			set {
				_parentSchemaUId = value == null ? Guid.Empty : value.UId;
				_parentSchema = value;
				_isParentSchemaInitialized = true;
			}
		}

		[MetaTypeProperty("{9841F8CA-4EBC-4F62-81B7-D9101C9A8F76}")]
		public ValueListSchemaItemCollection Items {
			get {
				// On first access the overridable InitializeItems builds the collection, and items
				// are localized only if a resource manager name was saved earlier.
				if (_items == null) {
					InitializeItems();
					if (!string.IsNullOrEmpty(_resourceManagerName)) {
						InitializeItemsLocalizableValues();
					}
				}
				return _items;
			}
		}

		/// <summary>
		/// Признак автоматической числовой нумерации элементов справочника.
		/// </summary>
		public bool AutoValues { get; set; }

		/// <summary>
		/// Признак использования элементов справочника как набора флагов.
		/// </summary>
		public bool Flags { get; set; }

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ParentSchemaUIdPropertyName:
					ParentSchemaUId = reader.GetGuidValue();
					break;
				// Items are read from a nested block: the reader steps in, the collection reads
				// its entries, and the reader steps out so the remaining properties are read at
				// the outer level. Reading through Items creates the collection first if needed.
				case ItemsPropertyName:
					reader.ReadInto();
					Items.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case AutoValuesPropertyName:
					AutoValues = reader.GetBoolValue();
					break;
				case FlagsPropertyName:
					Flags = reader.GetBoolValue();
					break;
			}
		}

		/// <summary>
		/// Core schemas skip InitializeLocalizableValues here; every schema then loads culture
		/// values for its own captions and for each item's caption and description.
		/// </summary>
		protected override void CompleteApplyingMetaDataValues() {
			base.CompleteApplyingMetaDataValues();
			if (!IsCoreSchema) {
				InitializeLocalizableValues();
			}
			LoadLocalizableValues();
		}

		protected virtual void InitializeItemsLocalizableValues() {
			// For group name MySchema the key is MySchema.Items, and the item collection then
			// appends each item name, as in MySchema.Items.Active. Core schemas take system
			// resources; others read from Storage.
			string resourceGroupKey = StringUtilities.ConcatIfNotEmpty(new[] { _resourceGroupName, "Items" }, ".");
			if (IsCoreSchema) {
				Items.InitializeSysLocalizableValues(_resourceManagerName, resourceGroupKey);
			} else {
				Items.InitializeLocalizableValues(Storage, _resourceManagerName, resourceGroupKey);
			}
		}

		/// <summary>
		/// Defaults for the base value list: automatic numbering on and flags off. Generated schema
		/// classes supply their own InitializeProperties and InitializeItems bodies.
		/// </summary>
		protected virtual void InitializeProperties() {
			UId = new Guid("{FFD66D1F-F7A2-4812-88BF-7DF6DDB90753}");
			Name = "ValueList";
			Flags = false;
			AutoValues = true;
		}

		protected virtual void InitializeItems() {
			_items = new ValueListSchemaItemCollection {
				ParentMetaSchema = this
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Calls InitializeItems directly, replacing any collection already present, and only then
		/// loads localizable values for those items.
		/// </summary>
		public override void InitializePrimaryInfo() {
			InitializeProperties();
			InitializeItems();
			LoadLocalizableValues();
			base.InitializePrimaryInfo();
		}

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// The third arguments equal the values InitializeProperties sets (true for AutoValues,
			// false for Flags), and Guid.Empty stands for no parent.
			writer.WriteValue(ParentSchemaUIdPropertyName, ParentSchemaUId, Guid.Empty);
			writer.WriteValue(AutoValuesPropertyName, AutoValues, true);
			writer.WriteValue(FlagsPropertyName, Flags, false);
			writer.WriteStartCollection(ItemsPropertyName);
			Items.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}

		public override void InitializeCreatedInSchemaUId() {
			// Игнорировние рекомендуемой инициализации для этой схемы
		}

		public override void InitializeModifiedInSchemaUId() {
			// Игнорирование рекомендуемой инициализации для этой схемы
		}

		/// <summary>
		/// Makes the schema the child of the parent schema and adds the parent's items it does not have,
		/// as inherited items with the same UIds.
		/// </summary>
		public bool AssignParentSchema(ValueListSchema parentSchema) {
			// Items that already have the same UId are kept as they are; only missing ones are
			// added, taking UId, name, caption, value and CreatedInSchemaUId from the parent item.
			// Returns true whenever it completes.
			ParentSchema = parentSchema;
			foreach (ValueListSchemaItem parentItem in parentSchema.Items) {
				if (Items.FindByUId(parentItem.UId) != null) {
					continue;
				}
				Items.Add(new ValueListSchemaItem {
					UId = parentItem.UId,
					Name = parentItem.Name,
					Caption = parentItem.Caption,
					Value = parentItem.Value,
					CreatedInSchemaUId = parentItem.CreatedInSchemaUId
				});
			}
			return true;
		}

		/// <summary>
		/// Uses the full-copy constructor, so the items in the clone have UIds that differ from the
		/// source's.
		/// </summary>
		public override object Clone() {
			return new ValueListSchema(this);
		}

		public override void InitializeLocalizableValues(string resourceManagerName,
				string resourceGroupName = null) {
			base.InitializeLocalizableValues(resourceManagerName, resourceGroupName);
			_resourceManagerName = resourceManagerName;
			_resourceGroupName = resourceGroupName;
			InitializeItemsLocalizableValues();
		}

		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			base.GetMetaItems(metaItems);
			Items.GetMetaItems(metaItems);
		}

		/// <summary>
		/// Each item adds both its caption and its description, whatever the value of
		/// includeInherited.
		/// </summary>
		public override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			foreach (ValueListSchemaItem item in Items) {
				values.Add(item.Caption);
				values.Add(item.Description);
			}
		}

		public override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			foreach (ValueListSchemaItem item in Items) {
				item.Caption.LoadCultureValues();
				item.Description.LoadCultureValues();
			}
		}

		#endregion

	}
}
