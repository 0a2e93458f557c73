/*
 * Keeps a schema's named localizable strings, each pairing a Value and a Caption localizable
 * string, in a collection that owns them. On insert the collection gives an item its own parent
 * schema if it has none, and stamps items with no creation schema as created and modified in that
 * parent. On removal it detaches the item. Resource setup, value gathering and culture loading all
 * fan out from the collection to each item. The event-argument classes carry the affected schema
 * manager item for add, remove and save, and the "before" ones let handlers cancel.
 */
namespace DorraVex.Core
{
	using System.Collections.Generic;
	using System.Collections;
	using System.Globalization;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Class: SchemaLocalizableString

	[MetaType("{9F0FFB95-B193-4FB9-8D5C-CE98F830F636}")]
	[DesignModeClass(OverrideResources = true)]
	[DesignModeProperty(Name = "Caption", UsageType = DesignModeUsageType.Advanced,
		ValuesProvider = "LocalizableStringProvider", Editor = "xtype=localizabletextedit",
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "Name", IsRequired = true, AllowEditInherited = false)]
	[DesignModeProperty(Name = "Value", UsageType = DesignModeUsageType.General,
		ValuesProvider = "LocalizableStringProvider", Editor = "xtype=localizabletextedit")]
	public class SchemaLocalizableString : MetaItem, IDesignItem
	{
		/// <summary>
		/// Caches the IsInherited result, whether it was computed or set through the setter.
		/// </summary>
		private bool _isIsInheritedInitialized;
		private bool _isInherited;
		private LocalizableString _caption;
		/// <summary>
		/// Separates "never created" from "explicitly set": after Value is set to null the getter
		/// returns null instead of creating a new string, unlike Caption, which is recreated
		/// whenever it is null.
		/// </summary>
		private bool _isValueInitialized;
		private LocalizableString _value;

		public SchemaLocalizableString() {
		}

		/// <summary>
		/// Deep-copies Value and Caption into new LocalizableString instances, so editing the
		/// copy's strings leaves the source unchanged.
		/// </summary>
		public SchemaLocalizableString(SchemaLocalizableString source) : base(source) {
			Value = new LocalizableString(source.Value);
			Caption = new LocalizableString(source.Caption);
		}

		/// <summary>
		/// Sets only identity; Value and Caption are created empty on first access.
		/// </summary>
		public SchemaLocalizableString(System.Guid uid, string name) {
			UId = uid;
			Name = name;
		}

		public string ID { get; set; }

		public IMetaSchema ParentSchema { get; set; }

		public bool IsDesignMode { get; set; }

		/// <summary>
		/// True when the item was created in a schema other than its parent. Without a parent it
		/// returns false but does not cache it, so a parent assigned later is still used. Once
		/// cached, later changes to CreatedInSchemaUId or the parent are not reflected.
		/// </summary>
		public bool IsInherited {
			get {
				if (_isIsInheritedInitialized) {
					return _isInherited;
				}
				if (ParentMetaSchema == null) {
					return false;
				}
				_isInherited = !CreatedInSchemaUId.Equals(ParentMetaSchema.UId);
				_isIsInheritedInitialized = true;
				return _isInherited;
			}
			set {
				_isInherited = value;
				_isIsInheritedInitialized = true;
			}
		}

		[MetaTypeProperty("{77C6EB37-1541-4BF4-B5D5-46CA48EE0A9D}")]
		public bool IsOverride { get; set; }

		public LocalizableString Caption {
			get { return _caption ?? (_caption = new LocalizableString()); }
			set {
				_caption = value;
			}
		}

		public LocalizableString Value {
			get {
				if (!_isValueInitialized) {
					_value = new LocalizableString();
					_isValueInitialized = true;
				}
				return _value;
			}
			set {
				_value = value;
				_isValueInitialized = true;
			}
		}

