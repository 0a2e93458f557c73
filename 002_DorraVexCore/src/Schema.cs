/*
 * Provides the abstract base for runtime-metadata schemas, along with a reader for
 * column-information rows and an exception type for imports. A schema holds a caption, a
 * description and three lazily built collections: methods, localizable strings and usings.
 * WriteMetaData writes these under short keys, and ApplyMetaDataValue reads them back under the
 * same keys. The localizable values are bound to resource storage under a resource manager named
 * after the schema UId. Localized edits and renames are queued in a change collection, which keeps
 * one entry per culture, source UId and action. Unique item names and captions come from a numeric
 * index that is appended to a prefix.
 */
namespace DorraVex.Core
{
	using DorraVex.Core.DB;
	using DorraVex.Core.Configuration;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using System.Diagnostics;
	using Packages;
	using CodeGeneration;
	using DorraVex.Core.DI;
	using DorraVex.Core.DesignMode;
	using System.Linq;
	using System.Globalization;

	#region Schemas

	#region Class: Schema

	/// <summary>
	/// Base class of runtime-metadata objects.
	/// </summary>
	[MetaType("{3D13F030-6745-4f00-A7DB-07D3823B6A03}")]
	[DesignModeProperty(
		Name = "Caption",
		FormatType = DesignModePropertyScriptFormatType.SetMethod,
		MetaPropertyName = CaptionPropertyName,
		ValuesProvider = "LocalizableStringProvider",
		Editor = "xtype=localizabletextedit",
		ForeignPackageEditMode = ForeignPackageEditMode.Edit,
		IsRequired = true
	)]
	[DesignModeProperty(
		Name = "Description",
		UsageType = DesignModeUsageType.Advanced,
		MetaPropertyName = DescriptionPropertyName,
		ValuesProvider = "LocalizableStringProvider",
		Editor = "xtype=localizabletextedit"
	)]
	[DesignModeProperty(
		Name = "Methods",
		UsageType = DesignModeUsageType.None,
		MetaPropertyName = MethodsPropertyName,
		ForeignPackageEditMode = ForeignPackageEditMode.ItemsAdd | ForeignPackageEditMode.ItemsMove
	)]
	[DesignModeProperty(
		Name = "LocalizableStrings",
		UsageType = DesignModeUsageType.None,
		MetaPropertyName = LocalizableStringsPropertyName,
		ForeignPackageEditMode = ForeignPackageEditMode.ItemsAdd | ForeignPackageEditMode.ItemsMove
	)]
	[DesignModeProperty(
		Name = "Usings",
		UsageType = DesignModeUsageType.None,
		MetaPropertyName = UsingsPropertyName,
		ForeignPackageEditMode = ForeignPackageEditMode.ItemsAdd | ForeignPackageEditMode.ItemsMove
	)]
	[DesignModeProperty(Name = "DenyExtending", MetaPropertyName = DenyExtendingPropertyName)]
	[DesignModeProperty(Name = "ExtendParent", MetaPropertyName = ExtendParentPropertyName, IsReadOnly = true)]
	[DesignModeProperty(Name = "PackageUId", UsageType = DesignModeUsageType.General, IsRequired = true, MetaPropertyName = PackageUIdPropertyName, ValuesProvider = "PackageUIdValuesProvider")]
	[DesignModeProperty(Name = "CreatedInVersion", MetaPropertyName = CreatedInVersionMetaPropertyName, IsReadOnly = true, UsageType = DesignModeUsageType.None)]
	[DebuggerDisplay("Name = {Name}; UId = {UId}; ExtendParent={ExtendParent}")]
	public abstract partial class Schema : MetaSchema, IManagerItemInstance {

		#region Constants: Private

		// Keys under which WriteMetaData writes each property and ApplyMetaDataValue recognises
		// it; the design-mode attributes above refer to them as well. Both methods must use the
		// same constant, because the read switch has no default case and silently skips any key it
		// doesn't know.
		private const string MethodsPropertyName = "B1";
		private const string LocalizableStringsPropertyName = "B2";
		private const string UsingsPropertyName = "B3";
		private const string CaptionPropertyName = "B4";
		private const string DescriptionPropertyName = "B5";
		private const string CreatedInVersionMetaPropertyName = "B8";
		private const string DenyExtendingPropertyName = "B9";
		internal const string PackageUIdPropertyName = "B6";
		internal const string ExtendParentPropertyName = "B7";
		// This is the property's own name, distinct from the metadata key that
		// CreatedInVersionMetaPropertyName holds.
		internal const string CreatedInVersionPropertyName = "CreatedInVersion";

