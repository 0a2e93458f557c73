/*
 * Keeps the columns of one schema and ties each added column to it. InsertItem gives every
 * incoming column this collection, the parent schema, the schema's UId as its created-in and
 * modified-in marker when none is set, and the parent EntitySchema's DataValueTypeManager.
 * RemoveItem clears those links again. Cloning builds a new collection and adds a new
 * EntitySchemaColumn made from each source column, so the same insert wiring runs for the copies.
 * The lookup and localization helpers walk the columns in collection order.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using System;
	using System.Collections.Generic;

	using DorraVex.Common;
	using DorraVex.Core;

	#endregion

	/// <summary>
	/// The class that represents a collection of columns of the <see cref="EntitySchema"/> object.
	/// </summary>
	/// <seealso cref="EntitySchemaColumn"/>
	/// <seealso cref="EntitySchema"/>
	/// <seealso cref="EntitySchemaColumnCollection.Clone"/>
	[MetaType("{4FFDE9C3-86BB-45ab-94B1-16C82B761DBC}")]
	public class EntitySchemaColumnCollection
			: UniqueNameMetaItemCollection<EntitySchemaColumn>, ICloneable {
		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaColumnCollection"/> object.
		/// </summary>
		/// <param name="entitySchema">The parent <see cref="EntitySchema"/> object.</param>
		#region Constructors: Public

		public EntitySchemaColumnCollection(EntitySchema entitySchema) {
			ValidateUtilities.CheckArgumentNull(entitySchema, "entitySchema");
			_entitySchema = entitySchema;
			ParentMetaSchema = entitySchema;
		}

		public EntitySchemaColumnCollection(EntitySchemaColumnCollection source) {
			// ParentMetaSchema must be set before the loop, because InsertItem reads it for every
			// Add below. _entitySchema stays unassigned here, so EntitySchema returns null on a
			// copy.
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (EntitySchemaColumn column in source) {
				Add(new EntitySchemaColumn(column));
			}
		}
		#endregion

		#region Fields: Private
		private readonly EntitySchema _entitySchema;
		#endregion

		#region Properties: Public
		/// <summary>
		/// The parent <see cref="EntitySchema"/> object.
		/// </summary>
		[Obsolete("7.12.0 | Property is not in use and will be removed in upcoming releases")]
		public EntitySchema EntitySchema {
			get {
				return _entitySchema;
			}
		}
		#endregion


		public object Clone() {
			return new EntitySchemaColumnCollection(this);
		}

		/// <summary>
		/// Linear scan that returns the first column whose caption matches exactly, or null when
		/// none does.
		/// </summary>
		public EntitySchemaColumn FindByCaption(string caption) {
			foreach (EntitySchemaColumn col in this) {
				if (col.Caption.Equals(caption)) {
					return col;
				}
			}
			return null;
		}

		public EntitySchemaColumn FindByColumnValueName(string columnValueName) {
			foreach (EntitySchemaColumn col in this) {
				if (col.ColumnValueName.Equals(columnValueName)) {
					return col;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike FindByColumnValueName, this rejects a null or empty name up front and throws
		/// instead of returning null when nothing matches.
		/// </summary>
		public EntitySchemaColumn GetByColumnValueName(string columnValueName) {
			if (string.IsNullOrEmpty(columnValueName)) {
				throw new ArgumentNullOrEmptyException("columnValueName");
			}
			foreach (EntitySchemaColumn column in this) {
				if (column.ColumnValueName.Equals(columnValueName)) {
					return column;
				}
			}
			// The missing name is passed as the message argument so the localized text can show
			// it.
			throw new ItemNotFoundException((string)new LocalizableString("DorraVex.Core",
				"EntitySchemaColumnCollection.Exception.ColumnItemByColumnValueNameNotFound"),
				new string[] { columnValueName });
		}
		#region Methods: Protected

		/// <summary>
		/// Called before the item is inserted into the collection.
		/// </summary>
		protected override void InsertItem(int index, EntitySchemaColumn item) {
			// For tree structure support add item to collection and then setting properties.
			item.ParentCollection = this;
			// A column that already has a parent schema keeps it.
			if (item.ParentMetaSchema == null) {
				item.ParentMetaSchema = ParentMetaSchema;
			}
			if (item.CreatedInSchemaUId.IsEmpty()) {
				// Both markers are set together, and only when the created-in marker is still
				// empty.
				item.CreatedInSchemaUId = item.ModifiedInSchemaUId = ParentMetaSchema.UId;
			}
			if (item.DataValueTypeManager == null) {
				// When the parent is not an EntitySchema, the column's DataValueTypeManager stays
				// null.
				var parentEntity = ParentMetaSchema as EntitySchema;
				if (parentEntity != null) {
					item.DataValueTypeManager = parentEntity.DataValueTypeManager;
				}
			}
			// Base insert.
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Called before the item is deleted from the collection.
		/// </summary>
		protected override void RemoveItem(int index) {
			// The column is read before removal because index no longer refers to it afterwards.
			EntitySchemaColumn item = this[index];
			base.RemoveItem(index);
			// Links are cleared only after the base removal has succeeded.
			item.ParentCollection = null;
			item.ParentMetaSchema = null;
			item.DataValueTypeManager = null;
		}
		#endregion

		#region Methods: Internal
		/// <summary>
		/// Appends to the caller's collection without clearing it first.
		/// </summary>
		internal void GetMetaItems(ICollection<IMetaItem> metaItems) {
			foreach (EntitySchemaColumn column in this) {
				metaItems.Add(column);
			}
		}

		internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName, string resourceGroupName,
				bool resetCachedValues = false) {
			foreach (EntitySchemaColumn column in this) {
				// For group "Grp" and a column named "Amount", the item name is "Grp.Amount".
				string resourceItemName = resourceGroupName + "." + column.Name;
				column.InitializeLocalizableValues(storage, resourceManagerName, resourceItemName, resetCachedValues);
			}
		}

		internal void InitializeSysLocalizableValues(string resourceManagerName, string resourceGroupName,
		bool resetCachedValues = false) {
			foreach (EntitySchemaColumn column in this) {
				string resourceItemName = resourceGroupName + "." + column.Name;
				column.InitializeSysLocalizableValues(resourceManagerName, resourceItemName, resetCachedValues);
			}
		}
		#endregion
	}
}
