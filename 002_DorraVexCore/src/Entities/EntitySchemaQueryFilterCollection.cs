/*
 * Groups filter items, which may themselves be nested groups, under one logical operation and
 * negation flag, and keeps each member's ParentQuery equal to the group's own through the
 * Collection insert, replace, remove and clear hooks. Writing emits the group's flags as keyed
 * values followed by one nested object per item, named by the item's runtime type name. Reading
 * clears the group and rebuilds items from those names, recursing for nested groups. Cloning
 * deep-copies every item, and GetFilterInstances and AddUsingJoinedExpressions walk the tree
 * recursively.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#endregion

	#region Class: EntitySchemaQueryFilterCollection

	public class EntitySchemaQueryFilterCollection : Collection<IEntitySchemaQueryFilterItem>, IEntitySchemaQueryFilterItem, ICloneable,
			IMetaDataSerializable
	{

		#region Constants: Private

		/// <summary>
		/// Keys for the group's own serialized values, shared by WriteMetaData and
		/// ApplyMetaDataValue, so changing one breaks reading of data already written with it.
		/// </summary>
		private const string NamePropertyName = "N1";
		private const string IsEnabledPropertyName = "N2";
		private const string IsNotPropertyName = "N3";
		private const string LogicalOperationPropertyName = "N4";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Starts true so a new group is active; this matches the default that WriteMetaData passes
		/// for IsEnabled.
		/// </summary>
		private bool _isEnabled = true;

		#endregion

		#region Constructors: Public

		public EntitySchemaQueryFilterCollection(EntitySchemaQuery parentQuery) {
			ParentQuery = parentQuery;
		}

		public EntitySchemaQueryFilterCollection(EntitySchemaQuery parentQuery,
				LogicalOperationStrict logicalOperation) {
			ParentQuery = parentQuery;
			LogicalOperation = logicalOperation;
		}

		public EntitySchemaQueryFilterCollection(EntitySchemaQuery parentQuery,
			LogicalOperationStrict logicalOperation, params IEntitySchemaQueryFilterItem[] items) {
			ParentQuery = parentQuery;
			LogicalOperation = logicalOperation;
			CollectionUtilities.AddRange(this, items);
		}

		public EntitySchemaQueryFilterCollection(EntitySchemaQuery parentQuery,
				params IEntitySchemaQueryFilterItem[] items)
			: this(parentQuery) {
			CollectionUtilities.AddRange(this, items);
		}

		/// <summary>
		/// Copies ParentQuery, IsEnabled, IsNot and LogicalOperation and deep-clones each item, but
		/// Name is not copied and keeps its default.
		/// </summary>
		public EntitySchemaQueryFilterCollection(EntitySchemaQueryFilterCollection source) {
			ParentQuery = source.ParentQuery;
			// Assigns the field rather than IsEnabled so copying does not call ResetSelectQuery on
			// the shared parent query.
			_isEnabled = source.IsEnabled;
			IsNot = source.IsNot;
			LogicalOperation = source.LogicalOperation;
			foreach (IEntitySchemaQueryFilterItem item in source) {
				Add((IEntitySchemaQueryFilterItem)item.Clone());
			}
		}

		#endregion

		#region Properties: Public

		public string Name { get; set; }

		/// <summary>
		/// When the global feature flag is on, every assignment, even of an unchanged value, calls
		/// ResetSelectQuery on the parent query if there is one.
		/// </summary>
		public bool IsEnabled {
			get { return _isEnabled; }
			set {
				_isEnabled = value;
				if (GlobalAppSettings.FeatureEsqResetSelectQueryWhenFilterStateChanged) {
					ParentQuery?.ResetSelectQuery();
				}
			}
		}

		public bool IsNot { get; set; }

		public LogicalOperationStrict LogicalOperation { get; set; }

		public EntitySchemaQuery ParentQuery { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Every Add and Insert passes through here, so the item's ParentQuery is overwritten with
		/// this group's query whatever it pointed to before.
		/// </summary>
		protected override void InsertItem(int index, IEntitySchemaQueryFilterItem item) {
			item.ParentQuery = ParentQuery;
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, IEntitySchemaQueryFilterItem item) {
			item.ParentQuery = ParentQuery;
			base.SetItem(index, item);
		}

		/// <summary>
		/// Detaches every item before the base empties the list; ReadMetaData relies on this
		/// through Clear.
		/// </summary>
		protected override void ClearItems() {
			foreach (IEntitySchemaQueryFilterItem item in this) {
				item.ParentQuery = null;
			}
			base.ClearItems();
		}

		/// <summary>
		/// The item is read and detached before the base removes it, since afterwards the index no
		/// longer refers to it.
		/// </summary>
		protected override void RemoveItem(int index) {
			base[index].ParentQuery = null;
			base.RemoveItem(index);
		}

		/// <summary>
		/// Dispatches on the reader's current name; names that match no case are ignored. Item
		/// names are the exact type names WriteMetaData emits, so only these two item types are
		/// rebuilt.
		/// </summary>
		protected virtual void ApplyMetaDataValue(DataReader reader) {
			IEntitySchemaQueryFilterItem itemValue;
			switch (reader.CurrentName) {
				case NamePropertyName:
					Name = reader.GetStringValue();
					break;
				case IsEnabledPropertyName:
					IsEnabled = reader.GetBoolValue();
					break;
				case IsNotPropertyName:
					IsNot = reader.GetBoolValue();
					break;
				case LogicalOperationPropertyName:
					LogicalOperation = reader.GetEnumValue<LogicalOperationStrict>();
					break;
				case "EntitySchemaQueryFilter":
					itemValue = new EntitySchemaQueryFilter();
					// The query is set before reading the filter, and Add sets it again.
					itemValue.ParentQuery = ParentQuery;
					// ReadInto and ReadOut bracket the nested object so the item reads only its
					// own values and the outer loop resumes after it.
					reader.ReadInto();
					itemValue.ReadMetaData(reader);
					reader.ReadOut();
					Add(itemValue);
					break;
				case "EntitySchemaQueryFilterCollection":
					itemValue = new EntitySchemaQueryFilterCollection(ParentQuery);
					reader.ReadInto();
					itemValue.ReadMetaData(reader);
					reader.ReadOut();
					Add(itemValue);
					break;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Each value is passed with the default matching a new group (empty name, enabled, not
		/// negated, And), and each item is wrapped in an object named by its runtime type.
		/// </summary>
		public virtual void WriteMetaData(DataWriter writer) {
			writer.WriteValue(NamePropertyName, Name, string.Empty);
			writer.WriteValue(IsEnabledPropertyName, IsEnabled, true);
			writer.WriteValue(IsNotPropertyName, IsNot, false);
			writer.WriteValue(LogicalOperationPropertyName, LogicalOperation, LogicalOperationStrict.And);
			foreach (IEntitySchemaQueryFilterItem item in this) {
				writer.WriteStartObject(item.GetType().Name);
				item.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Clears first, so reading replaces rather than appends; the loop applies the current
		/// entry and advances until the current name is null or empty.
		/// </summary>
		public virtual void ReadMetaData(DataReader reader) {
			Clear();
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				ApplyMetaDataValue(reader);
				reader.Read();
			}
		}

		public EntitySchemaQueryFilterCollection SetEnabled(bool isEnabled) {
			IsEnabled = isEnabled;
			return this;
		}

		/// <summary>
		/// Searches only direct children and returns the first whose Name equals the argument, or
		/// null if none; a null argument matches an item with a null Name.
		/// </summary>
		public IEntitySchemaQueryFilterItem FindByName(string name) {
			foreach (IEntitySchemaQueryFilterItem item in this) {
				if (item.Name == name) {
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike FindByName, rejects a null or empty name and throws when nothing matches instead
		/// of returning null.
		/// </summary>
		public EntitySchemaQueryFilter GetByName(string name) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException("name");
			}
			foreach (EntitySchemaQueryFilter filter in this) {
				if (filter.Name.Equals(name)) {
					return filter;
				}
			}
			throw new ItemNotFoundException(
				new LocalizableString("DorraVex.Core",
					"EntitySchemaQueryFilterCollection.Exception.EntitySchemaQueryFilterByNameNotFound"), name);
		}

		public object Clone() {
			return new EntitySchemaQueryFilterCollection(this);
		}

		/// <summary>
		/// Disabled items are skipped, so a disabled nested group contributes none of its
		/// expressions.
		/// </summary>
		public void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			foreach (IEntitySchemaQueryFilterItem item in this) {
				if (item.IsEnabled) {
					item.AddUsingJoinedExpressions(expressions);
				}
			}
		}

		#endregion
		#region IEntitySchemaQueryFilterItem Members

		/// <summary>
		/// Flattens the tree depth-first in list order, yielding leaf filters from nested groups;
		/// unlike AddUsingJoinedExpressions it does not check IsEnabled.
		/// </summary>
		IEnumerable<EntitySchemaQueryFilter> IEntitySchemaQueryFilterItem.GetFilterInstances() {
			foreach (IEntitySchemaQueryFilterItem filterItem in this) {
				foreach (EntitySchemaQueryFilter instance in filterItem.GetFilterInstances()) {
					yield return instance;
				}
			}
		}

		#endregion

	}

	#endregion

}