		#endregion

		#region Fields: Private

		// Only the private InitializeLocalizableValues takes this lock, around binding the strings
		// and methods; LoadLocalizableValues and GetLocalizableValues read those collections
		// without it.
		private readonly object _localizableStringsObject = new object();
		private SchemaLocalizablePropertyChangeCollection _localizablePropertyChanges;

		#endregion

		#region Properties: internal

		// Seeded from the global setting for each instance. When it is false, ApplyMetaDataValue
		// ignores a stored package UId, and GetItemDescriptor may resolve the package name from
		// RealUId instead.
		internal bool ReadPackageUIdFromMetaData { get; set; } = GlobalAppSettings.ReadPackageUIdFromMetadata;

		#endregion
		private IPackageNameResolver _packageNameResolver;
		private UserConnection _systemUserConnection;
		// Never null: the primary constructor throws on null, and the copy constructor takes the
		// source's manager.
		private readonly ISchemaManager _schemaManager;
		private Collection<Guid> _referenceSchemaUIds;
		// A separate flag rather than a null check, so the getter creates the empty caption only
		// once and a merged value assigned through the setter is never replaced.
		private bool _isCaptionInitialized;
		private LocalizableString _caption;
		private SchemaMethodCollection _methods;
		private SchemaUsingCollection _usings;
		private SchemaLocalizableStringCollection _localizableStrings;
		private bool _isInitialized;
		private bool _isDescriptionInitialized;
		private LocalizableString _description;
		// Empty means the creation version is unknown, and GetIsPrefixRequired then returns false.
		private string _createdInVersion = string.Empty;

		#region Constructors: Protected

		protected Schema(ISchemaManager schemaManager) {
			_schemaManager = schemaManager ?? throw new ArgumentNullException(nameof(schemaManager));
		}

		// Caption and description go through their setters, which merge new LocalizableString
		// copies into the backing fields. Each collection is copied only when the source has
		// items; otherwise the field stays null, so this copy's lazy getter later builds it and
		// runs the Initialize hook. Reading source.Usings, Methods or LocalizableStrings creates
		// and initialises the source's collection if it did not exist yet.
		protected Schema(Schema source) : base(source) {
			_schemaManager = source._schemaManager;
			Caption = new LocalizableString(source.Caption);
			Description = new LocalizableString(source.Description);
			IsInitialized = source.IsInitialized;
			PackageUId = source.PackageUId;
			ExtendParent = source.ExtendParent;
			DenyExtending = source.DenyExtending;
			if (source.Usings.Count > 0) {
				_usings = new SchemaUsingCollection(source.Usings) { ParentMetaSchema = this };
			}
			if (source.Methods.Count > 0) {
				_methods = new SchemaMethodCollection(source.Methods) { ParentMetaSchema = this };
			}
			if (source.LocalizableStrings.Count > 0) {
				_localizableStrings = new SchemaLocalizableStringCollection(source.LocalizableStrings) { ParentMetaSchema = this };
			}
			// A copy keeps the source's creation version, so GetIsPrefixRequired judges the copy
			// the same way as the source.
			CreatedInVersion = source.CreatedInVersion;
		}

		#endregion

		#region Properties: Protected

		// Storage and SchemaManagerProvider both reach the workspace through the manager's
		// application connection.
		protected SysWorkspace Workspace => SchemaManager.AppConnection.Workspace;

		#endregion

		#region Properties: internal

		// Created on first access; SetLocalizedPropertyValue and RenameLocalizedProperty append to
		// it.
		internal SchemaLocalizablePropertyChangeCollection LocalizablePropertyChanges {
			get {
				return _localizablePropertyChanges ??
					(_localizablePropertyChanges = new SchemaLocalizablePropertyChangeCollection());
			}
		}
		internal string OldName { get; set; }

		// Resolved from the container on first read unless a value was assigned; the result is
		// cached in the field.
		internal IPackageNameResolver PackageNameResolver {
			get {
				return _packageNameResolver ?? (_packageNameResolver = CoreApiContainer.Resolve<IPackageNameResolver>());
			}
			set {
				_packageNameResolver = value;
			}
		}

