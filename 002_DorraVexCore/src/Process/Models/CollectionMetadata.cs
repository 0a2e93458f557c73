namespace DorraVex.Core.Process.Models
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using DorraVex.Common;

	/// <summary>
	/// Description of collection attributes (values type, key and value names).
	/// </summary>
	internal class CollectionMetadata : ICompositeObjectValuesMetadata, IChangeTracking
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="CollectionMetadata"/> class.
		/// </summary>
		public CollectionMetadata() {
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CollectionMetadata"/> class.
		/// </summary>
		/// <param name="types">Value types.</param>
		/// <param name="valueNames">Value names.</param>
		public CollectionMetadata(IList<Type> types, IList<string> valueNames) {
			_types = new List<Type>(types);
			for (var i = 0; i < types.Count; i++) {
				var type = types[i];
				// Type indexes start at 1 because 0 is reserved for CompositeObject; types A, B
				// get 1 and 2.
				_typeNamesLookup.Add(type, i + 1);
			}

			_valueNames = new List<string>(valueNames);
			for (var i = 0; i < valueNames.Count; i++) {
				var name = valueNames[i];
				// Name indexes start at 0 and match positions in _valueNames. A duplicate name
				// throws.
				_valueNamesLookup.Add(name, i);
			}
		}
		#endregion

		#region Fields: Private

		private bool _isChanged;

		private const int CompositeObjectTypeIndex = 0;

		private readonly Dictionary<Type, int> _typeNamesLookup = new Dictionary<Type, int>();

		private readonly Dictionary<string, int> _valueNamesLookup = new Dictionary<string, int>();

		private readonly List<string> _valueNames = new List<string>();

		private readonly List<Type> _types = new List<Type>();
		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the value names.
		/// </summary>
		public IReadOnlyList<string> ValueNames => _valueNames;

		/// <summary>
		/// Gets the value types.
		/// </summary>
		public IReadOnlyList<Type> Types => _types;

		/// <summary>
		/// Gets or sets the collection header.
		/// </summary>
		public CollectionHeader Header { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the metadata or its header has been changed.
		/// </summary>
		public bool IsChanged {
			// Throws if Header is not set; changes in the header count as changes of the metadata.
			get => _isChanged || Header.IsChanged;
			set => _isChanged = value;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the index of the metadata value name and adds a new default value if required.
		/// </summary>
		/// <param name="filedValueKey">Value name.</param>
		/// <returns>Index of the <paramref name="filedValueKey"/> name.</returns>
		public int GetFieldNameIndex(string filedValueKey) {
			if (_valueNamesLookup.TryGetValue(filedValueKey, out var nameIndex)) {
				return nameIndex;
			}
			// A new name gets the next position; with 3 names it becomes index 3.
			nameIndex = _valueNames.Count;
			_valueNamesLookup[filedValueKey] = nameIndex;
			_valueNames.Add(filedValueKey);
			IsChanged = true;
			return nameIndex;
		}

		/// <summary>
		/// Returns the value name by it's index.
		/// </summary>
		/// <param name="nameIndex">Metadata value name index.</param>
		/// <returns>Value name.</returns>
		public string GetFieldName(int nameIndex) {
			return _valueNames[nameIndex];
		}

		/// <summary>
		/// Gets the Index of value type.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <returns>Value type index.</returns>
		public int GetFieldTypeIndex(Type type) {
			// Field types use a shared global index, unlike record types, which are per instance.
			return ObjectListUtilities.GetIndexOfType(type).Value;
		}

		/// <summary>
		/// Gets the value type by its index.
		/// </summary>
		/// <param name="index">Value type index.</param>
		/// <returns>Value type.</returns>
		public Type GetFieldType(int index) {
			return ObjectListUtilities.GetTypeByIndex(index).Value;
		}

		/// <summary>
		/// Gets the value type by its index.
		/// </summary>
		/// <param name="index">Value type index.</param>
		/// <returns>Value type.</returns>
		public Type GetRecordType(int index) {
			if (index == CompositeObjectTypeIndex) {
				return typeof(CompositeObject);
			}
			// Shift back by one because index 0 is CompositeObject; 2 maps to _types[1]. Unknown
			// indexes return null.
			var typeIndex = index - 1;
			if (_types.Count <= typeIndex) {
				return null;
			}
			return _types[typeIndex];
		}

		/// <summary>
		/// Returns the value type index and adds it if necessary.
		/// </summary>
		/// <param name="type">Value type.</param>
		/// <returns>Value type index.</returns>
		public int GetRecordTypeIndex(Type type) {
			if (type == typeof(CompositeObject)) {
				return CompositeObjectTypeIndex;
			}
			if (_typeNamesLookup.TryGetValue(type, out var typeIndex)) {
				return typeIndex;
			}
			IsChanged = true;
			_types.Add(type);
			// Count is read after adding, so the first added type gets 1, keeping 0 for
			// CompositeObject.
			typeIndex = _types.Count;
			_typeNamesLookup[type] = typeIndex;
			return typeIndex;
		}
		
		/// <summary>
		/// Sets the current value for changes.
		/// </summary>
		public void AcceptChanges() {
			// Requires Header; clears both flags so IsChanged becomes false.
			Header.AcceptChanges();
			IsChanged = false;
		}
		
		#endregion
	}
}