		/// <summary>
		/// Points Value and Caption at resources by joining the group name with "Value" and
		/// "Caption" through a dot, giving "Strings.Title.Value" for the group "Strings.Title".
		/// </summary>
		internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
			string resourceGroupName, bool resetCachedValues = false) {
			Value.SetResourceInfo(storage, resourceManagerName,
				StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Value", "."), resetCachedValues);
			Caption.SetResourceInfo(storage, resourceManagerName,
				StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Caption", "."), resetCachedValues);
		}

		/// <summary>
		/// Adds Value before Caption, so each item contributes two entries in that order.
		/// </summary>
		internal void GetLocalizableValues(ICollection<LocalizableValue> values) {
			values.Add(Value);
			values.Add(Caption);
		}

		/// <summary>
		/// Loads values for the cultures listed by GeneralResourceStorage.
		/// </summary>
		internal void LoadLocalizableValues() {
			LoadLocalizableValues(GeneralResourceStorage.Cultures);
		}

		internal void LoadLocalizableValues(IEnumerable<CultureInfo> culturesInfo) {
			Value.LoadCultureValues(culturesInfo);
			Caption.LoadCultureValues(culturesInfo);
		}

		#region Methods: Public

		public override object Clone() {
			return new SchemaLocalizableString(this);
		}

		#endregion

	}

	#endregion

	#region Class: SchemaLocalizableStringCollection

	public class SchemaLocalizableStringCollection : FactoryMetaItemCollection<SchemaLocalizableString>
	{
		#region Constructors: Public

		public SchemaLocalizableStringCollection() {
		}

		/// <summary>
		/// Sets the parent before adding so InsertItem can fill it into copied items that lack one.
		/// </summary>
		public SchemaLocalizableStringCollection(SchemaLocalizableStringCollection source) {
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (SchemaLocalizableString item in source) {
			    Add(new SchemaLocalizableString(item));
			}
		}

		/// <summary>
		/// Adds copies, so the passed instances stay unattached to this collection.
		/// </summary>
		public SchemaLocalizableStringCollection(MetaSchema parentMetaSchema,
			params SchemaLocalizableString[] localizableStrings) {
			ParentMetaSchema = parentMetaSchema;
			foreach (SchemaLocalizableString str in localizableStrings) {
				Add(new SchemaLocalizableString(str));
			}
		}

		#endregion

		/// <summary>
		/// An item that already has a parent keeps it. Stamping an empty creation schema reads
		/// ParentMetaSchema.UId, so the collection's parent must be set before such an item is
		/// inserted.
		/// </summary>
		protected override void InsertItem(int index, SchemaLocalizableString item) {
			if (item.ParentMetaSchema == null) {
				item.ParentMetaSchema = ParentMetaSchema;
			}
			if (GuidUtilities.IsEmpty(item.CreatedInSchemaUId)) {
				item.CreatedInSchemaUId = item.ModifiedInSchemaUId = ParentMetaSchema.UId;
			}
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Reads the item before base removal, because afterwards the index refers to another item
		/// or is out of range.
		/// </summary>
		protected override void RemoveItem(int index) {
			var item = this[index];
			base.RemoveItem(index);
			item.ParentMetaSchema = null;
		}


		/// <summary>
		/// Each item's group is the given group plus its name, so "Strings" with item "Title"
		/// becomes "Strings.Title", and the item then appends ".Value" or ".Caption".
		/// </summary>
		internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
			string resourceGroupName, bool resetCachedValues = false) {
			foreach (SchemaLocalizableString localizableString in this) {
				localizableString.InitializeLocalizableValues(storage, resourceManagerName,
					$"{resourceGroupName}.{localizableString.Name}", resetCachedValues);
			}
		}

		internal void GetMetaItems(ICollection<IMetaItem> metaItems) {
			foreach (SchemaLocalizableString localizableString in this) {
				metaItems.Add(localizableString);
			}
		}

		internal void GetLocalizableValues(ICollection<LocalizableValue> values) {
			foreach (SchemaLocalizableString localizableString in this) {
				localizableString.GetLocalizableValues(values);
			}
		}

		internal void LoadLocalizableValues() {
			LoadLocalizableValues(GeneralResourceStorage.Cultures);
		}

		internal void LoadLocalizableValues(IEnumerable<CultureInfo> culturesInfo) {
			foreach (SchemaLocalizableString localizableString in this) {
				localizableString.LoadLocalizableValues(culturesInfo);
			}
		}

		#region Methods: Public

		/// <summary>
		/// Returns a deep copy built by the copy constructor, which copies every item.
		/// </summary>
		public object Clone() {
			return new SchemaLocalizableStringCollection(this);
		}

		/// <summary>
		/// Matches names ordinally, so case matters; returns the first match's Value, or null when
		/// no name matches. A null or empty name is rejected by the argument check.
		/// </summary>
		public LocalizableString FindValueByName(string name) {
			ValidateUtilities.CheckArgumentNullOrEmpty(name, "name");
			foreach (SchemaLocalizableString localizableString in this) {
				if (string.CompareOrdinal(localizableString.Name, name) == 0) {
				    return localizableString.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Same lookup as FindValueByName, but a missing name throws ItemNotFoundException carrying
		/// the name instead of returning null.
		/// </summary>
		public LocalizableString GetValueByName(string name) {
			ValidateUtilities.CheckArgumentNullOrEmpty(name, "name");
			foreach (SchemaLocalizableString localizableString in this) {
				if (string.CompareOrdinal(localizableString.Name, name) == 0) {
					return localizableString.Value;
				}
			}
			throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
				"SchemaLocalizableStringCollection.Exception.LocalizableStringNotFoundBy.Name"), name);
		}

		#endregion

	}

	#endregion

	#region Classes: Event Args

	/// <summary>
	/// The protected constructor leaves construction to the subclasses, each of which sets Item.
	/// </summary>
	public class SchemaManagerItemActionEventArgs : System.EventArgs
	{

		#region Constructors: Protected

		protected SchemaManagerItemActionEventArgs() {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Current Item.
		/// </summary>
		public ISchemaManagerItem Item {get;set;}

		#endregion

	}

	/// <summary>
	/// Handlers set IsCanceled to true to ask that the add be skipped.
	/// </summary>
	public class SchemaManagerItemBeforeAddEventArgs : SchemaManagerItemActionEventArgs
	{

		#region Constructors: Public

		public SchemaManagerItemBeforeAddEventArgs(ISchemaManagerItem item) : base() {
			Item = item;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Sets or receives a boolean flag indicating whether to cancelation add operation.
		/// </summary>
		public bool IsCanceled {get;set;}

		#endregion

	}

	public class SchemaManagerItemAfterAddEventArgs : SchemaManagerItemActionEventArgs
	{

		#region Constructors: Public

		public SchemaManagerItemAfterAddEventArgs(ISchemaManagerItem item) :
			base() {
		    Item = item;
		}

		#endregion

	}

	public class SchemaManagerItemBeforeRemoveEventArgs : SchemaManagerItemActionEventArgs
	{

		#region Constructors: Public

		public SchemaManagerItemBeforeRemoveEventArgs(ISchemaManagerItem item) :
			base() {
			Item = item;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Sets or receives a boolean flag indicating whether to cancel the delete operation.
		/// </summary>
		public bool IsCanceled {get;set;}

		#endregion

	}

	public class SchemaManagerItemAfterRemoveEventArgs : SchemaManagerItemActionEventArgs
	{

		#region Constructors: Public

		public SchemaManagerItemAfterRemoveEventArgs(ISchemaManagerItem item) :
			base() {
			Item = item;
		}

		#endregion

	}

	public class SchemaManagerItemBeforeSaveEventArgs : SchemaManagerItemActionEventArgs
	{

		#region Constructors: Public

		public SchemaManagerItemBeforeSaveEventArgs(ISchemaManagerItem item) : base() {
			Item = item;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Sets or receives a boolean flag indicating whether to cancel the save operation.
		/// </summary>
		public bool IsCanceled {get;set;}

		#endregion

	}

	public class SchemaManagerItemAfterSaveEventArgs : SchemaManagerItemActionEventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Besides the item, it reports whether the item was saved as new and the connection used
		/// for the save.
		/// </summary>
		public SchemaManagerItemAfterSaveEventArgs(ISchemaManagerItem item, bool isNew,
			UserConnection userConnection) : base() {
			Item = item;
			UserConnection = userConnection;
			IsNew = isNew;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Save schema item flag. Schema item is new or not.
		/// </summary>
		public bool IsNew { get; }

		/// <summary>
		/// UserConnection
		/// </summary>
		public UserConnection UserConnection { get; set; }

		#endregion

	}

	#endregion

}