		internal bool HasBodyInMetaData { get; set; }

		#endregion
		#region Properties: Public -> bool
		public virtual bool ItemsSequentiallyNumbered => false;

		#endregion
		#region Properties: Public -> Other

		// Falls back to the application connection's system user connection whenever none has been
		// set, and that fallback is read on every call rather than cached.
		public UserConnection SystemUserConnection {
			get {
				return _systemUserConnection ?? SchemaManager.AppConnection.SystemUserConnection;
			}
			internal set {
				_systemUserConnection = value;
			}
		}

		public ISchemaManager SchemaManager {
			get {
				return _schemaManager;
			}
		}

		public IManagerItem ManagerItem { get; set; }

		// Yields null when ManagerItem does not implement ISchemaManagerItem; the setter simply
		// stores into ManagerItem.
		public ISchemaManagerItem SchemaManagerItem {
			get {
				return ManagerItem as ISchemaManagerItem;
			}
			set {
				ManagerItem = value;
			}
		}

		public bool IsCoreSchema {
			get; set;
		}

		public IResourceManager ResourceManager { get; set; }

		// Core schemas have no storage, so InitializeLocalizableValues passes null to
		// SetResourceInfo for them.
		public IResourceStorage Storage {
			get {
				if(IsCoreSchema) {
					return null;
				}
				return Workspace.ResourceStorage;
			}
		}

		public Guid PackageUId { get; set; }

		public virtual bool ExtendParent { get; set; }

		public Collection<Guid> ReferenceSchemaUIds {
			get {
				return _referenceSchemaUIds ?? (_referenceSchemaUIds = new Collection<Guid>());
			}
		}

		[DBMetaTypeProperty(DBMetaInfoItemType.Schema, typeof(LocalizableStringDBMetaTypeConverter))]
		[MetaTypeProperty("{C71EEECC-9C0D-4fe6-9401-44E3BBF10493}", "DorraVex.Core", "Schema.Caption")]
		public LocalizableString Caption {
			// The first read creates an empty string. The setter merges the assigned value into
			// the current one through LocalizableString.Merge instead of replacing it, and sets
			// the flag so the getter keeps the result.
			get {
				if(!_isCaptionInitialized) {
					_caption = new LocalizableString();
					_isCaptionInitialized = true;
				}
				return _caption;
			}
			set {
				_caption = LocalizableString.Merge(_caption, value);
				_isCaptionInitialized = true;
			}
		}

		[MetaTypeProperty("{CF300D60-27A1-4C44-BF0D-AE2C3372EF2E}")]
		public SchemaMethodCollection Methods {
			get {
				if(_methods == null) {
					_methods = new SchemaMethodCollection() {
						ParentMetaSchema = this
					};
					InitializeMethods();
				}
				return _methods;
			}
		}

		// Looks at the field only, so it never creates or initialises the collection. It returns
		// false before the first Methods read, even if InitializeMethods would add items.
		public bool HasMethods {
			get {
				return _methods != null && _methods.Count > 0;
			}
		}

		[MetaTypeProperty("{CAF30A49-B813-43FD-8D7F-0C46E72FA2D3}")]
		public SchemaUsingCollection Usings {
			get {
				if(_usings == null) {
					_usings = new SchemaUsingCollection() {
						ParentMetaSchema = this
					};
					InitializeUsings();
				}
				return _usings;
			}
		}

		[MetaTypeProperty("{53B29047-2FA9-4009-BF8C-113B7EA1F2E5}")]
		public SchemaLocalizableStringCollection LocalizableStrings {
			get {
				if(_localizableStrings == null) {
					_localizableStrings = new SchemaLocalizableStringCollection() {
						ParentMetaSchema = this
					};
					InitializeLocalizableStrings();
				}
				return _localizableStrings;
			}
		}

		public bool IsInitialized {
			get {
				return _isInitialized;
			}
			protected set {
				_isInitialized = value;
			}
		}

		public bool IsAggregated { get; set; }

		// Behaves like Caption: it is created empty on first read, and values assigned to it are
		// merged into the current one.
		public LocalizableString Description {
			get {
				if(!_isDescriptionInitialized) {
					_description = new LocalizableString();
					_isDescriptionInitialized = true;
				}
				return _description;
			}
			set {
				_description = LocalizableString.Merge(_description, value);
				_isDescriptionInitialized = true;
			}
		}

