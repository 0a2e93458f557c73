namespace DorraVex.Core
{

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#region Class: ManagerItemCollection<TItem>

	/// <summary>
	/// Коллекция элементов определенного типа.
	/// </summary>
	/// <typeparam name="TItem">Тип элементов. Элемент должен реализовывать интерфейс <see cref="IManagerItem" />.</typeparam>
	public class ManagerItemCollection<TItem> : Collection<TItem>, IManagerItemCollection<IManagerItem>
		where TItem : class, IManagerItem
	{

		#region Properties: Public

		/// <summary>
		/// Количество объектов в коллекции.
		/// </summary>
		public int ItemCount
		{
			get
			{
				return Count;
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Производит поиск объектов, удовлетворяющих заданным условиям.
		/// </summary>
		/// <param name="match">Делегат определяющий условия поиска.</param>
		/// <returns>Найденный объект или null.</returns>
		internal TItem Find(Predicate<TItem> match) {
			int count = Count;
			for (int i = 0; i < count; ++i) {
				TItem item;
				// TryGetItemByIndex failing, for example when items are removed mid-scan, ends the
				// search with null rather than throwing.
				if (!CollectionUtilities.TryGetItemByIndex(this, i, out item)) {
					return default(TItem);
				}
				// Null entries are skipped, so match never receives null. Returns the first match
				// in index order.
				if (item != null && match(item)) {
					return item;
				}
			}
			return default(TItem);
		}

		/// <summary>
		/// Производит поиск объекта по уникальному идентификатору схемы.
		/// </summary>
		/// <param name="realUId">Уникальный идентификатор, по которому производится поиск.</param>
		/// <returns>Найденный объект или null.</returns>
		internal TItem FindByRealUId(Guid realUId) {
			int count = Count;
			for (int i = 0; i < count; ++i) {
				TItem item;
				if (!CollectionUtilities.TryGetItemByIndex(this, i, out item)) {
					return default(TItem);
				}
				if (item != null && realUId == item.RealUId) {
					return item;
				}
			}
			return default(TItem);
		}

		/// <summary>
		/// Возвращает объект, удовлетворяющий заданным условиям.
		/// </summary>
		/// <param name="realUId">Уникальный идентификатор, по которому производится поиск.</param>
		/// <returns>Найденный объект. Если объект не найден, выдается исключительная ситуация.</returns>
		internal TItem GetByRealUId(Guid realUId) {
			TItem foundByRealUId = FindByRealUId(realUId);
			if (foundByRealUId != null) {
				return foundByRealUId;
			}
			const string NotFoundRealUIdMessage = "ManagerItemCollection.Exception.ItemNotFoundBy.RealUId";
			string itemNotFoundMessage = new LocalizableString(
					"DorraVex.Core", NotFoundRealUIdMessage);
			throw new ItemNotFoundException(itemNotFoundMessage, realUId.ToString());
		}

		/// <summary>
		/// Проверяет корректность объекта.
		/// </summary>
		internal virtual void CheckByRealUId(TItem item) {
			// Uniqueness is by RealUId. Check enforces uniqueness by UId instead.
			if (FindByRealUId(item.RealUId) != null) {
				throw new ArgumentException(string.Format(new LocalizableString(
							"DorraVex.Core", "ManagerItemCollection.Exception.ObjectIsAlreadyAddedIntoManager"), item.RealUId));
			}
		}

		/// <summary>
		/// Добавляет объект, если он ещё не добавлен.
		/// </summary>
		/// <param name="item">Объект.</param>
		/// <returns>Добвален ли объект.</returns>
		internal bool AddIfNotExists(TItem item) {
			// Check first without the lock, then again under it, so concurrent callers cannot both
			// add the same UId. Readers elsewhere do not take this lock.
			if (FindByUId(item.UId) != null) {
				return false;
			}
			lock (_lockObject) {
				if (FindByUId(item.UId) != null) {
					return false;
				}
				Add(item);
			}
			return true;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Производит поиск объектов, удовлетворяющих заданным условиям.
		/// </summary>
		/// <returns>Найденные объекты.</returns>
		IEnumerable<IManagerItem> IManagerItemCollection<IManagerItem>.GetItems() {
			foreach (TItem item in this) {
				yield return item;
			}
		}

		/// <summary>
		/// Производит поиск объектов, удовлетворяющих заданным условиям.
		/// </summary>
		/// <param name="match">Делегат определяющий условия поиска.</param>
		/// <returns>Найденные объекты.</returns>
		IEnumerable<IManagerItem> IManagerItemCollection<IManagerItem>.GetItems(Predicate<IManagerItem> match) {
			foreach (TItem item in this) {
				// Unlike Find, null entries are passed to match here, and the enumeration is lazy.
				if (match(item)) {
					yield return item;
				}
			}
		}

		/// <summary>
		/// Производит поиск объектов, удовлетворяющих заданным условиям.
		/// </summary>
		/// <returns>Найденные объекты.</returns>
		public IEnumerable<TItem> GetItems() {
			foreach (TItem item in this) {
				yield return item;
			}
		}

		/// <summary>
		/// Производит поиск объектов, удовлетворяющих заданным условиям.
		/// </summary>
		/// <param name="match">Делегат определяющий условия поиска.</param>
		/// <returns>Найденные объекты.</returns>
		public IEnumerable<TItem> GetItems(Predicate<TItem> match) {
			foreach (TItem item in this) {
				if (match(item)) {
					yield return item;
				}
			}
		}

		/// <summary>
		/// Производит поиск объекта по заданному уникальному идентификатору.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор, по которому производится поиск.</param>
		/// <returns>Найденный объект или null.</returns>
		public TItem FindByUId(Guid uid) {
			// Returns the first item with this UId. Duplicates are possible because Add does not
			// check.
			return Find(item => { return uid == item.UId; });
		}

		/// <summary>
		/// Производит поиск объекта по заданному уникальному идентификатору.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор, по которому производится поиск.</param>
		/// <returns>Найденный объект или null.</returns>
		IManagerItem IManagerItemCollection<IManagerItem>.FindByUId(Guid uid) {
			return FindByUId(uid);
		}

		/// <summary>
		/// Возвращает объект, удовлетворяющий заданным условиям.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор, по которому производится поиск.</param>
		/// <returns>Найденный объект. Если объект не найден, выдается исключительная ситуация.</returns>
		public TItem GetByUId(Guid uid) {
			TItem foundByUId = FindByUId(uid);
			if (foundByUId != null) {
				return foundByUId;
			}
			const string NotFoundUIdMessage = "ManagerItemCollection.Exception.ItemNotFoundBy.UId";
			string itemNotFoundMessage = new LocalizableString("DorraVex.Core", NotFoundUIdMessage);
			throw new ItemNotFoundException(itemNotFoundMessage, uid.ToString());
		}

		/// <summary>
		/// Возвращает объект, удовлетворяющий заданным условиям.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор, по которому производится поиск.</param>
		/// <returns>Найденный объект. Если объект не найден, выдается исключительная ситуация.</returns>
		IManagerItem IManagerItemCollection<IManagerItem>.GetByUId(Guid uid) {
			return GetByUId(uid);
		}

		/// <summary>
		/// Производит поиск объекта по заданному имени.
		/// </summary>
		/// <param name="name">Имя, по которому производится поиск.</param>
		/// <returns>Найденный объект или null.</returns>
		public TItem FindByName(string name) {
			// Null or empty names throw instead of returning null. Matching is exact and
			// case-sensitive.
			ValidateUtilities.CheckArgumentNullOrEmpty(name, "name");
			return Find(item => { return name == item.Name; });
		}

		/// <summary>
		/// Производит поиск объекта по заданному имени.
		/// </summary>
		/// <param name="name">Имя, по которому производится поиск.</param>
		/// <returns>Найденный объект или null.</returns>
		IManagerItem IManagerItemCollection<IManagerItem>.FindByName(string name) {
			return FindByName(name);
		}

		/// <summary>
		/// Возвращает объект, удовлетворяющий заданным условиям.
		/// </summary>
		/// <param name="name">Имя, по которому производится поиск.</param>
		/// <returns>Найденный объект. Если объект не найден, выдается исключительная ситуация.</returns>
		public TItem GetByName(string name) {
			TItem foundByName = FindByName(name);
			if (foundByName != null) {
				return foundByName;
			}
			const string NotFoundNameMessage = "ManagerItemCollection.Exception.ItemNotFoundBy.Name";
			string itemNotFoundMessage = new LocalizableString("DorraVex.Core", NotFoundNameMessage);
			throw new ItemNotFoundException(itemNotFoundMessage, name);
		}

		/// <summary>
		/// Возвращает объект, удовлетворяющий заданным условиям.
		/// </summary>
		/// <param name="name">Имя, по которому производится поиск.</param>
		/// <returns>Найденный объект. Если объект не найден, выдается исключительная ситуация.</returns>
		IManagerItem IManagerItemCollection<IManagerItem>.GetByName(string name) {
			return GetByName(name);
		}

		/// <remarks>Метод можно переопределять для дополнительной функциональности проверки.</remarks>
		/// <summary>
		/// Проверяет корректность объекта.
		/// </summary>
		public virtual void Check(TItem item) {
			if (FindByUId(item.UId) != null) {
				throw new ArgumentException(string.Format(new LocalizableString("DorraVex.Core",
							"ManagerItemCollection.Exception.ObjectIsAlreadyAddedIntoManager"), item.UId));
			}
		}

		/// <summary>
		/// Удаляет из коллекции все объекты с указанным уникальным идентификатором.
		/// </summary>
		public void RemoveAllItemsByUId(Guid uid) {
			TItem itemByUId = FindByUId(uid);
			if (itemByUId == null) {
				const string NotFoundUIdMessage = "ManagerItemCollection.Exception.ItemNotFoundBy.UId";
				string itemNotFoundMessage = new LocalizableString(
						"DorraVex.Core", NotFoundUIdMessage);
				throw new ItemNotFoundException(itemNotFoundMessage, uid.ToString());
			}
			// Removes repeatedly because several items may share a UId. Throws only if none exist
			// at the start.
			while (itemByUId != null) {
				Remove(itemByUId);
				itemByUId = FindByUId(uid);
			}
		}

		/// <summary>
		/// Удаляет первый элемент из коллекции по <see cref="IManagerItemCollection{TItem}.FindByUId"/>.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор, по которому производится поиск.</param>
		/// <exception cref="ItemNotFoundException">В коллекции отсуствует элемент с указанным идентификатором.</exception>
		public void RemoveItemByUId(Guid uid)
		{
			TItem itemToRemove = FindByUId(uid);
			if (itemToRemove != null)
			{
				Remove(itemToRemove);
			}
			else
			{
				const string NotFoundUIdMessage = "ManagerItemCollection.Exception.ItemNotFoundBy.UId";
				string itemNotFoundMessage = new LocalizableString(
					"DorraVex.Core", NotFoundUIdMessage);
				throw new ItemNotFoundException(itemNotFoundMessage, uid.ToString());
			}
		}

		/// <summary>
		/// Удаляет первый элемент из коллекции по <see cref="IManagerItemCollection{TItem}.FindByName"/>.
		/// </summary>
		/// <param name="name">Имя, по которому производится поиск.</param>
		/// <exception cref="ItemNotFoundException">В коллекции отсуствует элемент с указанным именем.</exception>
		public void RemoveItemByName(string name)
		{
			TItem itemToRemove = FindByName(name);
			if (itemToRemove != null)
			{
				Remove(itemToRemove);
			}
			else
			{
				const string NotFoundNameMessage = "ManagerItemCollection.Exception.ItemNotFoundBy.Name";
				string itemNotFoundMessage = new LocalizableString("DorraVex.Core", NotFoundNameMessage);
				throw new ItemNotFoundException(itemNotFoundMessage, name);
			}
		}

		#endregion

		/// <summary>
		/// Guards only AddIfNotExists.
		/// </summary>
		private readonly object _lockObject = new object();

	}

	#endregion

}
