namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;

	using DorraVex.Common;

	#region Class: MetaItemCollection<T>

	/// <summary>
	/// Коллекция объектов метаданных.
	/// </summary>
	public class MetaItemCollection<T> : Collection<T> where T : class, IMetaItem
	{
		#region Fields: Private

		/// <summary>
		/// Keyed by the item's UId at insertion. An item's UId must not change while it is in the
		/// collection, or lookups miss it. InsertItem, SetItem, RemoveItem and ClearItems keep this
		/// cache in step with the list.
		/// </summary>
		private readonly ThreadSafeCache<Guid, T> _columnsCacheByUId =
			new ThreadSafeCache<Guid, T>(item => item.UId);

		#endregion

		#region Properties: Protected

		private MetaSchema _parentMetaSchema;
		/// <summary>
		/// Assigning a schema also pushes it to every item already in the collection.
		/// </summary>
		protected internal virtual MetaSchema ParentMetaSchema 
		{
			get {
				return _parentMetaSchema;
			}
			set {
				_parentMetaSchema = value;
				foreach (var item in this) {
					item.ParentMetaSchema = value;
				}
			}
		}

		#endregion
		#region Methods: Protected

		protected override void InsertItem(int index, T item) {
			// A duplicate UId is rejected before the item is touched.
			if (FindByUId(item.UId) != null) {
				throw new ItemAlreadyExistException(item.UId.ToString());
			}
			item.ParentMetaSchema = ParentMetaSchema;
			if (ParentMetaSchema != null) {
				// Only empty origin ids are filled in with the parent schema's UId. Ids an item
				// already carries are kept.
				if (item.CreatedInSchemaUId.IsEmpty()) {
					item.CreatedInSchemaUId = ParentMetaSchema.UId;
				}
				if (item.ModifiedInSchemaUId.IsEmpty()) {
					item.ModifiedInSchemaUId = ParentMetaSchema.UId;
				}
				var parentSchema = ParentMetaSchema as Schema;
				// A name is generated only for nameless items, and only when the parent is a
				// Schema. Sequential numbering applies only to IDesignItem items.
				if (string.IsNullOrEmpty(item.Name) && parentSchema != null) {
					var designItem = item as IDesignItem;
					if (designItem != null && parentSchema.ItemsSequentiallyNumbered) {
						SetUniqueNameAndCaptionForItem(designItem);
					} else {
						parentSchema.SetUniqueNameAndCaptionForItem(item, this);
					}
				}
			}
			// The cache is updated after the base insert, so a failed insert leaves it unchanged.
			base.InsertItem(index, item);
			_columnsCacheByUId.Add(item.UId, item);
		}

		/// <summary>
		/// Items are detached and their origin ids reset before the list is emptied.
		/// </summary>
		protected override void ClearItems() {
			foreach (var item in this) {
				item.ParentMetaSchema = null;
				item.CreatedInSchemaUId = Guid.Empty;
				item.ModifiedInSchemaUId = Guid.Empty;
			}
			base.ClearItems();
			_columnsCacheByUId.Clear();
		}

		protected override void RemoveItem(int index) {
			// The item is captured first because its UId is needed for the cache after removal.
			T item = this[index];
			item.ParentMetaSchema = null;
			item.CreatedInSchemaUId = Guid.Empty;
			item.ModifiedInSchemaUId = Guid.Empty;
			base.RemoveItem(index);		
			_columnsCacheByUId.Remove(item.UId);
		}

		protected override void SetItem(int index, T item) {
			T oldItem = this[index];
			base.SetItem(index, item);
			item.ParentMetaSchema = ParentMetaSchema;
			if (ParentMetaSchema != null) {
				if (item.CreatedInSchemaUId.IsEmpty()) {
					item.CreatedInSchemaUId = ParentMetaSchema.UId;
				}
				if (item.ModifiedInSchemaUId.IsEmpty()) {
					item.ModifiedInSchemaUId = ParentMetaSchema.UId;
				}
			}
			// The old key is removed before the new one is added, so an item can be replaced by
			// another with the same UId. An item still held at another position keeps its key.
			if (!Contains(oldItem)) {
				_columnsCacheByUId.Remove(oldItem.UId);
			}
			if (_columnsCacheByUId.Find(item.UId) == null) {
				_columnsCacheByUId.Add(item.UId, item);
			}
		}

		protected virtual void SetUniqueNameAndCaptionForItem(IDesignItem designItem) {
			(ParentMetaSchema as Schema).SetUniqueNameAndCaptionForItem(designItem);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Used for unique-name generation, so generated names never differ from existing ones only
		/// by case.
		/// </summary>
		internal virtual T FindByCaseInsensetiveName(string name) {
			foreach (var item in this) {
				if (String.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase)) {
					return item;
				}
			}
			return default(T);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Удаляет элемент уникальным идентификатором.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор элемента для удаления.</param>
		/// <exception cref="ItemNotFoundException">Элемент не найден.</exception>
		public void RemoveByUId(Guid uid) {
			Remove(GetByUId(uid));
		}

		/// <summary>
		/// Найти элемент уникальным идентификатором.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор элемента.</param>
		public T FindByUId(Guid uid) {
			return _columnsCacheByUId.Find(uid);
		}

		/// <summary>
		/// Найти элемент уникальным идентификатором.
		/// </summary>
		/// <param name="uid">Уникальный идентификатор элемента.</param>
		/// <returns>Найденный элемент.</returns>
		public T GetByUId(Guid uid) {
			T result = FindByUId(uid);
			if (result != null) {
				return result;
			}
			// The UId appears with braces and upper-case hex digits.
			throw new ItemNotFoundException(
				new LocalizableString(
					"DorraVex.Core",
					"MetaItemCollection.Exception.ItemNotFoundBy.UId.Extended"),
				typeof(T).Name, this.GetType().Name, uid.ToString("B").ToUpper()
				);
		}

		/// <summary>
		/// Найти элемент по имени.
		/// </summary>
		/// <param name="name">Имя искомого элемента.</param>
		public virtual T FindByName(string name) {
			// A linear search that returns the first ordinal match. A null name matches an item
			// whose Name is null.
			foreach (var item in this) {
				if (String.Equals(item.Name, name, StringComparison.Ordinal)) {
					return item;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Найти элемент по имени.
		/// </summary>
		/// <param name="name">Имя искомого элемента.</param>
		/// <returns>Найденный элемент.</returns>
		public T GetByName(string name) {
			T result = FindByName(name);
			if (result != null) {
				return result;
			}
			throw new ItemNotFoundException(
				new LocalizableString(
					"DorraVex.Core",
					"MetaItemCollection.Exception.ItemNotFoundBy.Name"),
				name
				);
		}

		/// <summary>
		/// Находит множество элементов по множеству названий.
		/// </summary>
		/// <param name="names">Множество названий.</param>
		public IEnumerable<T> FindByNames(IEnumerable<string> names) {
			// This is an iterator method, so the null check runs only when enumeration starts, not
			// at the call.
			if (names == null) {
				throw new ArgumentNullException("names");
			}
			foreach (var name in names) {
				// Missing names yield null, which keeps results aligned with the input names.
				yield return FindByName(name);
			}
		}

		/// <summary>
		/// Возвращает множество элементов по множеству названий.
		/// </summary>
		/// <param name="names">Множество названий.</param>
		/// <returns>Множество найденных элементов.</returns>
		public IEnumerable<T> GetByNames(IEnumerable<string> names) {
			if (names == null) {
				throw new ArgumentNullException("names");
			}
			foreach (var name in names) {
				// Throws at the first missing name, after earlier items have already been yielded.
				yield return GetByName(name);
			}
		}

		/// <summary>
		/// Генерирует уникальный идентификатор.
		/// </summary>
		/// <param name="prefix">Префикс уникального имени.</param>
		/// <param name="index">Индекс уникального имени.</param>
		public string GenerateItemUniqueName(string prefix, out int index) {
			// Counting starts at 1. For prefix "Column" with "column1" present, the result is
			// "Column2", because the lookup ignores case.
			index = 0;
			string name;
			do {
				index++;
				name = prefix + index.ToString(CultureInfo.InvariantCulture);
			} while (FindByCaseInsensetiveName(name) != null);
			return name;
		}

		/// <summary>
		/// Генерирует уникальный идентификатор.
		/// </summary>
		/// <param name="prefix">Префикс уникального имени.</param>
		/// <returns>Возвращает префикс уникального имени.</returns>
		public string GenerateItemUniqueName(string prefix) {
			int index;
			return GenerateItemUniqueName(prefix, out index);
		}

		/// <summary>
		/// Генерирует уникальный индекс
		/// </summary>
		/// <param name="classDescriptor">Описание элемента</param>
		/// <param name="prefix">Префикс уникального имени</param>
		/// <returns>Уникальный индекс</returns>
		public int GenerateItemUniqueNameIndex(DesignModeClassDescriptor classDescriptor, string prefix = null) {
			int index;
			// Example: with prefix "Usr", an empty DefNamePrefix and class Foo, the base is
			// "UsrFoo", so the result is 1 if "UsrFoo1" is free.
			string typeName = string.IsNullOrEmpty(classDescriptor.DefNamePrefix)
				? classDescriptor.ClassType.Name
				: classDescriptor.DefNamePrefix;
			typeName = prefix + typeName;
			GenerateItemUniqueName(typeName, out index);
			return index;
		}

		/// <summary>
		/// Меняет элементы местами.
		/// </summary>
		/// <param name="index1">Индекс первого элемента.</param>
		/// <param name="index2">Индекс второго элемента.</param>
		public bool Exchange(int index1, int index2) {
			// Equal indexes, including two items both absent (IndexOf -1), return false with no
			// change. A single -1 index throws from the indexer.
			if (index1 == index2) {
				return false;
			}
			// The swap goes through SetItem twice. Between the two steps, one item sits at both
			// positions.
			T variable = this[index1];
			this[index1] = this[index2];
			this[index2] = variable;
			return true;
		}

		/// <summary>
		/// Меняет элементы местами.
		/// </summary>
		/// <param name="metaItem1">Первый элемент.</param>
		/// <param name="metaItem2">Второй элемент.</param>
		public bool Exchange(T metaItem1, T metaItem2) {
			int index1 = IndexOf(metaItem1);
			int index2 = IndexOf(metaItem2);
			return Exchange(index1, index2);
		}

		/// <summary>
		/// Возвращает признак возможности перемещения элемента наверх.
		/// </summary>
		/// <param name="index">Индекс элемента.</param>
		public bool CanMoveUp(int index) {
			// An absent item has index -1: CanMoveUp is false for it, but CanMoveDown is true in a
			// non-empty collection.
			return index - 1 >= 0;
		}

		/// <summary>
		/// Возвращает признак возможности перемещения элемента вниз.
		/// </summary>
		/// <param name="index">Индекс элемента.</param>
		public bool CanMoveDown(int index) {
			return index + 1 < Count;
		}

		/// <summary>
		/// Возвращает признак возможности перемещения элемента наверх.
		/// </summary>
		/// <param name="metaItem">Элемент.</param>
		public bool CanMoveUp(T metaItem) {
			return CanMoveUp(IndexOf(metaItem));
		}

		/// <summary>
		/// Возвращает признак возможности перемещения элемента вниз.
		/// </summary>
		/// <param name="metaItem">Элемент.</param>
		public bool CanMoveDown(T metaItem) {
			return CanMoveDown(IndexOf(metaItem));
		}

		/// <summary>
		/// Перемещает элемент наверх.
		/// </summary>
		/// <param name="index">Индекс элемента.</param>
		public bool MoveUp(int index) {
			return CanMoveUp(index) && Exchange(index, index - 1);
		}

		/// <summary>
		/// Перемещает элемент вниз.
		/// </summary>
		/// <param name="index">Индекс элемента.</param>
		public bool MoveDown(int index) {
			return CanMoveDown(index) && Exchange(index, index + 1);
		}

		/// <summary>
		/// Перемещает элемент наверх.
		/// </summary>
		/// <param name="metaItem">Элемент.</param>
		public bool MoveUp(T metaItem) {
			return MoveUp(IndexOf(metaItem));
		}

		/// <summary>
		/// Перемещает элемент вниз.
		/// </summary>
		/// <param name="metaItem">Элемент.</param>
		public bool MoveDown(T metaItem) {
			return MoveDown(IndexOf(metaItem));
		}

		/// <summary>
		/// Переместить элемент так, чтобы он был после указанного.
		/// </summary>
		/// <param name="metaItem">Элемент.</param>
		/// <param name="belowMetaItem">Указанный элемент.</param>
		public void MoveBelow(T metaItem, T belowMetaItem) {
			// Example: moving index 5 below index 2 takes 2 upward swaps, ending at 3. Moving
			// index 1 below index 4 takes 3 downward swaps, ending at 4, with the target shifted
			// to 3. The same item gives 0 steps.
			int fromIndex = IndexOf(metaItem);
			int toIndex = IndexOf(belowMetaItem);
			int steps = fromIndex - toIndex;
			bool moveUp = false;
			if (steps > 0) {
				steps--;
				moveUp = true;
			} else {
				steps = -steps;
			}
			while (steps != 0) {
				if (moveUp) {
					MoveUp(fromIndex);
					fromIndex--;
				} else {
					MoveDown(fromIndex);
					fromIndex++;
				}
				steps--;
			}
		}

		/// <summary>
		/// Переместить элемент так, чтобы он был перед указанным.
		/// </summary>
		/// <param name="metaItem">Элемент.</param>
		/// <param name="aboveMetaItem">Указанный элемент.</param>
		public void MoveAbove(T metaItem, T aboveMetaItem) {
			// Example: moving index 5 above index 2 takes 3 upward swaps, ending at 2, with the
			// target shifted to 3. Moving index 1 above index 4 takes 2 downward swaps, ending at
			// 3. The same item gives -1 steps, so nothing moves.
			int fromIndex = IndexOf(metaItem);
			int toIndex = IndexOf(aboveMetaItem);
			int steps = fromIndex - toIndex;
			bool moveUp = false;
			if (steps > 0) {
				moveUp = true;
			} else {
				steps = -steps - 1;
			}
			while (steps > 0) {
				if (moveUp) {
					MoveUp(fromIndex);
					fromIndex--;
				} else {
					MoveDown(fromIndex);
					fromIndex++;
				}
				steps--;
			}
		}

		#endregion

		#region Delege: SearchMethod

		public delegate T SearchMethod(string value);

		#endregion
	}

	#endregion
}
