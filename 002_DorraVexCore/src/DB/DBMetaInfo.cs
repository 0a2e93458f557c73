/*
 * Turns an action object's properties into name/value pairs for database meta comments. Fill picks
 * a DBMetaInfoItemType from the action's ActionType and walks the action's public properties by
 * reflection. Each property whose DBMetaTypePropertyAttribute flags include that type becomes an
 * item named like "TS.Name", with its value turned to a string by DBMetaScript. It then descends
 * one level into nested objects, giving names like "TS.Column.Name". The DBMetaScript is taken
 * lazily from the action's UserConnection and cached.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Reflection;
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DB;

	#region Class: DBMetaProperty

	/// <param name="Name">Название</param>
	/// <param name="Value">XML-тег</param>
	public class DBMetaProperty
	{
		
		#region Constructors: Public

		public DBMetaProperty() {
		}

		public DBMetaProperty(string name, string value) {
			Name = name;
			Value = value;
		}

		#endregion
		
		#region Properties: Public
		
		/// Название
		public string Name { get; set; }
		
		/// XML-тег

		public string Value { get; set; }

		#endregion
	}

	#endregion

	#region Class: DBMetaPropertyCollection

	public class DBMetaPropertyCollection : Collection<DBMetaProperty>
	{
		#region Constants: Private

		/// <summary>
		/// Fill starts at 2, and a property's value is only descended into while the level is at
		/// least 2. So the top level recurses once, at level 1, and names reach at most two
		/// segments below the prefix.
		/// </summary>
		private const int StructuralLevel = 2;
		private const string Prefix = "TS";

		#endregion
		
		#region Fields: Private

		private DBMetaScript _dbMetaScript;
		private DBMetaPropertyAction _action;
		
		/// <summary>
		/// These properties are never descended into, but a tagged one of them still adds its own
		/// value, because the skip check runs after the add.
		/// </summary>
		private readonly Collection<string> _skipProperties = new Collection<string> {
			"Query", 
			"SqlText", 
			"ProcessEngine", 
			"EventsProcessSchema", 
			"Item", 
			"UserConnection",
			"EntitySchemaManager",
			"ProcessSchemaManager",
			"ValueListSchemaManager"
		};

		#endregion

		#region Properties: Private

		/// <summary>
		/// Needs _action to be set, so a collection made with the parameterless constructor must
		/// not reach this getter.
		/// </summary>
		private DBMetaScript DBMetaScript {
			get {
				return _dbMetaScript ?? (_dbMetaScript = _action.UserConnection.DBMetaScript);
			}
		}

		#endregion

		#region Properties: Public

		public DBMetaPropertyAction Action {
			get {
				return _action;
			}
		}

		#endregion

		#region Methods: Private

		private void AddAttributeProperties(PropertyInfo property, object instance, int structuralLevel, DBMetaInfoItemType metaInfoItemType,
				string prefix) {
			// Skips properties typed as this collection, so the collection never reads or walks
			// itself.
			if (property.PropertyType == GetType()) {
				return;
			}
			Attribute attribute = Attribute.GetCustomAttribute(property, typeof(DBMetaTypePropertyAttribute), true);
			if (attribute != null) {
				var attr = attribute as DBMetaTypePropertyAttribute;
				// MetaInfoItemType is a set of flags, and any shared bit selects the property.
				if (attr != null && (attr.MetaInfoItemType & metaInfoItemType) > 0) {
					object value = property.GetValue(instance, null);
					if (value != null) {
						string xmlTag = String.Empty;
						Type typeConverter = attr.TypeConverter;
						if (typeConverter == null) {
							xmlTag = DBMetaScript.GetTypedValue<string>(value);
						} else {
							// Reads a member of DBMetaScript named after the converter type, such
							// as "FooConverter", and uses its value as the TypeConverter.
							var propType = ReflectionUtilities.GetPropertyValue(DBMetaScript, typeConverter.Name,
								BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
							xmlTag = ((TypeConverter) propType).ConvertToString(value);
						}
						Add(prefix + "." + property.Name, xmlTag);
					}
				}
			}
			// These checks test the owning instance, not the property's value. Walking stops for
			// value types, strings and empty collections.
			Type propertyType = instance.GetType();
			if (propertyType.IsValueType || String.CompareOrdinal(propertyType.Name, "String") == 0) {
				return;
			}
			var propertyList = instance as System.Collections.ICollection;
			if (propertyList != null && propertyList.Count == 0) {
				return;
			}
			try {
				if ((_skipProperties.Contains(property.Name)) || structuralLevel < StructuralLevel) {
					return;
				}
				object propValue = property.GetValue(instance, null);
				if (propValue == null) {
					return;
				}
				if (propValue is GroupAction) {
					return;
				}
				PropertyInfo[] subProperties = propValue.GetType().GetProperties();
				foreach (PropertyInfo prop in subProperties) {
					// An exception in one sub-property is swallowed and skips only that branch, so
					// Fill goes on with the remaining properties.
					try {
						AddAttributeProperties(prop, propValue, structuralLevel - 1, metaInfoItemType,
							prefix + "." + property.Name);
					} catch {}
				}
			} catch {}
		}
		#endregion
		#region Constructors: Public

		public DBMetaPropertyCollection() {
		}

		public DBMetaPropertyCollection(DBMetaPropertyAction action) {
			_action = action;
		}

		/// <summary>
		/// Copies only the action and the cached DBMetaScript, not the items.
		/// </summary>
		public DBMetaPropertyCollection(DBMetaPropertyCollection source) {
			_action = source._action;
			_dbMetaScript = source._dbMetaScript;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// The comparison ignores order: each item is looked up by name in the other collection,
		/// and values are compared ordinally.
		/// </summary>
		public override bool Equals(object obj) {
			var items = obj as DBMetaPropertyCollection;
			if (items == null) {
				return false;
			}
			if (Count != items.Count) {
				return false;
			}
			foreach (DBMetaProperty item in this) {
				// If names repeat, only the first match is compared, so equal counts with
				// different duplicates can still compare equal.
				DBMetaProperty found = items.FindByName(item.Name);
				if (found == null) {
					return false;
				}
				if (String.CompareOrdinal(found.Value, item.Value) != 0) {
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public void Add(string name, string value) {
			Add(new DBMetaProperty(name, value));
		}

		public DBMetaProperty FindByName(string name) {
			foreach (DBMetaProperty prop in this) {
				if (String.CompareOrdinal(prop.Name, name) == 0) {
					return prop;
				}
			}

			return null;
		}

		public DBMetaProperty FindByValue(string value) {
			foreach (DBMetaProperty prop in this) {
				if (String.CompareOrdinal(prop.Value, value) == 0) {
					return prop;
				}
			}

			return null;
		}

		public void Fill() {
			// With no action, the existing items are left as they are, not cleared.
			if (_action == null) {
				return;
			}
			Clear();
			DBMetaInfoItemType metaInfoItemType;
			switch (_action.ActionType) {
				case ActionType.Schema:
					metaInfoItemType = DBMetaInfoItemType.Schema;
					break;
				case ActionType.Column:
					metaInfoItemType = DBMetaInfoItemType.Column;
					break;
				case ActionType.Index:
					metaInfoItemType = DBMetaInfoItemType.Index;
					break;
				case ActionType.PrimaryKey:
					metaInfoItemType = DBMetaInfoItemType.PrimaryKey;
					break;
				case ActionType.ForeignKey:
					metaInfoItemType = DBMetaInfoItemType.ForeignKey;
					break;
				case ActionType.DefValue:
					metaInfoItemType = DBMetaInfoItemType.DefValue;
					break;
				// Any other action type throws before the collection is walked, but after it has
				// already been cleared.
				default:
					throw new UnsupportedTypeException(_action.ActionType.ToString());
			}
			PropertyInfo[] properties = _action.GetType().GetProperties();
			foreach (PropertyInfo property in properties) {
				AddAttributeProperties(property, _action, StructuralLevel, metaInfoItemType, Prefix);
			}
		}

		#endregion
	}

	#endregion
}
