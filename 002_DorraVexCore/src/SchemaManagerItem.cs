namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.Reflection;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.Packages;

	#region Class: SchemaManagerItem<TSchemaManagerSchema>

	/// <summary>
	/// Represents manager item which stores assigned data.
	/// </summary>
	/// <typeparam name="TSchemaManagerSchema">Schema type.</typeparam>
	public class SchemaManagerItem<TSchemaManagerSchema> : ManagerItem<TSchemaManagerSchema>, ISchemaManagerItem<TSchemaManagerSchema>
			where TSchemaManagerSchema : Schema, ISchemaManagerSchema<TSchemaManagerSchema> {

		#region Fields: Private

		/// <summary>
		/// These flags are volatile so that the unlocked first check in the lazy getters sees the
		/// collections published by another thread.
		/// </summary>
		private volatile bool _extraPropertiesResolved;

		private volatile bool _userPropertiesResolved;

		internal bool IsNetStandard { get; set; } = true;

		private bool _isInstanceInitialized;

		private string _name;
		private LocalizableString _caption;
		private readonly SchemaManager<TSchemaManagerSchema> _manager;
		private LocalizableString _description;
		private Assembly _assembly;
		private int _assemblyRefCount;
		private string _managerName;
		private Dictionary<Guid, string> _referenceSchemaUIds;
		private bool _isTypeNameInitialized;
		private ExtraPropertyCollection _extraProperties;
		private UserPropertyCollection _userProperties;

		private readonly object _extraPropertiesSyncObject = new object();
		private readonly object _userPropertiesSyncObject = new object();
		private readonly object _instanceSyncObject = new object();
		private string _typeName;
		#endregion

		#region Constructors: Public

		public SchemaManagerItem(SchemaManager<TSchemaManagerSchema> manager) {
			_manager = manager;
		}

		public SchemaManagerItem(ISchemaManagerItem<TSchemaManagerSchema> source) : this(source, false) {
		}

		public SchemaManagerItem(ISchemaManagerItem<TSchemaManagerSchema> source, bool isShallowClone) {
			_manager = source.Manager as SchemaManager<TSchemaManagerSchema>;
			if (isShallowClone) {
				AssignShallow(source);
			} else {
				Assign(source);
				TSchemaManagerSchema instance = source.Instance;
				// A deep copy clones the instance. The Id is copied explicitly afterwards, which
				// suggests Clone does not carry it.
				Instance = (TSchemaManagerSchema)instance.Clone();
				Instance.Id = instance.Id;
			}
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Returns the system user connection.
		/// </summary>
		private UserConnection SystemUserConnection {
			get {
				return Manager.AppConnection.SystemUserConnection;
			}
		}

		internal string SchemaName => Name + "Schema";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the current user connection.
		/// </summary>
		/// <value>The user connection.</value>
		public UserConnection UserConnection { get; set; }

		public bool IsInstanceInitialized => _isInstanceInitialized;

		/// <summary>
		/// Gets or sets an instance of the schema.
		/// </summary>
		/// <value>The instance of the schema.</value>
		public override TSchemaManagerSchema Instance {
			get {
				// Double-checked lazy loading. The unlocked read is the fast path, and the second
				// check under the lock stops a second initialization.
				if (_isInstanceInitialized) {
					return base.Instance;
				}
				lock (_instanceSyncObject) {
					if (_isInstanceInitialized) {
						return base.Instance;
					}
					// Core schemas load from their own assembly, while all others load from the
					// manager's assembly, which a schema read from its metadata does not need.
					Assembly assembly = IsCoreSchema ? Assembly : Manager.SafeAssembly;
					base.Instance = Manager.InitializeSchema(this, assembly) as TSchemaManagerSchema;
					_isInstanceInitialized = true;
					return base.Instance;
				}
			}
			set {
				lock (_instanceSyncObject) {
					base.Instance = value;
					_isInstanceInitialized = true;
				}
			}
		}

		/// <summary>
		/// Gets  an instance of the schema without logging exceptions.
		/// </summary>
		/// <value>The instance of the schema.</value>
		public override TSchemaManagerSchema SafeInstance {
			get {
				if (_isInstanceInitialized) {
					return base.Instance;
				}
				lock (_instanceSyncObject) {
					if (_isInstanceInitialized) {
						return base.Instance;
					}
					// Unlike Instance, a manager assembly that is not yet initialized is passed as
					// null. A null result leaves the item uninitialized, so a later call tries
					// again.
					Assembly assembly = IsCoreSchema ? Assembly : Manager.IsAssemblyInitialized ? Manager.Assembly : null;
					base.Instance = Manager.InitializeSafeSchema(this, assembly) as TSchemaManagerSchema;
					if (base.Instance != null) {
						_isInstanceInitialized = true;
					}
					return base.Instance;
				}
			}
			set {
				lock (_instanceSyncObject) {
					base.Instance = value;
					_isInstanceInitialized = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the schema name.
		/// </summary>
		/// <value>The schema name.</value>
		public override string Name {
			get {
				return _name;
			}
			set {
				string prevName = _name;
				// Ordinal comparison, so a change in case alone counts as a rename. An equal name
				// skips the rename handling and keeps the cached TypeName.
				if (string.CompareOrdinal(prevName, value) == 0) {
					return;
				}
				_name = value;
				HandleNameChanging(prevName);
				// This resets the cached type name, because TypeName is built from Name.
				_isTypeNameInitialized = false;
			}
		}

		/// <summary>
		/// Gets or sets the schema caption.
		/// </summary>
		/// <value>The schema caption.</value>
		public override LocalizableString Caption {
			get {
				return _caption;
			}
			set {
				// The value is merged into the current caption rather than replacing it. Cultures
				// that are missing from the value keep their old text.
				_caption = LocalizableString.Merge(_caption, value);
			}
		}

		/// <summary>
		/// Gets the schema manager.
		/// </summary>
		/// <value>
		/// The schema manager.
		/// </value>
		public SchemaManager<TSchemaManagerSchema> Manager {
			get {
				return _manager;
			}
		}

		/// <summary>
		/// Gets or sets the schema description.
		/// </summary>
		/// <value>The schema description.</value>
		public LocalizableString Description {
			get {
				return _description;
			}
			set {
				_description = LocalizableString.Merge(_description, value);
			}
		}

		/// <summary>
		/// Gets or sets the identifier of the folder where located schema.
		/// </summary>
		/// <value>The folder identifier.</value>
		public Guid FolderId { get; set; }

		public bool IsCoreSchema { get; set; }

		IManager IManagerItem.Manager {
			get {
				return _manager;
			}
		}

		public IManagerItem ManagerItem { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the user who has created schema.
		/// </summary>
		/// <value>The user identifier.</value>
		public Guid UserId { get; set; }

		/// <summary>
		/// Gets or sets the schema assembly.
		/// </summary>
		/// <value>The schema assembly.</value>
		public Assembly Assembly {
			get { return _assembly; }
			set {
				_assembly = value;
				if (_assembly != null) {
					// The counter goes up on every non-null assignment, including a repeat of the
					// same assembly. It never goes down here.
					_assemblyRefCount++;
				}
			}
		}
		public int AssemblyRefCount {
			get { return _assemblyRefCount; }
		}

		/// <summary>
		/// Gets or sets the schema manager name.
		/// </summary>
		/// <value>The schema manager name.</value>
		public string ManagerName {
			get {
				// The manager name is filled in lazily from the manager while it is empty. This
				// means an empty value cannot be stored.
				if (_managerName.IsNullOrEmpty()) {
					_managerName = _manager.Name;
				}
				return _managerName;
			}
			set {
				_managerName = value;
			}
		}

		/// <summary>
		/// Gets the identifier of the parent schema.
		/// </summary>
		/// <value>The identifier of the parent schema.</value>
		public Guid ParentUId { get; set; }

		/// <summary>
		/// Gets the collection of linked schema identifiers.
		/// </summary>
		/// <value>The collection of linked schema identifiers.</value>
		public Dictionary<Guid, string> ReferenceSchemaUIds {
			get {
				return _referenceSchemaUIds ?? (_referenceSchemaUIds = new Dictionary<Guid, string>());
			}
		}

		/// <summary>
		/// Gets the schema type name.
		/// </summary>
		/// <value>The schema type name.</value>
		public string TypeName {
			get {
				if (_isTypeNameInitialized) {
					return _typeName;
				}
				if (!IsCoreSchema) {
					// For example, Name "Account" in namespace "N" gives "N.AccountSchema". Core
					// schemas are instead looked up by short name in the manager's assembly, and
					// FullName throws if no such type is found.
					_typeName = Manager.Namespace + "." + SchemaName;
				}
				else {
					Type schemaType = ReflectionUtilities.FindTypeByShortName(Manager.GetType().Assembly, SchemaName);
					_typeName = schemaType.FullName;
				}
				_isTypeNameInitialized = true;
				return _typeName;
			}
		}

		/// <summary>
		/// Gets the extra properties collection.
		/// </summary>
		/// <value>The extra properties collection.</value>
		public virtual ExtraPropertyCollection ExtraProperties {
			get {
				if (_extraPropertiesResolved) {
					return _extraProperties;
				}
				lock (_extraPropertiesSyncObject) {
					if (_extraPropertiesResolved) {
						return _extraProperties;
					}
					_extraProperties = new ExtraPropertyCollection();
					var resolver = new ExtraPropertyResolver();
					resolver.ResolveProperties(typeof(TSchemaManagerSchema), _extraProperties);
					_extraPropertiesResolved = true;
					return _extraProperties;
				}
			}
		}

		/// <summary>
		/// Gets the user properties collection.
		/// </summary>
		/// <value>The user properties collection.</value>
		public virtual UserPropertyCollection UserProperties {
			get {
				if (_userPropertiesResolved) {
					return _userProperties;
				}
				lock (_userPropertiesSyncObject) {
					if (_userPropertiesResolved) {
						return _userProperties;
					}
					_userProperties = new UserPropertyCollection();
					var resolver = new UserPropertyResolver();
					resolver.ResolveProperties(typeof(TSchemaManagerSchema), _userProperties);
					_userPropertiesResolved = true;
					return _userProperties;
				}
			}
		}

		/// <summary>
		/// Gets or set schema identifier in which link schema to database.
		/// </summary>
		public Guid SysSchemaInSolutionId { get; set; }

		/// <summary>
		/// Gets or set flag which show that schema is extended as far as parent.
		/// </summary>
		public bool ExtendParent { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the package in which schema is located.
		/// </summary>
		/// <value>The identifier of the package in which schema is located.</value>
		public Guid PackageUId { get; set; }

		/// <summary>
		/// Gets or sets the name of the package in which schema is located.
		/// </summary>
		/// <value>The name of the package in which schema is located.</value>
		public string PackageName { get; set; }

		/// <summary>
		/// Gets or sets the package position in which schema is located.
		/// </summary>
		/// <value>The position of the package in which schema is located.</value>
		public int PackagePosition { get; set; }

		public SchemaManagerItemDescriptor Descriptor { get; set; }

		public Guid RealParentItemUId { get; set; }

		public bool DenyExtending { get; set; }
		public bool IsStaticContentNotGenerated { get; set; }

		public DateTime ModifiedOn { get; set; }

		public DateTime ResourceModifiedOn { get; set; }

		public string Checksum { get; set; }

		#endregion

		#region Methods: Private

		private static bool CompareEquals<TValue>(TValue x, TValue y) {
			EqualityComparer<TValue> comparer = EqualityComparer<TValue>.Default;
			return comparer.Equals(x, y);
		}

		private bool IsPropertyChanged<TValue>(TSchemaManagerSchema schema, PropertyInfo propertyInfo, TValue value) {
			return !CompareEquals((TValue)propertyInfo.GetValue(schema), value);
		}

		private bool IsExtraPropertyChanged<TValue>(PropertyInfo propertyInfo, TValue value) {
			ExtraProperty extraProperty = ExtraProperties.FindByName(propertyInfo.Name);
			// A missing extra property, or one with a null value, counts as changed, so the
			// metadata comparison still runs.
			if (extraProperty?.Value == null) {
				return true;
			}
			return !CompareEquals(extraProperty.GetValue<TValue>(), value);
		}

		private void SaveMetaDataValue<TValue>(PropertyInfo propertyInfo, TValue value) {
			if (!IsExtraPropertyChanged(propertyInfo, value)) {
				return;
			}
			// The stored item is reloaded from metadata, and the value is saved only if it differs
			// there too. Nothing is written when the item cannot be loaded.
			ISchemaManagerItem<TSchemaManagerSchema> originalItem = Manager.GetItemFromMetaData(UId, SystemUserConnection, false,
				Guid.Empty, null, null, true, true);
			var schema = originalItem?.Instance;
			if (schema == null || !IsPropertyChanged(schema, propertyInfo, value)) {
				return;
			}
			// A shallow clone carries this item's data together with the reloaded schema. The
			// reloaded schema is changed in place before it is assigned.
			var item = (ISchemaManagerItem<TSchemaManagerSchema>)CloneShallow();
			propertyInfo.SetValue(schema, value);
			item.Instance = schema;
			Manager.SaveSchema(item, SystemUserConnection, true, true);
		}

		private TValue GetInstanceValue<TValue>(TSchemaManagerSchema instance,
				Expression<Func<TSchemaManagerSchema, TValue>> propertyExpression) {
			return propertyExpression.Compile()(instance);
		}

		/// <summary>
		/// A shallow assign copies item fields. A full assign copies from the source instance,
		/// which forces that instance to load.
		/// </summary>
		private void Assign(ISchemaManagerItem<TSchemaManagerSchema> source, bool isShallow) {
			if (isShallow) {
				AssignItem(source);
			} else {
				Assign(source.Instance);
			}
			Descriptor = source.Descriptor;
			UserConnection = source.UserConnection;
			FolderId = source.FolderId;
			IsCoreSchema = source.IsCoreSchema;
			Id = source.Id;
			PackageUId = source.PackageUId;
			if (source is SchemaManagerItem<TSchemaManagerSchema> schemaManagerManagerItem) {
				IsNetStandard = schemaManagerManagerItem.IsNetStandard;
			}
			// The reference list is replaced rather than merged.
			ReferenceSchemaUIds.Clear();
			ReferenceSchemaUIds.AddRange(source.ReferenceSchemaUIds);
			AssignExtraProperties(source.ExtraProperties);
			AssignUserProperties(source.UserProperties);
		}

		private void AssignSchema(TSchemaManagerSchema source) {
			UId = source.UId;
			Name = source.Name;
			Caption = source.Caption;
			Description = source.Description;
			ParentUId = source.ParentSchemaUId;
			ExtendParent = source.ExtendParent;
			RealUId = source.RealUId;
			ExtraProperties.ParseObject(source);
		}

		private void AssignItem(ISchemaManagerItem source) {
			UId = source.UId;
			Name = source.Name;
			Caption = source.Caption;
			Description = source.Description;
			ParentUId = source.ParentUId;
			ExtendParent = source.ExtendParent;
			RealUId = source.RealUId;
		}

		#endregion

		#region Methods: Protected

		protected virtual StringBuilder GetHashData() {
			var stringBuilder = new StringBuilder();
			stringBuilder.Append(RealUId);
			stringBuilder.Append(ModifiedOn);
			stringBuilder.Append(ResourceModifiedOn);
			stringBuilder.Append(Checksum);
			// The parent's hash data is appended recursively, so a change in any ancestor changes
			// this item's hash. A parent real UId that cannot be resolved throws.
			if (RealParentItemUId.IsNotEmpty()) {
				var parentItem = (SchemaManagerItem<TSchemaManagerSchema>)Manager.GetItemByRealUId(RealParentItemUId) ;
				stringBuilder.Append(parentItem.GetHashData());
			}
			return stringBuilder;
		}

		protected virtual void Actualize(ISchemaManagerItem<TSchemaManagerSchema> source) { }

		#endregion

		#region Methods: Public

		internal TValue GetPropertyValue<TValue>(Expression<Func<TSchemaManagerSchema, TValue>> propertyExpression,
				TValue defValue) {
			var propertyInfo = ReflectionUtilities.GetPropertyInfo(propertyExpression);
			string propertyName = propertyInfo.Name;
			// Lookup order is user property, then extra property, then the loaded instance. Unlike
			// FindPropertyValue, the instance is loaded through Instance, which may throw.
			if (UserProperties.TryFindValueByName(propertyName, out TValue userValue)) {
				return userValue;
			}
			var extraProperty = ExtraProperties.FindByName(propertyName);
			if (extraProperty != null) {
				return extraProperty.GetValue(defValue);
			}
			return GetInstanceValue(Instance, propertyExpression);
		}

		/// <summary>
		/// Force instance initialization
		/// </summary>
		/// <returns>Schema instance.</returns>
		public TSchemaManagerSchema ForceGetInstance() {
			TSchemaManagerSchema instance = Instance;
			if (instance == null) {
				instance = Manager.InternalInitializeInstance(this);
			}
			return instance;
		}

		/// <summary>
		/// Sets the caption of the culture.
		/// </summary>
		/// <param name="culture">Culture.</param>
		/// <param name="value">Caption of the culture.</param>
		public void SetCaptionValue(System.Globalization.CultureInfo culture, string value) {
			if (_caption == null) {
				_caption = new LocalizableString();
			}
			_caption.SetCultureValue(culture, value);
		}

		/// <summary>
		/// Drop instance
		/// </summary>
		public void DropInstance() {
			lock (_instanceSyncObject) {
				base.Instance = null;
				_isInstanceInitialized = false;
			}
		}

		#region Interface Implementations

		#region ISchemaManagerItem Members

		public void Assign(ISchemaManagerItem<TSchemaManagerSchema> source) {
			Assign(source, false);
			Actualize(source);
		}

		public void AssignShallow(ISchemaManagerItem<TSchemaManagerSchema> source) {
			Assign(source, true);
		}

		public void Assign(TSchemaManagerSchema source) {
			AssignSchema(source);
		}

		public void AssignExtraProperties(ExtraPropertyCollection source) {
			// Assigning the same collection would clear it before copying, so that case returns
			// early.
			if (ExtraProperties == source) {
				return;
			}
			ExtraProperties.Clear();
			foreach (var extraProperty in source) {
				ExtraProperties.Add(extraProperty);
			}
		}

		public void AssignUserProperties(UserPropertyCollection source) {
			lock (_userPropertiesSyncObject) {
				UserProperties.Clear();
				foreach (var property in source) {
					UserProperties.Add(property);
				}
			}
		}

		public virtual object Clone() {
			return new SchemaManagerItem<TSchemaManagerSchema>(this);
		}

		public virtual object CloneShallow() {
			return new SchemaManagerItem<TSchemaManagerSchema>(this, true);
		}

		public string GetHash() {
			return GetHashData().ToString().GetMD5HashFromString();
		}

		public void Invalidate() {
			DropInstance();
			Manager.RemoveSchemaFromMetaDataCache(this);
			Manager.Invalidate();
		}

		public virtual void SetPropertyValue<TValue>(Expression<Func<TSchemaManagerSchema, TValue>> expression,
				TValue value) {
			// A null value is rejected before any change is made.
			ValidateUtilities.CheckArgumentNull(value, "value");
			bool hasUserPropertyChanges = false;
			try {
				PropertyInfo propertyInfo = ReflectionUtilities.GetPropertyInfo(expression);
				string propertyName = propertyInfo.Name;
				bool isPackageCurrent = !WorkspaceUtilities.GetIsPackageForeignByUId(SystemUserConnection, PackageUId);
				// In the current package the user override is removed. In a foreign package the
				// value is stored as a user property instead of changing the schema.
				if (UserProperties.Contains(propertyName)) {
					if (isPackageCurrent) {
						Manager.SysUserPropertyHelper.RemoveProperty(this, propertyName);
					} else {
						Manager.SysUserPropertyHelper.SetProperty(this, propertyName, value.ToString());
					}
					hasUserPropertyChanges = true;
				}
				if (isPackageCurrent) {
					SaveMetaDataValue(propertyInfo, value);
				}
			} catch (Exception e) {
				// The wrapper records whether user properties were already changed before the
				// failure, so callers can tell a partial update apart.
				throw new SetSchemaPropertyException(e.Message, e, hasUserPropertyChanges);
			}
		}

		/// <summary>
		/// Return property value by specified expression.
		/// </summary>
		/// <typeparam name="TValue">Schema property type.</typeparam>
		/// <param name="propertyExpression">Not empty specified expression.</param>
		/// <param name="defaultValue">Default value if property cannot be found.</param>
		/// <returns>Return property value by specified expression.</returns>
		public TValue FindPropertyValue<TValue>(Expression<Func<TSchemaManagerSchema, TValue>> propertyExpression,
				TValue defaultValue) {
			var propertyInfo = ReflectionUtilities.GetPropertyInfo(propertyExpression);
			string propertyName = propertyInfo.Name;
			if (UserProperties.TryFindValueByName(propertyName, out TValue userValue)) {
				return userValue;
			}
			if (ExtraProperties.TryFindValueByName(propertyName, out TValue extraValue)) {
				return extraValue;
			}
			// SafeInstance is used, so a schema that cannot be loaded returns defaultValue instead
			// of throwing.
			TSchemaManagerSchema instance = SafeInstance;
			if (instance == null) {
				return defaultValue;
			}
			return GetInstanceValue(instance, propertyExpression);
		}

		/// <summary>
		/// Return property value by specified expression.
		/// </summary>
		/// <typeparam name="TValue">Schema property type.</typeparam>
		/// <param name="propertyExpression">Not empty specified expression.</param>
		/// <returns>Return property value by specified expression.</returns>
		public virtual TValue GetPropertyValue<TValue>(Expression<Func<TSchemaManagerSchema, TValue>> propertyExpression) {
			return GetPropertyValue(propertyExpression, default(TValue));
		}

		#endregion
		#endregion
		#endregion
	}

	#endregion
}
