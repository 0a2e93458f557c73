namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;

	#region Class: SchemaManagerItemCollection<TSchemaManagerSchema>

	/// <summary>
	/// Represents collection of manager elements.
	/// </summary>
	public class SchemaManagerItemCollection<TSchemaManagerSchema>: ManagerItemCollection<ISchemaManagerItem<TSchemaManagerSchema>>
		where TSchemaManagerSchema : Schema, ISchemaManagerSchema<TSchemaManagerSchema>, IManagerItemInstance, ICloneable
	{

		#region Constructors: Public

		/// <summary>
		/// The owning manager is stored as given; the collection never checks it for null.
		/// </summary>
		public SchemaManagerItemCollection(SchemaManager<TSchemaManagerSchema> manager): base() {
			_manager = manager;
		}

		#endregion

		#region Fields : Private

		private readonly SchemaManager<TSchemaManagerSchema> _manager;

		/// <summary>
		/// Defines if any handlers of <see cref="ItemAdding"/> event is executing now.
		/// </summary>
		private bool _isInItemAdding;
		/// <summary>
		/// Defines if any handlers of <see cref="ItemAdded"/> event is executing now.
		/// </summary>
		private bool _isInItemAdded;
		/// <summary>
		/// Defines if any handlers of <see cref="ItemRemoving"/> event is executing now.
		/// </summary>
		private bool _isInItemRemoving;
		/// <summary>
		/// Defines if any handlers of <see cref="ItemRemoved"/> event is executing now.
		/// </summary>
		private bool _isInItemRemoved;

		#endregion

		#region Properties : Public

		public SchemaManager<TSchemaManagerSchema> Manager {
			get { return _manager; }
		}

		#endregion

		#region Events: Public
		
		/// <summary>
		/// Occurs before item will be added to collection.
		/// </summary>
		public event EventHandler<SchemaManagerItemBeforeAddEventArgs> ItemAdding;

		/// <summary>
		/// Defines if any handlers of <see cref="ItemAdding"/> event is executing now.
		/// </summary>
		public bool IsInItemAdding {
			get {
				return _isInItemAdding;
			}
		}

		/// <summary>
		/// Generates and raises <see cref="ItemAdding"/> event.
		/// </summary>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		protected virtual void OnItemAdding(SchemaManagerItemBeforeAddEventArgs e) {
			// The busy flag blocks re-entry: an item added from inside an ItemAdding handler is
			// added without raising ItemAdding a second time.
			if (ItemAdding == null || IsInItemAdding) {
				return;
			}
			// The flag is set before the handlers run and cleared in finally, so an exception
			// thrown by a handler does not leave the event muted for good.
			_isInItemAdding = true;
			try {
				ItemAdding(this, e);
			} finally {
				_isInItemAdding = false;
			}
		}

		/// <summary>
		/// Occurs after item was added to collection.
		/// </summary>
		public event EventHandler<SchemaManagerItemAfterAddEventArgs> ItemAdded;

		/// <summary>
		/// Defines if any handlers of <see cref="ItemAdded"/> event is executing now.
		/// </summary>
		public bool IsInItemAdded {
			get {
				return _isInItemAdded;
			}
		}

		/// <summary>
		/// Generates and raises <see cref="ItemAdded"/> event.
		/// </summary>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		protected virtual void OnItemAdded(SchemaManagerItemAfterAddEventArgs e) {
			// Same re-entry guard as ItemAdding; nested adds made from an ItemAdded handler raise
			// no ItemAdded of their own.
			if (ItemAdded == null || IsInItemAdded) {
				return;
			}
			_isInItemAdded = true;
			try {
				ItemAdded(this, e);
			} finally {
				_isInItemAdded = false;
			}
		}

		/// <summary>
		/// Occurs before item will be removed from collection.
		/// </summary>
		public event EventHandler<SchemaManagerItemBeforeRemoveEventArgs> ItemRemoving;

		/// <summary>
		/// Defines if any handlers of <see cref="ItemRemoving"/> event is executing now.
		/// </summary>
		public bool IsInItemRemoving {
			get {
				return _isInItemRemoving;
			}
		}

		/// <summary>
		/// Generates and raises <see cref="ItemRemoving"/> event.
		/// </summary>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		protected virtual void OnItemRemoving(SchemaManagerItemBeforeRemoveEventArgs e) {
			// Same re-entry guard; a removal made from inside an ItemRemoving handler goes ahead
			// without its own ItemRemoving.
			if (ItemRemoving == null || IsInItemRemoving) {
				return;
			}
			_isInItemRemoving = true;
			try {
				ItemRemoving(this, e);
			} finally {
				_isInItemRemoving = false;
			}
		}

		/// <summary>
		/// Occurs after item was removed from collection.
		/// </summary>
		public event EventHandler<SchemaManagerItemAfterRemoveEventArgs> ItemRemoved;

		/// <summary>
		/// Defines if any handlers of <see cref="ItemRemoved"/> event is executing now.
		/// </summary>
		public bool IsInItemRemoved {
			get {
				return _isInItemRemoved;
			}
		}

		/// <summary>
		/// Generates and raises <see cref="ItemRemoved"/> event.
		/// </summary>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		protected virtual void OnItemRemoved(SchemaManagerItemAfterRemoveEventArgs e) {
			// Same re-entry guard; nested removals made from an ItemRemoved handler raise no
			// ItemRemoved.
			if (ItemRemoved == null || IsInItemRemoved) {
				return;
			}
			_isInItemRemoved = true;
			try {
				ItemRemoved(this, e);
			} finally {
				_isInItemRemoved = false;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Any ItemAdding handler can cancel; then the item is silently dropped and ItemAdded is
		/// not raised.
		/// </summary>
		protected override void InsertItem(int index, ISchemaManagerItem<TSchemaManagerSchema> item) {
			var eventArgs = new SchemaManagerItemBeforeAddEventArgs(item);
			OnItemAdding(eventArgs);
			if (eventArgs.IsCanceled) {
				return;
			}
			// ItemAdded fires only after the base insert succeeded, so its handlers already see
			// the item in the collection.
			base.InsertItem(index, item);
			var afterEventArgs = new SchemaManagerItemAfterAddEventArgs(item);
			OnItemAdded(afterEventArgs);
		}

		/// <summary>
		/// The item is read before removal so both events carry it; an index out of range throws
		/// here, before ItemRemoving is raised.
		/// </summary>
		protected override void RemoveItem(int index) {
			var item = this[index];
			var eventArgs = new SchemaManagerItemBeforeRemoveEventArgs(item);
			OnItemRemoving(eventArgs);
			// A canceled removal returns quietly and leaves the collection unchanged.
			if (eventArgs.IsCanceled) {
				return;
			}
			base.RemoveItem(index);
			var afterEventArgs = new SchemaManagerItemAfterRemoveEventArgs(item);
			OnItemRemoved(afterEventArgs);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns <see cref="ISchemaManagerItem{TSchemaManagerSchema}"/> item with specified uId and user, if item was not found returns null.
		/// </summary>
		public ISchemaManagerItem<TSchemaManagerSchema> FindByUId(Guid uid, Guid userId) {
			// Linear scan returning the first match; a match needs both uid and userId, so the
			// same schema held for another user is not found.
			foreach (ISchemaManagerItem<TSchemaManagerSchema> item in this){
				if (item.UId.Equals(uid)){
					if (item.UserId.Equals(userId)) {
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same search as FindByUId, but it throws ItemNotFoundException instead of returning null.
		/// </summary>
		public ISchemaManagerItem<TSchemaManagerSchema> GetByUId(Guid uid, Guid userId) {
			foreach (ISchemaManagerItem<TSchemaManagerSchema> item in this){
				if (item.UId.Equals(uid)){
					if (item.UserId.Equals(userId)) {
						return item;
					}
				}
			}
			throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core",
				"SchemaManagerItemCollection.Exception.ItemNotFoundBy.UId"), uid, userId));
		}

		/// <summary>
		/// Returns <see cref="ISchemaManagerItem{TSchemaManagerSchema}"/> item with specified uId of persistent object and user, if item was not found returns null.
		/// </summary>
		public ISchemaManagerItem<TSchemaManagerSchema> FindInstanceByUId(Guid uid, Guid userId) {
			foreach (ISchemaManagerItem<TSchemaManagerSchema> item in this){
				// Items without a loaded Instance are skipped rather than causing a null
				// dereference.
				if (item.Instance != null){
					if (item.Instance.UId.Equals(uid)){
						if (item.UserId.Equals(userId)) {
							return item;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns <see cref="ISchemaManagerItem{TSchemaManagerSchema}"/> item with specified uId of persistent object and user.
		/// </summary>
		public ISchemaManagerItem<TSchemaManagerSchema> GetInstanceByUId(Guid uid, Guid userId) {
			foreach (ISchemaManagerItem<TSchemaManagerSchema> item in this) {
				if (item.Instance != null) {
					if (item.Instance.UId.Equals(uid)){
						if (item.UserId.Equals(userId)) {
							return item;
						}
					}
				}
			}
			throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core",
				"SchemaManagerItemCollection.Exception.InstanceNotFoundBy.UId"), uid, userId));
		}
		
		/// <summary>
		/// Returns <see cref="ISchemaManagerItem{TSchemaManagerSchema}"/> item with specified name and user, if item was not found returns <c>null</c>.
		/// </summary>
		public ISchemaManagerItem<TSchemaManagerSchema> FindByName(string name, Guid userId) {
			// A null name throws NullReferenceException here, because unlike GetByName this method
			// does not validate its argument.
			foreach (ISchemaManagerItem<TSchemaManagerSchema> item in this){
				if (name.Equals(item.Name)){
					if (item.UserId.Equals(userId)) {
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns <see cref="ISchemaManagerItem{TSchemaManagerSchema}"/> item with specified name and user.
		/// </summary>
		public ISchemaManagerItem<TSchemaManagerSchema> GetByName(string name, Guid userId) {
			// Null or empty names are rejected up front, before any search is done.
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException("name");
			}
			foreach (ISchemaManagerItem<TSchemaManagerSchema> item in this){
				if (name.Equals(item.Name)){
					if (item.UserId.Equals(userId)) {
						return item;
					}
				}
			}
			throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core",
				"SchemaManagerItemCollection.Exception.ItemNotFoundBy.Name"), name, userId));
		}

		/// <summary>
		/// Returns <see cref="ISchemaManagerItem{TSchemaManagerSchema}"/> item with specified name of persistent object and user, if item was not found returns null.
		/// </summary>
		public ISchemaManagerItem<TSchemaManagerSchema> FindInstanceByName(string name, Guid userId) {
			// Unlike FindByName, this Find variant rejects a null or empty name with an exception.
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException("name");
			}
			foreach (ISchemaManagerItem<TSchemaManagerSchema> item in this){
				if (item.Instance != null && name.Equals(item.Instance.Name)){
					if (item.UserId.Equals(userId)) {
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns <see cref="ISchemaManagerItem{TSchemaManagerSchema}"/> item with specified name of persistent object and user.
		/// </summary>
		public ISchemaManagerItem<TSchemaManagerSchema> GetInstanceByName(string name, Guid userId) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException("name");
			}
			foreach (ISchemaManagerItem<TSchemaManagerSchema> item in this){
				if (item.Instance != null && name.Equals(item.Instance.Name)){
					if (item.UserId.Equals(userId)) {
						return item;
					}
				}
			}
			throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core",
				"SchemaManagerItemCollection.Exception.InstanceNotFoundBy.Name"), name, userId));
		}

		#endregion

	}

	#endregion

}