		public ManagerProvider AppManagerProvider {
			get {
				return _schemaManager.AppConnection.AppManagerProvider;
			}
		}

		public SchemaManagerProvider SchemaManagerProvider => Workspace.SchemaManagerProvider;

		public string SchemaNamePrefix => SystemUserConnection.SchemaNamePrefix;

		[MetaTypeProperty("{A4E12596-007E-4B27-9460-AAB24E2D876D}", DefValue = "", IsExtraProperty = true)]
		public string CreatedInVersion {
			get {
				return _createdInVersion;
			}
			set {
				_createdInVersion = value;
			}
		}

		public bool DenyExtending { get; set; }

		public bool IsStaticContentNotGenerated { get; set; }

		#endregion

		#region Methods: Private

		// Combines the item's own NamePrefix with the descriptor's DefNamePrefix, or with the
		// item's type name when DefNamePrefix is empty. For example, NamePrefix "Usr", no
		// DefNamePrefix and an item of type SchemaMethod give "UsrSchemaMethod".
		private string GenerateItemNamePrefix(IMetaItem item, DesignModeClassDescriptor classDescriptor) {
			string genericPrefix = string.IsNullOrEmpty(classDescriptor.DefNamePrefix)
				? item.GetType().Name
				: classDescriptor.DefNamePrefix;
			return item.NamePrefix + genericPrefix;
		}
		// With index 3, the example above gives the name "UsrSchemaMethod3". A caption is set only
		// when the descriptor exposes a "Caption" property, and then it is assigned through that
		// descriptor rather than on the item.
		private void SetUniqueNameAndCaptionForItem(IMetaItem item, DesignModeClassDescriptor classDescriptor, int index) {
			string genericNamePrefix = GenerateItemNamePrefix(item, classDescriptor);
			item.Name = genericNamePrefix + index;
			DesignModePropertyDescriptor captionDescriptor = classDescriptor.Properties.FindByName("Caption");
			if(captionDescriptor == null) {
				return;
			}
			LocalizableString caption = GenerateItemCaption(classDescriptor, index);
			captionDescriptor.SetValue(item, caption);
		}

		// Joins the group name with each part using "." through ConcatIfNotEmpty. Caption and
		// description are always bound. Localizable strings are bound only when non-empty, and
		// counting them creates that collection. Methods are checked through HasMethods, so an
		// unbuilt methods collection stays unbuilt. resetCachedValues is passed through to every
		// bind.
		private void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName, bool resetCachedValues) {
			Caption.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Caption", "."), resetCachedValues);
			Description.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Description", "."), resetCachedValues);
			lock(_localizableStringsObject) {
				if(LocalizableStrings.Count > 0) {
					LocalizableStrings.InitializeLocalizableValues(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "LocalizableStrings", "."), resetCachedValues);
				}
				if(HasMethods) {
					Methods.InitializeLocalizableValues(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Methods", "."), resetCachedValues);
				}
			}
		}

		#endregion

		#region Methods: Protected

		// Calls the finders in order and returns the first non-null result. Because LINQ evaluates
		// lazily, later finders do not run after a hit. Returns null when no finder matches or
		// none are given.
		protected static MetaItem FindItem<T>(T arg, params Func<T, MetaItem>[] methods) {
			return methods
				.Select(findMethod => findMethod(arg))
				.FirstOrDefault(result => result != null);
		}

