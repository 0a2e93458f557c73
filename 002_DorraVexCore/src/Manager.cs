namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: Manager<TItem, TInstance>

	/// <summary>
	/// Абстрактный типизированный класс менеджера.
	/// </summary>
	/// <typeparam name="TItem">Тип коллекции элементов продукта.</typeparam>
	/// <typeparam name="TInstance">Тип типизированного экземпляра.</typeparam>
	public abstract class Manager<TItem, TInstance> : IManager<TItem, TInstance>
		where TItem : class, IManagerItem<TInstance>, IManagerItem
		where TInstance : class
	{

		#region Fields: Private

		/// <summary>
		/// Items is the view that lookups use, and AllItems is the full set. By default both are
		/// the same instance, because InitializeItemCollection returns its argument.
		/// </summary>
		private ManagerItemCollection<TItem> _items;
		private ManagerItemCollection<TItem> _allItems;

		/// <summary>
		/// The flag lets an explicit null Name stay null instead of falling back to the type name.
		/// </summary>
		private bool _isNameInitialized = false;
		private string _name;

		#endregion

		#region Abstract methods

		/// <summary>
		/// Создает экземпляр коллекции элементов менеджера.
		/// </summary>
		/// <returns>Коллекция элементов менеджера.</returns>
		protected abstract IManagerItemCollection<IManagerItem> CreateItemCollection();

		/// <summary>
		/// Инициализирует экземпляр бизнес-логики на кажый элемент продукта.
		/// </summary>
		/// <param name="item">Элемент продукта.</param>
		/// <returns>Экземпляр бизнес-логики.</returns>
		protected abstract TInstance InitializeInstance(TItem item);

		/// <summary>
		/// Инициализирует безопасный экземпляр бизнес-логики на каждый элемент продукта.
		/// </summary>
		/// <param name="item">Элемент продукта.</param>
		/// <returns>Экземпляр бизнес-логики.</returns>
		protected abstract TInstance InitializeSafeInstance(TItem item);

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Коллекция элементов менеджера.
		/// </summary>
		protected virtual ManagerItemCollection<TItem> Items {
			get {
				// Built on first access from AllItems. Add and Remove may reset _items to null so
				// it is rebuilt here.
				if (_items == null) {
					InitializeItemsCollection();
				}
				return _items;
			}
			set {
				_items = value;
			}
		}

		/// <summary>
		/// Возвращает и задает коллекцию всех элементов менеджера.
		/// </summary>
		internal virtual ManagerItemCollection<TItem> AllItems {
			get {
				// If CreateItemCollection returns a collection that is not a
				// ManagerItemCollection<TItem>, the cast in InitializeAllItemCollection yields
				// null and this getter returns null.
				if (_allItems == null) {
					InitializeAllItemCollection(CreateItemCollection());
				}
				return _allItems;
			}
			set {
				_allItems = value;
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Имя менеджера.
		/// </summary>
		public string Name {
			get {
				if (_isNameInitialized) {
					return _name;
				}
				// Defaults to the runtime type name, so a subclass gets its own name.
				_name = GetType().Name;
				_isNameInitialized = true;
				return _name;
			}
			set {
				_name = value;
				_isNameInitialized = true;
			}
		}

		/// <summary>
		/// Поставщик менеджеров.
		/// </summary>
		public ManagerProvider Provider {
			get;
			set;
		}

		/// <summary>
		/// Количество объектов в коллекции.
		/// </summary>
		public int ItemCount {
			get {
				return Items.ItemCount;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Инициализирует коллекцию элементом продукта.
		/// </summary>
		/// <remarks>Вызывается при обращении к свойству <see cref="Items"/>.</remarks>
		private protected void InitializeItemsCollection() {
			// Reading AllItems here forces the full collection to be created before the view is
			// derived from it.
			_items = InitializeItemCollection(AllItems);
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Инициализирует коллекции элементов менеджера.
		/// </summary>
		protected virtual void InitializeAllItemCollection(IManagerItemCollection<IManagerItem> items) {
			// Uses an "as" cast, so a collection of another type leaves _allItems null.
			_allItems = items as ManagerItemCollection<TItem>;
		}

		/// <summary>
		/// Очищает все коллекции менеджера.
		/// </summary>
		/// <param name="sender">Объект инициатор события.</param>
		/// <param name="eventArgs">Аргументы события.</param>
		protected virtual void ClearItems(object sender, EventArgs eventArgs) {
			Clear();
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Инициализирует коллекцию элементов менеджера схемой класса.
		/// </summary>
		/// <returns>Коллекция элементов менеджера.</returns>
		internal virtual ManagerItemCollection<TItem> InitializeItemCollection(ManagerItemCollection<TItem> items) {
			// Base behaviour is no filtering, so Items and AllItems are the same object. Overrides
			// may return a narrower collection.
			return items;
		}

		/// <summary>
		/// Возвращает элемент менеджера по идентификатору.
		/// </summary>
		/// <param name="itemUId">Идентификатор схемы.</param>
		/// <returns>Элемент менеджера. <see cref="IManagerItem"/></returns>
		internal virtual TItem FindItemByRealUId(Guid itemUId) {
			// RealUId lookups go through AllItems, so they also find items hidden from the Items
			// view.
			return AllItems.FindByRealUId(itemUId);
		}

		/// <summary>
		/// Возвращает элемент менеджера по идентификатору.
		/// </summary>
		/// <param name="itemUId">Идентификатор схемы.</param>
		/// <returns>Элемент менеджера. <see cref="IManagerItem"/></returns>
		internal virtual TItem GetItemByRealUId(Guid itemUId) {
			return AllItems.GetByRealUId(itemUId);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Инициализирует менеджер.
		/// </summary>
		public virtual void Initialize(ManagerProvider provider,
				ManagerProviderConfigurationElement configuration) {
			Provider = provider;
		}

		/// <summary>
		/// Производит поиск элемента продукта по заданным условиям.
		/// </summary>
		/// <param name="match">Условия поиска.</param>
		/// <returns>Элемент продукта.</returns>
		public virtual TItem FindItem(Predicate<TItem> match) {
			ValidateUtilities.CheckArgumentNull(match, "match");
			return Items.Find(match);
		}

		/// <summary>
		/// Производит поиск элемента менеджера по уникальному идентификатору.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор элемента.</param>
		/// <returns>Элемент менеджера.</returns>
		public virtual TItem FindItemByUId(Guid uid) {
			TItem item = Items.FindByUId(uid);
			// Find returns null for a missing item. The check keeps the contract explicit for
			// reference-type TItem.
			if (item == null) {
				return default(TItem);
			}
			return item;
		}

		/// <summary>
		/// Производит поиск элемента менеджера по уникальному идентификатору.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор элемента.</param>
		/// <returns>Элемент менеджера.</returns>
		IManagerItem IManager.FindItemByUId(Guid uid) {
			return FindItemByUId(uid);
		}

		/// <summary>
		/// Возвращает базовый экземпляр менеджера элемента по µid.
		/// </summary>
		/// <param name="uid">µid элемента метамодели.</param>
		/// <returns>Базовый экземпляр менеджера элемента.</returns>
		IManagerItem IManager.GetItemByUId(Guid uid) {
			return GetItemByUId(uid);
		}

		/// <summary>
		/// Производит поиск элемента менеджера по уникальному идентификатору.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор элемента.</param>
		/// <returns>Элемент менеджера.</returns>
		public virtual TItem GetItemByUId(Guid uid) {
			// Throws ItemNotFoundException when the uid is absent, unlike FindItemByUId.
			return Items.GetByUId(uid);
		}

		/// <summary>
		/// Производит поиск элемента менеджера по уникальному идентификатору схемы.
		/// </summary>
		/// <param name="itemUId">Уникальный идентификатор схемы.</param>
		/// <returns>Элемент менеджера.</returns>
		IManagerItem IManager.GetItemByRealUId(Guid itemUId) {
			return GetItemByRealUId(itemUId);
		}

		/// <summary>
		/// Производит поиск элемента менеджера по имени.
		/// </summary>
		/// <param name="name">Имя элемента.</param>
		/// <returns>Элемент менеджера.</returns>
		public virtual TItem FindItemByName(string name) {
			TItem item = Items.FindByName(name);
			if (item == null) {
				return default(TItem);
			}
			return item;
		}

		/// <summary>
		/// Производит поиск элемента менеджера по имени.
		/// </summary>
		/// <param name="name">Имя элемента.</param>
		/// <returns>Элемент менеджера.</returns>
		IManagerItem IManager.FindItemByName(string name) {
			return FindItemByName(name);
		}

		/// <summary>
		/// Возвращает базовый экземпляр менеджера элемента по имени.
		/// </summary>
		/// <param name="name">Имя элемента метамодели.</param>
		/// <returns>Базовый экземпляр менеджера элемента.</returns>
		IManagerItem IManager.GetItemByName(string name) {
			return GetItemByName(name);
		}

		/// <summary>
		/// Производит поиск элемента менеджера по имени.
		/// </summary>
		/// <param name="name">Имя элемента.</param>
		/// <returns>Элемент менеджера.</returns>
		public virtual TItem GetItemByName(string name) {
			return Items.GetByName(name);
		}

		/// <summary>
		/// Производит поиск элемента бизнес-логики по уникальному идентификатору.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор элемента.</param>
		/// <returns>Элемент бизнес-логики.</returns>
		public virtual TInstance FindInstanceByUId(Guid uid) {
			TItem item = Items.FindByUId(uid);
			if (item == null) {
				return default(TInstance);
			}
			// SafeInstance and Instance share one field in ManagerItem. Returning Instance after
			// the safe initialisation therefore yields whatever InitializeSafeInstance stored on
			// the item.
			if (item.SafeInstance == null) {
				// The returned instance is discarded. The item only gets its instance if the
				// override assigns it.
				InitializeSafeInstance(item);
			}
			return item.Instance;
		}

		/// <summary>
		/// Производит поиск элемента бизнес-логики по уникальному идентификатору.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор элемента.</param>
		/// <returns>Элемент бизнес-логики.</returns>
		object IManager.FindInstanceByUId(Guid uid) {
			return FindInstanceByUId(uid);
		}

		/// <summary>
		/// Производит поиск элемента бизнес-логики по уникальному идентификатору.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор элемента.</param>
		/// <returns>Элемент бизнес-логики.</returns>
		object IManager.GetInstanceByUId(Guid uid) {
			return GetInstanceByUId(uid);
		}

		/// <summary>
		/// Производит поиск элемента бизнес-логики по уникальному идентификатору.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор элемента.</param>
		/// <returns>Элемент бизнес-логики.</returns>
		public virtual TInstance GetInstanceByUId(Guid uid) {
			TItem item = Items.GetByUId(uid);
			// GetByUId throws for an unknown uid, so item is never null here.
			if (item.Instance == null) {
				InitializeInstance(item);
			}
			return item.Instance;
		}

		/// <summary>
		/// Производит поиск элемента бизнес-логики по имени.
		/// </summary>
		/// <param name="name">Имя элемента.</param>
		/// <returns>Элемент бизнес-логики.</returns>
		public virtual TInstance FindInstanceByName(string name) {
			TItem item = Items.FindByName(name);
			if (item == null) {
				return default(TInstance);
			}
			if (item.SafeInstance == null) {
				InitializeSafeInstance(item);
			}
			return item.Instance;
		}

		/// <summary>
		/// Производит поиск элемента бизнес-логики по имени.
		/// </summary>
		/// <param name="name">Имя элемента.</param>
		/// <returns>Элемент бизнес-логики.</returns>
		object IManager.FindInstanceByName(string name) {
			return FindInstanceByName(name);
		}

		/// <summary>
		/// Производит поиск элемента бизнес-логики по имени.
		/// </summary>
		/// <param name="name">Имя элемента.</param>
		/// <returns>Элемент бизнес-логики.</returns>
		object IManager.GetInstanceByName(string name) {
			return GetInstanceByName(name);
		}

		/// <summary>
		/// Производит поиск элемента бизнес-логики по имени.
		/// </summary>
		/// <param name="name">Имя элемента.</param>
		/// <returns>Элемент бизнес-логики.</returns>
		public virtual TInstance GetInstanceByName(string name) {
			TItem item = Items.GetByName(name);
			if (item.Instance == null) {
				InitializeInstance(item);
			}
			return item.Instance;
		}

		/// <summary>
		/// Производит поиск элемента менеджера по заголовку.
		/// </summary>
		/// <param name="caption">Заголовок элемента.</param>
		/// <returns>Элемент менеджера.</returns>
		public virtual TItem FindItemByCaption(string caption) {
			// Null or empty captions are rejected before the scan. Comparison uses the localized
			// caption's string form and is exact and case-sensitive.
			ValidateUtilities.CheckArgumentNullOrEmpty(caption, "caption");
			int count = Items.Count;
			for (int i = 0; i < count; ++i) {
				TItem item;
				// Stops early, returning null, if the collection shrinks during the scan and the
				// index is gone.
				if (!CollectionUtilities.TryGetItemByIndex(Items, i, out item)) {
					return default(TItem);
				}
				if (item != null && item.Caption != null && caption == item.Caption.ToString()) {
					return item;
				}
			}
			return default(TItem);
		}

		/// <summary>
		/// Возвращает обобщенный список базовых экземпляров менеджеров.
		/// </summary>
		/// <returns>Обобщенный список базовых экземпляров менеджеров.</returns>
		IEnumerable<IManagerItem> IManager.GetItems() {
			return GetItems();
		}

		/// <summary>
		/// Возвращает обобщенный список элементов, удовлетворяющих условию.
		/// </summary>
		/// <param name="match">Условие поиска.</param>
		/// <returns>Обобщенный список элементов, удовлетворяющих условию.</returns>
		public virtual IEnumerable<IManagerItem> GetItems(Predicate<IManagerItem> match) {
			return Items.GetItems(match);
		}

		/// <summary>
		/// Возвращает обобщенный список элементов менеджера.
		/// </summary>
		/// <returns>Обобщенный список элементов.</returns>
		public virtual IEnumerable<TItem> GetItems() {
			return Items.GetItems();
		}

		/// <summary>
		/// Добавляет элемент в менеджер.
		/// </summary>
		/// <param name="item">Элемент продукта для добавления.</param>
		/// <exception cref="ArgumentException">Элемент уже существует.</exception>
		public void Add(TItem item) {
			// Rejects a duplicate RealUId with ArgumentException before anything is added.
			AllItems.CheckByRealUId(item);
			AllItems.Add(item);
			// Keeps the Items view in step only when it is already built. A view that has not been
			// built picks up the item on first access.
			if (_items != null) {
				// A separate view can be patched in place only for schema items that do not extend
				// a parent. Otherwise the view is dropped and rebuilt lazily, because an extension
				// can change what the view shows. When the view is the same object as AllItems, it
				// already holds the item.
				if (item is ISchemaManagerItem actualSchemaItem && _items != _allItems && !actualSchemaItem.ExtendParent) {
					Items.Add(item);
				} else {
					_items = null;
				}
			}
		}

		/// <summary>
		/// Удаляет элемент из менеджера.
		/// </summary>
		/// <param name="item">Удаляемый элемент.</param>
		/// <returns>Признак успешного удаления элемента.</returns>
		public bool Remove(TItem item) {
			// The result reflects only the removal from AllItems. The view is then patched or
			// dropped by the same rule as in Add.
			bool result = AllItems.Remove(item);
			if (_items != null) {
				if (item is ISchemaManagerItem actualSchemaItem && _items != _allItems && !actualSchemaItem.ExtendParent) {
					Items.Remove(item);
				} else {
					_items = null;
				}
			}
			return result;
		}

		/// <summary>
		/// Очищает все коллекции.
		/// </summary>
		public virtual void Clear() {
			// AllItems is cleared first. If Items is the same object, the second Clear is a no-op.
			// If not, Items is rebuilt first when it has not been built yet.
			AllItems.Clear();
			Items.Clear();
		}

		#endregion

	}

	#endregion

}
