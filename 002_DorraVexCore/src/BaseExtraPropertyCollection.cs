namespace DorraVex.Core
{
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using DorraVex.Common;

	/// <summary>
	/// Base class for the object schema additional properties.
	/// </summary>
	public class ExtraProperty
	{
		#region Fields: Private

		/// <summary>
		/// Holds the value after conversion to Type.
		/// </summary>
		private object _value;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ExtraProperty"/> class.
		/// </summary>
		/// <param name="name">Property name.</param>
		/// <param name="type">The type of additional property.</param>
		public ExtraProperty(string name, Type type) {
			Name = name;
			Type = type;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExtraProperty"/> class.
		/// </summary>
		/// <param name="name">Property name.</param>
		/// <param name="type">The type of additional property.</param>
		/// <param name="value">Parameter value.</param>
		public ExtraProperty(string name, Type type, object value) : this(name, type) {
			Value = value;
		}

		#endregion
		
		#region Properties: Internal

		internal PropertyInfo PropertyInfo { get; set; }

		#endregion
		
		#region Properties: Public

		/// <summary>
		/// Additional property name.
		/// </summary>
		public string Name { get; internal set; }

		/// <summary>
		/// The type of additional property.
		/// </summary>
		public Type Type { get; internal set; }

		/// <summary>
		/// When setting the value, it is checked to match the type: 
		/// if the value and the property type don't match, converts it to the type of the additional property.
		/// Property value.
		/// </summary>
		public object Value {
			get { return _value; }
			internal set {
				// This is a reference comparison, so a boxed value type equal to the current value
				// is still converted and stored again.
				if (_value == value) {
					return;
				}
				// A null value is stored as is, with no conversion. A value whose runtime type
				// differs from Type goes through the type converter. For example, the string "5"
				// becomes the int 5 when Type is int. If the converter cannot convert the value,
				// it throws.
				if (value != null && value.GetType() != Type) {
					_value = TypeDescriptor.GetConverter(Type).ConvertFrom(value);
				}
				else {
					_value = value;
				}
			}
		}

		#endregion
		
		#region Methods: Internal

		/// <summary>
		/// Copies the stored value onto the schema through reflection. PropertyInfo must have been
		/// set first, and the value must be assignable to that property.
		/// </summary>
		internal void InitValue<TSchemaManagerSchema>(TSchemaManagerSchema schemaManagerItemSchema) {
			PropertyInfo.SetValue(schemaManagerItemSchema, Value);
		}

		#endregion
		
		#region Methods: Public

		/// <summary>
		/// Gets the value of additional property.
        /// </summary>
		/// <typeparam name="T">The generic type of property value.</typeparam>
		/// <param name="defValue">Default value.</param>
		/// <returns>Additional property value.</returns>
		public T GetValue<T>(T defValue) {
			// Returns defValue when Value is null.
			T value;
			TryFindValue(defValue, out value);
			return value;
		}

		/// <summary>
        /// Tries to find the value of additional property.
        /// </summary>
        /// <typeparam name="TValue">The generic type of the property value.</typeparam>
        /// <param name="defValue">Default value.</param>
        /// <param name="value">Additional property value.</param>
        /// <returns>Result of fetching the property value.</returns>
		public bool TryFindValue<TValue>(TValue defValue, out TValue value) {
			if (Value == null) {
				value = defValue;
				return false;
			}
			// This is a direct cast, so TValue must match the stored type. Otherwise it throws
			// InvalidCastException.
			value = (TValue)Value;
			return true;
		}

		/// <summary>
        /// Gets the value of additional property.
        /// </summary>
		/// <typeparam name="T">The generic type of property value.</typeparam>
		/// <returns>Additional property value.</returns>
		/// <throws cref="NullOrEmptyException">Error occurs if the value is not found.</throws>
		public T GetValue<T>() {
			// A null value throws instead of returning default(T).
			T value;
			if (TryFindValue(default(T), out value)) {
				return value;
			}
			throw new NullOrEmptyException(
				string.Format(
					new LocalizableString("DorraVex.Core", "ExtraProperty.Exception.UnspecifiedValue"),
					Name)
			);
		}

		#endregion
	}

	/// <summary>
	/// Additional property collection.
	/// </summary>
	public class ExtraPropertyCollection : BaseExtraPropertyCollection<ExtraProperty>
	{
		
	}

	/// <summary>
	/// Class for cache storage of additional properties info.
	/// </summary>
	public class ExtraPropertyInfo
	{
		#region Constructors: Internal

		/// <summary>
		/// Initializes a new instance of the <see cref="ExtraPropertyInfo"/> class.
		/// </summary>
		/// <param name="propertyInfo">Additional property info.</param>
		internal ExtraPropertyInfo(PropertyInfo propertyInfo) {
			// The attribute is null when the property has no MetaTypePropertyAttribute.
			PropertyInfo = propertyInfo;
			MetaTypeAttribute = propertyInfo.GetCustomAttribute<MetaTypePropertyAttribute>();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Property info.
		/// </summary>
		public PropertyInfo PropertyInfo { get; }

		/// <summary>
		/// Property metatype attribute.
		/// </summary>
		public MetaTypePropertyAttribute MetaTypeAttribute { get; }

		#endregion
	}

	/// <summary>
	/// Additional property resolver.
	/// </summary>
	public class ExtraPropertyResolver : BasePropertyResolver<ExtraProperty>
	{
		#region Methods: Protected

		protected override ExtraProperty CreateProperty(string name, Type propertyType) {
			return new ExtraProperty(name, propertyType);
		}

		protected override bool CheckPropertyAttribute(MetaTypePropertyAttribute propertyAttribute) {
			// Only properties whose attribute marks them as extra properties are resolved.
			return propertyAttribute.IsExtraProperty;
		}

		#endregion
	}

	/// <summary>
	/// Collection that creates items with the parameterless constructor and writes them as metadata
	/// and template data.
	/// </summary>
	public class FactoryMetaItemCollection<T> : MetaItemCollection<T>, IMetaDataSerializable, ITempalteSerializable
		where T : MetaItem, new() {

		#region Constructor: Protected

		protected internal FactoryMetaItemCollection(FactoryMetaItemCollection<T> source) {
			// Items are cloned, so the new collection does not share item instances with the
			// source.
			foreach (T item in source) {
				T copyItem = (T)item.Clone();
				Add(copyItem);
			}
		}

		public FactoryMetaItemCollection() {
			
		}

		#endregion

		#region Methods: Public

		public virtual T CreateItem() {
			return new T();
		}

		public virtual void WriteMetaData(DataWriter writer) {
			foreach (T item in this) {
				writer.WriteStartObject();
				item.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		public virtual void ReadMetaData(DataReader reader) {
			// Existing items are cleared first, so reading replaces the contents instead of
			// appending.
			Clear();
			while (reader.ReadNextCollectionItem()) {
				T item = CreateItem();
				// Each item is read between ReadInto and ReadOut, which keeps the reader lined up
				// for the next collection item.
				reader.ReadInto();
				item.ReadMetaData(reader);
				Add(item);
				reader.ReadOut();
			}
		}

		public virtual void WriteTemplateData(DataWriter writer) {
			// Template objects are named a1, a2, ... in enumeration order, starting at 1.
			int itemIndex = 1;
			foreach (T item in this) {
				writer.WriteStartObject(string.Format("a{0}", itemIndex));
				item.WriteTemplateData(writer);
				writer.WriteFinishObject();
				itemIndex++;
			}
		}

		public virtual void ReadTemplateData(DataReader reader) {
			// Reads until the current name is empty. The collection is not cleared first, so items
			// are appended.
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				var item = new T();
				item.ReadTemplateData(reader);
				Add(item);
				reader.Read();
			}
		}

		public void WriteMetaData(string propertyName, DataWriter writer) {
			writer.WriteStartCollection(propertyName);
			WriteMetaData(writer);
			writer.WriteFinishCollection();
		}

		#endregion
	}

	/// <summary>
	/// Keeps a by-name cache in step with the list so FindByName does not scan the items.
	/// </summary>
	public class UniqueNameMetaItemCollection<T> : FactoryMetaItemCollection<T> where T : MetaItem, new() {

		#region Fields : Private

		/// <summary>
		/// The cache key is the item's Name at the time it is added. Renaming an item after that
		/// leaves it cached under the old name.
		/// </summary>
		private readonly ThreadSafeCache<string, T> _columnsCacheByName =
			new ThreadSafeCache<string, T>(item => item.Name);

		#endregion

		#region Methods : Public

		protected override void InsertItem(int index, T item) {
			base.InsertItem(index, item);
			// The list is updated before the cache, so an item that cannot be cached is already in
			// the list.
			_columnsCacheByName.Add(item.Name, item);
		}

		protected override void ClearItems() {
			base.ClearItems();
			_columnsCacheByName.Clear();
		}

		protected override void RemoveItem(int index) {
			// The item is read before removal, because its name is needed to evict it from the
			// cache.
			T deletedItem = this[index];
			base.RemoveItem(index);
			_columnsCacheByName.Remove(deletedItem.Name);
		}

		protected override void SetItem(int index, T item) {
			// The old item's name is evicted before the new one is added, so replacing an item
			// with one of the same name works. An item still held at another position keeps its key.
			T oldItem = this[index];
			base.SetItem(index,item);
			if (!Contains(oldItem)) {
				_columnsCacheByName.Remove(oldItem.Name);
			}
			if (_columnsCacheByName.Find(item.Name) == null) {
				_columnsCacheByName.Add(item.Name, item);
			}
		}

		public override T FindByName(string name) {
			return _columnsCacheByName.Find(name);
		}

		#endregion
	}
}