		// The base class handles its own keys first. Each collection entry is read between
		// ReadInto and ReadOut; dropping either call would leave the reader at the wrong nesting
		// level for the keys that follow.
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			string name = reader.CurrentName;
			switch(name) {
				case MethodsPropertyName:
					reader.ReadInto();
					Methods.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case LocalizableStringsPropertyName:
					reader.ReadInto();
					LocalizableStrings.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case UsingsPropertyName:
					reader.ReadInto();
					Usings.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case PackageUIdPropertyName:
					if(!ReadPackageUIdFromMetaData) {
						break;
					}
					PackageUId = reader.GetGuidValue();
					break;
				case ExtendParentPropertyName:
					ExtendParent = reader.GetBoolValue();
					break;
				case CreatedInVersionMetaPropertyName:
					CreatedInVersion = reader.GetStringValue();
					break;
				case DenyExtendingPropertyName:
					DenyExtending = reader.GetBoolValue();
					break;
			}
		}

		protected virtual void InitializeMethods() {}

		protected virtual void InitializeLocalizableStrings() {}

		protected virtual void InitializeUsings() {}

		protected void SetMethodsDefInheritance() {
		}

		// Reading LocalizableStrings here may create the collection and run its initialisation
		// hook before the flags are set.
		protected void SetLocalizableStringsDefInheritance() {
			foreach(SchemaLocalizableString s in LocalizableStrings) {
				s.IsInherited = true;
				s.IsOverride = false;
			}
		}

		/// <summary>
		/// Returns the first index from 1 up whose name, the prefix followed by the index, no item of the
		/// schema has, comparing without regard to case.
		/// </summary>
		public virtual int GenerateItemUniqueIndex(string prefix) {
			// Collects every meta item, including the schema itself, and skips null names. For
			// example, with the names "Method1" and "method2" and the prefix "Method", indexes 1
			// and 2 are taken (case is ignored), so the method returns 3. The invariant culture
			// keeps the digits stable.
			var metaItems = new List<IMetaItem>();
			GetMetaItems(metaItems);
			var names = new HashSet<string>(metaItems.Select(metaItem => metaItem.Name).Where(name => name != null),
				StringComparer.OrdinalIgnoreCase);
			int index = 1;
			while (names.Contains(prefix + index.ToString(CultureInfo.InvariantCulture))) {
				index++;
			}
			return index;
		}

		// Unlike the private overload for IMetaItem, this one does not prepend the item's own
		// NamePrefix.
		protected string GenerateItemNamePrefix(IDesignItem item, DesignModeClassDescriptor classDescriptor) {
			if(!string.IsNullOrEmpty(classDescriptor.DefNamePrefix)) {
				return classDescriptor.DefNamePrefix;
			}
			return item.GetType().Name;
		}

		// new Version throws on a string it cannot parse. A prefix is required only for schemas
		// created in the threshold version or a later one.
		protected virtual bool GetIsPrefixRequired() {
			if(StringUtilities.IsNullOrEmpty(CreatedInVersion)) {
				return false;
			}
			return new Version(CreatedInVersion) >= FeatureUtilities.GetVersionWithRequiredPrefix();
		}

		#endregion

		#region Methods: internal

		// The package name is looked up by RealUId only when the metadata package UId is being
		// ignored, PackageUId is empty and a resolver is available. Reading PackageNameResolver
		// resolves it from the container first.
		internal virtual ItemDescriptor GetItemDescriptor() {
			var descriptor = ItemDescriptor.GetFromSchema(this, SystemUserConnection);
			if (!ReadPackageUIdFromMetaData && GuidUtilities.IsEmpty(PackageUId) && PackageNameResolver != null) {
				descriptor.PackageName = PackageNameResolver.GetPackageNameBySchemaRealUId(RealUId);
			}
			return descriptor;
		}

		// Caption and description are always loaded. Counting LocalizableStrings creates that
		// collection, while HasMethods leaves an unbuilt methods collection untouched.
		internal virtual void LoadLocalizableValues(IEnumerable<CultureInfo> culturesInfo) {
			Caption.LoadCultureValues(culturesInfo);
			Description.LoadCultureValues(culturesInfo);
			if(LocalizableStrings.Count > 0) {
				LocalizableStrings.LoadLocalizableValues(culturesInfo);
			}
			if(HasMethods) {
				Methods.LoadLocalizableValues(culturesInfo);
			}
		}

		#endregion

		#region Methods: Public

		// The "N" format gives 32 hex digits without hyphens. GetResourceManagerName passes UId,
		// not RealUId.
		public static string GetShemaResourceManagerName(Guid schemaRealUId) {
			return schemaRealUId.ToString("N");
		}

		public override string GetResourceManagerName() {
			return GetShemaResourceManagerName(UId);
		}

		// All three collections are written every time, even when empty, each between a start and
		// a finish marker. Touching them here triggers their lazy initialisation. Each scalar is
		// written together with its default value.
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteStartCollection(MethodsPropertyName);
			Methods.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartCollection(LocalizableStringsPropertyName);
			LocalizableStrings.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartCollection(UsingsPropertyName);
			Usings.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteValue(PackageUIdPropertyName, PackageUId, System.Guid.Empty);
			writer.WriteValue(ExtendParentPropertyName, ExtendParent, false);
			writer.WriteValue(CreatedInVersionMetaPropertyName, CreatedInVersion, string.Empty);
			writer.WriteValue(DenyExtendingPropertyName, DenyExtending, false);
		}

		// OldName is always recorded. A rename is queued only once InitializePrimaryInfo has
		// marked the schema initialised, so name changes made during setup are not logged.
		public override void HandleNameChanging(string oldName) {
			base.HandleNameChanging(oldName);
			OldName = oldName;
			if(!IsInitialized) {
				return;
			}
			RenameLocalizedProperty(oldName, null);
		}

		public virtual void SetDefInheritance() {

		}

		public virtual void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName) {
			InitializeLocalizableValues(resourceManagerName, resourceGroupName, false);
		}

		public virtual void InitializeLocalizableValues(string resourceManagerName) {
			InitializeLocalizableValues(resourceManagerName, null);
		}

		public virtual void ReInitializeLocalizableValues(string resourceManagerName, string resourceGroupName = null) {
			InitializeLocalizableValues(resourceManagerName, resourceGroupName, true);
		}

		public virtual void GetLocalizableValues(ICollection<LocalizableValue> values) {
			GetLocalizableValues(values, false);
		}

		// Caption and description are always added. The collections contribute only when they have
		// items or, for methods, when they have been built.
		public virtual void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			values.Add(Caption);
			values.Add(Description);
			if(LocalizableStrings.Count > 0) {
				LocalizableStrings.GetLocalizableValues(values);
			}
			if(HasMethods) {
				Methods.GetLocalizableValues(values);
			}
		}

		public virtual void LoadLocalizableValues() {
			LoadLocalizableValues(GeneralResourceStorage.Cultures);
		}

		public virtual void GetParentRealUIds(Collection<Guid> realUIds) {

		}

		public void InitializeLocalizableValues() {
			InitializeLocalizableValues(GetResourceManagerName());
		}

		// Queues an Edit keyed by culture and UId, so a repeated edit for the same pair only
		// overwrites the stored value. For example, Name "Account" with child "Title" gives the
		// object name "AccountSchema.Title" and uses the child's UId.
		public void SetLocalizedPropertyValue(string culture, IMetaItem childProperty, string propertyName, string value) {
			Guid propertyUId = UId;
			string objectName = Name + "Schema";
			if(childProperty != null) {
				objectName += "." + childProperty.Name;
				propertyUId = childProperty.UId;
			}
			LocalizablePropertyChanges.Add(culture, propertyUId, objectName, propertyName,
				SchemaLocalizablePropertyChangeAction.Edit, value);
		}

		// An empty old name is ignored. For the schema itself, "Acc" becomes "AccSchema", and the
		// target is the current name plus "Schema". For a child, the old name becomes
		// "AccountSchema.OldTitle" and the target "AccountSchema.Title". A second rename of the
		// same UId only updates the target, so the first old name is kept.
		public override void RenameLocalizedProperty(string oldName, IMetaItem childProperty) {
			if(string.IsNullOrEmpty(oldName)) {
				return;
			}
			Guid propertyUId = UId;
			string objectName = Name + "Schema";
			if(childProperty != null) {
				oldName = objectName + "." + oldName;
				objectName += "." + childProperty.Name;
				propertyUId = childProperty.UId;
			} else {
				oldName += "Schema";
			}
			LocalizablePropertyChanges.Add(string.Empty, propertyUId, oldName, string.Empty,
				SchemaLocalizablePropertyChangeAction.Rename, objectName);
		}

		// After this, HandleNameChanging starts queueing renames.
		public virtual void InitializePrimaryInfo() {
			_isInitialized = true;
		}

		// References declared on the collection come first, followed by each method's own
		// references in method order. Reading Methods builds that collection if needed.
		public virtual CodeCompilerReferenceCollection GetSchemaReferences() {
			var refs = new CodeCompilerReferenceCollection();
			foreach (CodeCompilerReference reference in Methods.References) {
				refs.Add(reference);
			}
			foreach (SchemaMethod method in Methods) {
				foreach (CodeCompilerReference methodReference in method.References) {
					refs.Add(methodReference);
				}
			}
			return refs;
		}

		// The base text is the descriptor's Description when it has a value for the current
		// culture, and its Caption otherwise. Every culture then gets that text plus " " and the
		// index, or an empty string when it has no value. For example, "Method" with index 2 gives
		// "Method 2".
		public LocalizableString GenerateItemCaption(DesignModeClassDescriptor classDescriptor, int index) {
			var caption = new LocalizableString(classDescriptor.Description.HasCultureValue(GeneralResourceStorage.CurrentCulture)
				? classDescriptor.Description
				: classDescriptor.Caption);
			foreach (var culture in GeneralResourceStorage.Cultures) {
				caption.SetCultureValue(culture, !caption.HasCultureValue(culture)
					? string.Empty
					: caption.GetCultureValue(culture) + " " + index);
			}
			return caption;
		}

		// Sets the caption on the item directly, without checking the descriptor for a Caption
		// property.
		public virtual void SetUniqueNameAndCaptionForItem(IDesignItem item, DesignModeClassDescriptor classDescriptor, int index) {
			string genericNamePrefix = GenerateItemNamePrefix(item, classDescriptor);
			item.Name = genericNamePrefix + index;
			item.Caption = GenerateItemCaption(classDescriptor, index);
		}

		// Resolves the descriptor for the item's runtime type and derives the prefix from it. The
		// index is chosen against the names of all items in the schema, so it is unique across the
		// whole schema.
		public void SetUniqueNameAndCaptionForItem(IDesignItem item) {
			DesignModeClassDescriptor classDescriptor = AppManagerProvider.AppConnection.DesignModeClassResolver.ResolveClass(item.GetType(), DesignModeItemKind.All, DesignModeUsageType.Available);
			string genericNamePrefix = GenerateItemNamePrefix(item, classDescriptor);
			int index = GenerateItemUniqueIndex(genericNamePrefix);
			SetUniqueNameAndCaptionForItem(item, classDescriptor, index);
		}

		// The index comes from the given collection's own generator, so uniqueness is checked only
		// within that collection.
		public void SetUniqueNameAndCaptionForItem<TItemType>(TItemType item, MetaItemCollection<TItemType> items) where TItemType : class, IMetaItem {
			DesignModeClassDescriptor classDescriptor = AppManagerProvider.AppConnection.DesignModeClassResolver.ResolveClass(item.GetType(), DesignModeItemKind.All, DesignModeUsageType.Available);
			SetUniqueNameAndCaptionForItem(item, classDescriptor, items.GenerateItemUniqueNameIndex(classDescriptor, item.NamePrefix));
		}

		// Adds the schema first, then its methods, localizable strings and usings. All three
		// collections are built here if they do not exist yet.
		public virtual void GetMetaItems(ICollection<IMetaItem> metaItems) {
			metaItems.Add(this);
			Methods.GetMetaItems(metaItems);
			LocalizableStrings.GetMetaItems(metaItems);
			Usings.GetMetaItems(metaItems);
		}

		// A name is valid when no prefix is required, when no prefix is configured, or when it
		// starts with the prefix in a case-sensitive comparison. With the prefix "Usr", "UsrOrder"
		// passes and "usrOrder" fails.
		public virtual bool GetIsNamePrefixValid(string name) {
			return !GetIsPrefixRequired() || StringUtilities.IsNullOrEmpty(SchemaNamePrefix) || name.StartsWith(SchemaNamePrefix, StringComparison.Ordinal);
		}
		#endregion
	}

	#endregion

	#region Class: SchemaLocalizablePropertyChange

	/// <summary>
	/// Name holds the object name (the old name for a rename), and ActionValue holds the new value
	/// or the new name.
	/// </summary>
	internal class SchemaLocalizablePropertyChange {

		#region Properties: Public

		public string Culture { get; set; }
		public Guid SourceUId { get; set; }
		public string Name { get; set; }
		public string PropertyName { get; set; }
		public string ActionValue { get; set; }
		public SchemaLocalizablePropertyChangeAction Action { get; set; }

		#endregion

	}

	#endregion

	#region Class: SchemaLocalizablePropertyChangeCollection

	internal class SchemaLocalizablePropertyChangeCollection
			: Collection<SchemaLocalizablePropertyChange> {

		#region Methods: Public

		/// <summary>
		/// Returns the first entry whose culture matches ordinally, with the same source UId and
		/// the same action, or null if there is none.
		/// </summary>
		public SchemaLocalizablePropertyChange Find(string culture, Guid sourceUId,
				SchemaLocalizablePropertyChangeAction action) {
			foreach(SchemaLocalizablePropertyChange localizedChange in this) {
				if(localizedChange.Culture.Equals(culture, StringComparison.Ordinal)) {
					if(localizedChange.SourceUId.Equals(sourceUId) && localizedChange.Action == action) {
						return localizedChange;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Works as an upsert: a match found by Find has only its ActionValue replaced, and its
		/// Name and PropertyName keep the values from the first call.
		/// </summary>
		public void Add(string culture, Guid sourceUId, string name, string propertyName,
				SchemaLocalizablePropertyChangeAction action, string actionValue) {
			SchemaLocalizablePropertyChange existsChange = Find(culture, sourceUId, action);
			if(existsChange == null) {
				Add(new SchemaLocalizablePropertyChange() {
					Culture = culture, SourceUId = sourceUId, Name = name, PropertyName = propertyName,
					ActionValue = actionValue, Action = action
				});
			} else {
				existsChange.ActionValue = actionValue;
			}
		}

		#endregion

	}

	#endregion

	/// <summary>
	/// Reads column metadata from the current row of a data reader that the caller positions. Each
	/// call looks up its column by name.
	/// </summary>
	public class SchemaColumnsInfoDataReader : ISchemaColumnsInfoDataReader
	{
		#region Fields: Protected

		private readonly System.Data.IDataReader _dataReader;
		protected readonly string DataTypeColumnName = "DATA_TYPE";
		protected readonly string CharacterMaxLengthColumnName = "CHARACTER_MAXIMUM_LENGTH";
		protected readonly string PrecisionColumnName = "NUMERIC_SCALE";
		protected readonly string SizeColumnName = "NUMERIC_PRECISION";
		protected readonly string IsNullableColumnName = "IS_NULLABLE";
		protected readonly string FalseValue = "NO";

		#endregion

		#region Constructor: Public

		public SchemaColumnsInfoDataReader(System.Data.IDataReader dataReader)
		{
			_dataReader = dataReader;
		}

		#endregion
		#region Method: Private
		
		/// <summary>
		/// A DBNull value yields 0; any other value is converted to int through ValueAsType.
		/// GetOrdinal throws when the column is absent.
		/// </summary>
		private int GetIntegerValue(string columnName)
		{
			int precisionOridinal = _dataReader.GetOrdinal(columnName);
			return DataTypeUtilities.ValueAsType<int>(_dataReader.IsDBNull(precisionOridinal) ? 0
				: _dataReader.GetValue(precisionOridinal));
		}

		#endregion
		#region Methods: Public

		/// <summary>
		/// Returns the type name in upper case using the invariant culture, or an empty string when
		/// the value is null.
		/// </summary>
		public string GetDataTypeValue()
		{
			int dataTypeOridinal = _dataReader.GetOrdinal(DataTypeColumnName);
			if (!_dataReader.IsDBNull(dataTypeOridinal))
			{
				return DBUtilities.GetColumnValue<string>(_dataReader, DataTypeColumnName).ToUpperInvariant();
			}
			else
			{
				return string.Empty;
			}
		}

		public int GetCharacterMaxLengthValue()
		{
			return GetIntegerValue(CharacterMaxLengthColumnName);
		}

		public int GetPrecisionValue()
		{
			return GetIntegerValue(PrecisionColumnName);
		}

		public int GetSizeValue()
		{
			return GetIntegerValue(SizeColumnName);
		}

		/// <summary>
		/// A column counts as not nullable only when the value equals "NO", ignoring case; "YES" or
		/// any other value counts as nullable.
		/// </summary>
		public bool GetIsNullableValue()
		{
			return !string.Equals(DBUtilities.GetColumnValue<string>(_dataReader, IsNullableColumnName),
				FalseValue, StringComparison.OrdinalIgnoreCase);
		}
		#endregion
	}

	#endregion

	#region Class: ImportException

	/// <summary>
	/// Carries only a message; there is no inner-exception overload.
	/// </summary>
	public class ImportException : ApplicationException {
		#region Constructors: Public
		public ImportException(string message) : base(message) { }
		#endregion
	}

	#endregion
}
