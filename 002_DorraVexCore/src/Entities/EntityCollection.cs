namespace DorraVex.Core.Entities
{
	#region Imports

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using DorraVex.Core.DB;
	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Представляет коллекцию объектов <see cref="Entity"/>.
	/// </summary>
	public class EntityCollection : LinkedList<Entity>
	{
		#region Fields: Private

		private UserConnection _userConnection;
		private bool _isMaxRowCountInitialized = false;
		private int _maxRowCount;

		#endregion

		#region Constructors: Private

		[DefaultInstanceFactory]
		private EntityCollection() {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализация экземпляра класса <see cref="EntityCollection"/>.
		/// </summary>
		/// <param name="userConnection">Подключение к приложению.</param>
		/// <param name="schema">Схема сущности.</param>
		public EntityCollection(UserConnection userConnection, EntitySchema schema) {
			_userConnection = userConnection;
			Schema = schema;
		}

		/// <summary>
		/// Инициализация экземпляра класса <see cref="EntityCollection"/>.
		/// </summary>
		/// <param name="userConnection">Подключение к приложению.</param>
		/// <param name="schemaName">Имя схемы сущности.</param>
		public EntityCollection(UserConnection userConnection, string schemaName) {
			_userConnection = userConnection;
			var schemaManager = (EntitySchemaManager)userConnection.GetSchemaManager("EntitySchemaManager");
			Schema = schemaManager.GetInstanceByName(schemaName);
		}

		/// <summary>
		/// Инициализация экземпляра класса <see cref="EntityCollection"/>.
		/// </summary>
		/// <param name="userConnection">Подключение к приложению.</param>
		/// <param name="schemaName">Имя схемы сущности.</param>
		/// <param name="entitySchemaManagerName">Имя менеджера схем сущностей.</param>
		public EntityCollection(UserConnection userConnection, string schemaName, string entitySchemaManagerName) {
			_userConnection = userConnection;
			var schemaManager = (EntitySchemaManager) userConnection.GetSchemaManager(entitySchemaManagerName);
			Schema = schemaManager.GetInstanceByName(schemaName);
		}

		/// <summary>
		/// Инициализация экземпляра класса <see cref="EntityCollection"/>.
		/// </summary>
		/// <param name="userConnection">Подключение к приложению.</param>
		/// <param name="schemaUId">Уникальный идентификатор схемы сущности.</param>
		public EntityCollection(UserConnection userConnection, Guid schemaUId) {
			_userConnection = userConnection;
			var schemaManager = userConnection.EntitySchemaManager;
			Schema = schemaManager.GetInstanceByUId(schemaUId);
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Максимальное кол-во записей в коллекции. Если ноль, то лимита нет.
		/// </summary>
		internal int MaxRowCount {
			// MaxRowCount falls back to the connection's MaxEntityRowCount until a value is set,
			// even if that value is zero. Once set, zero means no limit and later connection
			// changes are ignored.
			get {
				return _isMaxRowCountInitialized
					? _maxRowCount
					: _userConnection.AppConnection.MaxEntityRowCount;
			}
			set {
				_maxRowCount = value;
				_isMaxRowCountInitialized = true;
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Схема сущности.
		/// </summary>
		public EntitySchema Schema { get; set; }

		/// <summary>
		/// Возвращает или устанавливает сущность по заданному индексу в коллекции.
		/// </summary>
		/// <param name="index">Индекс сущности.</param>
		public Entity this[int index] {
			get {
				return FindNodeByIndex(index).Value;
			}
			set {
				if (value == null) {
					throw new ArgumentNullOrEmptyException("value");
				}
				LinkedListNode<Entity> entityNode = FindNodeByIndex(index);
				// The old entity's Deleted handler is detached before the node is reused. Without
				// this, deleting the replaced entity would remove it by value from this list after
				// it is no longer in it.
				entityNode.Value.Deleted -= ItemDeleted;
				entityNode.Value = value;
				// The incoming entity must be subscribed so that deleting it drops it from the
				// collection, as happens for items added through the Add methods. The max row
				// count is not checked here because the count does not change.
				entityNode.Value.Deleted += ItemDeleted;
			}
		}

		/// <summary>
		/// Возникает после записи данных сущности в коллекцию.
		/// </summary>
		public event EventHandler<EntityCollectionItemDataWrittenEventArgs> ItemDataWritten;

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Вызывает событие <see cref="ItemDataWritten"/>.
		/// </summary>
		/// <param name="e">Аргумент события.</param>
		protected virtual void OnItemDataWritten(EntityCollectionItemDataWrittenEventArgs e) {
			// A null check is used instead of the null-conditional operator. The handler is read
			// twice, so a subscriber removed between the check and the call on another thread
			// could cause a null reference.
			if (ItemDataWritten == null) {
				return;
			}
			ItemDataWritten(this, e);
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Only loaded source values are copied. Unloaded target columns keep their own values, so
		/// a partial import updates just the fields it carries.
		/// </summary>
		private static void CopyColumnValues(Entity targetEntity, Entity sourceEntity)
		{
			foreach (var columnValue in sourceEntity.ColumnValues)
			{
				if (columnValue.IsLoaded)
				{
					targetEntity.SetColumnValue(columnValue.Name, columnValue.Value);
				}
			}
		}

		/// <summary>
		/// This is raised when an entity in the collection is deleted. It unsubscribes first and
		/// then removes the entity by value through the base class, which avoids the overridden
		/// Remove. Only the first equal entry is removed.
		/// </summary>
		private void ItemDeleted(object sender, EntityAfterEventArgs e) {
			var entity = (Entity)sender;
			entity.Deleted -= ItemDeleted;
			base.Remove(entity);
		}

		/// <summary>
		/// Without a connection there is no limit to read, so the check is skipped. This holds for
		/// instances built by the private factory constructor.
		/// </summary>
		private void CheckMaxRowCount() {
			if (_userConnection == null) {
				return;
			}
			int maxRowCount = MaxRowCount;
			// The check runs before the insert, so the list may hold exactly maxRowCount items.
			// For example, with a limit of 100 and 100 items, the 101st add throws and the list is
			// left unchanged.
			if (maxRowCount > 0 && Count >= maxRowCount) {

				var message = (string)new LocalizableString("DorraVex.Core",
					"EntityCollection.MaxEntityRowCountExceptionMessage");
				// Schema may be null for factory-built instances. An empty name keeps
				// string.Format from failing.
				string schemaName = Schema != null ? Schema.Name : string.Empty;
				throw new InvalidObjectStateException(string.Format(message, schemaName, maxRowCount));
			}
		}

		#endregion

		#region Methods: Internal
		
		internal LinkedListNode<Entity> FindNodeByIndex(int index) {
			if (index < 0 || index >= Count) {
				throw new ArgumentOutOfRangeException((string)new LocalizableString("DorraVex.Common", @"Exception.IndexOutOfRangeException"));
			}
			LinkedListNode<Entity> result;
			// The walk starts from whichever end is nearer, so at most about Count/2 steps are
			// taken. For example, with Count 10, index 5 walks forward 5 steps and index 6 walks
			// back 3 steps from index 9.
			if (index <= Count / 2) {
				result = First;
				for (int i = 0; i < index; i++) {
					result = result.Next;
				}
			} else {
				result = Last;
				for (int i = Count - 1; i > index; i--) {
					result = result.Previous;
				}
			}
			return result;
		}
	
		#endregion

		#region Methods: Public

		/// <summary>
		/// Вставляет новый узел <paramref name="newNode"/> после указанного узла <paramref name="node"/>.
		/// </summary>
		/// <param name="node">Узел, после которого вставляется новый узел.</param>
		/// <param name="newNode">Новый узел.</param>
		public void AddAfter(LinkedListNode<Entity> node, LinkedListNode<Entity> newNode) {
			// Each Add overload checks the limit first and then subscribes to Deleted before
			// inserting. A failed limit check therefore leaves the entity unsubscribed and not
			// added.
			CheckMaxRowCount();
			newNode.Value.Deleted += ItemDeleted;
			base.AddAfter(node, newNode);
		}

		/// <summary>
		/// Вставляет новый сущность <paramref name="value"/> после указанного узла <paramref name="node"/>.
		/// </summary>
		/// <param name="node">Узел, после которого вставляется новая сущность.</param>
		/// <param name="value">Новая сущность.</param>
		public LinkedListNode<Entity> AddAfter(LinkedListNode<Entity> node, Entity value) {
			CheckMaxRowCount();
			value.Deleted += ItemDeleted;
			return base.AddAfter(node, value);
		}

		/// <summary>
		/// Вставляет новый узел <paramref name="newNode"/> перед указанным узлом <paramref name="node"/>.
		/// </summary>
		/// <param name="node">Узел, перед которым вставляется новый узел.</param>
		/// <param name="newNode">Новый узел.</param>
		public void AddBefore(LinkedListNode<Entity> node, LinkedListNode<Entity> newNode) {
			CheckMaxRowCount();
			newNode.Value.Deleted += ItemDeleted;
			base.AddBefore(node, newNode);
		}
		
		/// <summary>
		/// Вставляет новую сущность <paramref name="value"/> перед указанным узлом <paramref name="node"/>.
		/// </summary>
		/// <param name="node">Узел, перед которым вставляется новая сущность.</param>
		/// <param name="value">Новая сущность.</param>
		public LinkedListNode<Entity> AddBefore(LinkedListNode<Entity> node, Entity value) {
			CheckMaxRowCount();
			value.Deleted += ItemDeleted;
			return base.AddBefore(node, value);
		}

		/// <summary>
		/// Вставляет новый узел <paramref name="node"/> в начало коллекции.
		/// </summary>
		/// <param name="node">Узел, вставляемый в начало коллекции.</param>
		public void AddFirst(LinkedListNode<Entity> node) {
			CheckMaxRowCount();
			node.Value.Deleted += ItemDeleted;
			base.AddFirst(node);
		}

		/// <summary>
		/// Вставляет новую сущность <paramref name="value"/> в начало коллекции.
		/// </summary>
		/// <param name="value">Новая сущность.</param>
		public LinkedListNode<Entity> AddFirst(Entity value) {
			CheckMaxRowCount();
			value.Deleted += ItemDeleted;
			return base.AddFirst(value);
		}

		/// <summary>
		/// Вставляет новый узел <paramref name="node"/> в конец коллекции.
		/// </summary>
		/// <param name="node">Узел, вставляемый в конец коллекции.</param>
		public void AddLast(LinkedListNode<Entity> node) {
			CheckMaxRowCount();
			node.Value.Deleted += ItemDeleted;
			base.AddLast(node);
		}

		/// <summary>
		/// Вставляет новую сущность <paramref name="value"/> в конец коллекции.
		/// </summary>
		/// <param name="value">Новая сущность.</param>
		public LinkedListNode<Entity> AddLast(Entity value) {
			CheckMaxRowCount();
			value.Deleted += ItemDeleted;
			return base.AddLast(value);
		}

		/// <summary>
		/// Удаляет все узлы коллекции.
		/// </summary>
		new public void Clear() {
			// Handlers are detached before clearing so that later deletion of a former item cannot
			// reach this collection.
			foreach (Entity item in this) {
				item.Deleted -= ItemDeleted;
			}
			base.Clear();
		}

		/// <summary>
		/// Удаляет заданный узел <paramref name="node"/> из коллекции.
		/// </summary>
		/// <param name="node">Удаляемый узел.</param>
		new public void Remove(LinkedListNode<Entity> node) {
			node.Value.Deleted -= ItemDeleted;
			base.Remove(node);
		}

		/// <summary>
		/// Удаляет первое вхождение заданной сущности <paramref name="value"/> из коллекции.
		/// </summary>
		/// <param name="value">Удаляемая сущность.</param>
		new public bool Remove(Entity value) {
			// The handler is detached even if the entity is not in the list, which is harmless.
			// The return value still reports whether anything was removed.
			value.Deleted -= ItemDeleted;
			return base.Remove(value);
		}

		/// <summary>
		/// Удаляет первый узел из коллекции.
		/// </summary>
		new public void RemoveFirst() {
			// First and Last are null on an empty list, so RemoveFirst and RemoveLast throw a null
			// reference on an empty list rather than the base InvalidOperationException.
			First.Value.Deleted -= ItemDeleted;
			base.RemoveFirst();
		}

		/// <summary>
		/// Удаляет последний узел из коллекции.
		/// </summary>
		new public void RemoveLast() {
			Last.Value.Deleted -= ItemDeleted;
			base.RemoveLast();
		}

		/// <summary>
		/// Добавляет сущность <paramref name="value"/> в конец коллекции.
		/// </summary>
		/// <param name="value">Добавляемая сущность.</param>
		public void Add(Entity value) {
			AddLast(value);
		}

		/// <summary>
		/// Возвращает индекс сущности в коллекции.
		/// </summary>
		/// <remarks>
		/// Если сущность не найден, возвращает -1.
		/// </remarks>
		/// <param name="entity">Сущность.</param>
		public int IndexOf(Entity entity) {
			int i = 0;
			foreach (Entity item in this) {
				// Matching uses Entity.Equals, so the index returned is that of the first equal
				// entity, not necessarily the same instance.
				if (item.Equals(entity)) {
					return i;
				}
				++i;
			}
			return -1;
		}

		/// <summary>
		/// Возвращает сущность по указанному значению первичного столбца.
		/// </summary>
		/// <remarks>
		/// Если сущность не найдена возвращает <see langword="null"/>.
		/// </remarks>
		/// <param name="keyValue">Значение первичного столбца.</param>
		public Entity Find(object keyValue) {
			foreach (Entity item in this) {
				// PrimaryColumnValue.Equals is called on each item. The comparison is boxed and
				// type-sensitive, so a Guid key passed as a string does not match.
				if (item.PrimaryColumnValue.Equals(keyValue)) {
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Возвращает сущность по указанному имени столбца и значению.
		/// </summary>
		/// <remarks>Если сущность не найдена возвращает <see langword="null"/>.
		/// </remarks>
		/// <param name="columnName">Имя столбца схемы сущности.</param>
		/// <param name="value">Значение столбца.</param>
		public Entity Find(string columnName, object value) {
			foreach (Entity item in this) {
				object columnValue = item.GetColumnValue(columnName);
				// Null column values never match, so Find cannot locate entities whose column is
				// null, even when value is null.
				if (columnValue != null && columnValue.Equals(value)) {
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Возвращает сущность по указанной схеме столбца и значению.
		/// </summary>
		/// <remarks>
		/// Если сущность не найдена возвращает <see langword="null"/>.
		/// </remarks>
		/// <param name="column">Столбец схемы сущности.</param>
		/// <param name="value">Значение столбца.</param>
		public Entity Find(EntitySchemaColumn column, object value) {
			return Find(column.Name, value);
		}

		/// <summary>
		/// Возвращает сущность по указанному значению первичного столбца. Если в коллекции
		/// сущности нет, то сущность будет загружена из БД и добавлена в коллекцию.
		/// </summary>
		/// <param name="keyValue">Значение первичного столбца.</param>
		public Entity FindOrFetch(object keyValue) {
			Entity result = Find(keyValue);
			if (result != null) {
				return result;
			}
			// A new entity is created only when no in-memory match exists. If FetchFromDB finds no
			// row, the entity is discarded and the collection stays unchanged.
			result = Schema.CreateEntity(_userConnection);
			if (result.FetchFromDB(keyValue, true)) {
				// Add enforces MaxRowCount, so a successful fetch can still throw when the
				// collection is full.
				Add(result);
				return result;
			}
			return null;
		}
		
		/// <summary>
		/// Возвращает сущность по указанному имени столбца и значению. Если в коллекции
		/// сущности нет, то сущность будет загружена из БД и добавлена в коллекцию.
		/// </summary>
		/// <param name="columnName">Имя столбца схемы сущности.</param>
		/// <param name="value">Значение столбца.</param>
		public Entity FindOrFetch(string columnName, object value) {
			Entity result = Find(columnName, value);
			if (result != null) {
				return result;
			}
			result = Schema.CreateEntity(_userConnection);
			if (result.FetchFromDB(columnName, value, true)) {
				Add(result);
				return result;
			}
			return null;
		}
		
		/// <summary>
		/// Возвращает сущность по указанному имени столбца и значению. Если в коллекции
		/// сущности нет, то сущность будет загружена из БД и добавлена в коллекцию.
		/// </summary>
		/// <param name="column">Столбец схемы сущности.</param>
		/// <param name="value">Значение столбца.</param>
		public Entity FindOrFetch(EntitySchemaColumn column, object value) {
			return FindOrFetch(column.Name, value);
		}

		/// <summary>
		/// Загружает сущности коллекции неполными данными, которые получает из указанного
		/// экземпляра класса <see cref="IDataReader"/>.
		/// </summary>
		/// <param name="dataReader">Экземпляр класса, предоставляющий для чтения неполные
		/// данные сущностей коллекции.</param>
		/// <param name="needClear">Признак необходимости очистки коллекции перед загрузкой
		/// данных.</param>
		public void LoadShallow(IDataReader dataReader, bool needClear) {
			ValidateUtilities.CheckArgumentNull(dataReader, nameof(dataReader));
			// The clear happens before reading, so if reading fails partway the collection holds
			// only the rows read so far.
			if (needClear) {
				Clear();
			}
			try {
				// Each row goes through Add, so the row limit and the Deleted subscription apply.
				// Exceeding the limit throws, and the finally block still closes the reader.
				while (dataReader.Read()) {
					Entity item = Schema.CreateEntity(_userConnection);
					item.LoadShallow(dataReader);
					Add(item);
				}
			} finally {
				// The reader is closed even on failure. Callers pass ownership of the reader to
				// this method.
				dataReader.Close();
			}
		}
		
		/// <summary>
		/// Загружает сущности коллекции неполными данными, которые получает из указанного
		/// экземпляра класса <see cref="IDataReader"/>. Коллекция очищается перед загрузкой.
		/// </summary>
		/// <param name="dataReader">Экземпляр класса, предоставляющий для чтения неполные
		/// данные сущностей коллекции.</param>
		public void LoadShallow(IDataReader dataReader) {
			LoadShallow(dataReader, true);
		}
		
		/// <summary>
		/// Загружает сущности коллекции неполными данными, которые получает из указанного
		/// экземпляра класса <see cref="IDataReader"/>.
		/// </summary>
		/// <param name="dataReader">Экземпляр класса, предоставляющий для чтения неполные
		/// данные сущностей коллекции.</param>
		/// <param name="columnMap">Соответствие выбранных столбцов и столбцов
		/// схемы сущности.</param> 
		/// <param name="needClear">Признак необходимости очистки коллекции перед загрузкой
		/// данных.</param>
		public void LoadShallow(IDataReader dataReader, Dictionary<string, string> columnMap, bool needClear)
		{
			ValidateUtilities.CheckArgumentNull(dataReader, nameof(dataReader));
			if (needClear) {
				Clear();
			}
			try {
				while (dataReader.Read()) {
					Entity item = Schema.CreateEntity(_userConnection);
					// Schema is reassigned to the collection's schema before the mapped load, so
					// the column mapping resolves against it.
					item.Schema = Schema;
					item.LoadShallow(dataReader, columnMap);
					Add(item);
				}
			} finally {
				dataReader.Close();
			}
		}
		
		/// <summary>
		/// Загружает сущности коллекции неполными данными, которые получает из указанного
		/// экземпляра класса <see cref="IDataReader"/>.
		/// </summary>
		/// <remarks>
		/// Коллекция предварительно очищается.
		/// </remarks>
		/// <param name="dataReader">Экземпляр класса, предоставляющий для чтения неполные
		/// данные сущностей коллекции.</param>
		/// <param name="columnMap">Соответствие выбранных столбцов и столбцов
		/// схемы сущности.</param>
		public void LoadShallow(IDataReader dataReader, Dictionary<string, string> columnMap) {
			LoadShallow(dataReader, columnMap, true);
		}
		
		/// <summary>
		/// Загружает сущности коллекции полными данными, которые получает из указанного
		/// экземпляра класса <see cref="IDataReader"/>.
		/// </summary>
		/// <param name="dataReader">Экземпляр класса, предоставляющий для чтения полные
		/// данные сущностей коллекции.</param>
		/// <param name="needClear">Признак необходимости очистки коллекции перед загрузкой
		/// данных.</param>
		public void Load(IDataReader dataReader, bool needClear) {
			ValidateUtilities.CheckArgumentNull(dataReader, nameof(dataReader));
			if (needClear) {
				Clear();
			}
			try {
				while (dataReader.Read()) {
					Entity item = Schema.CreateEntity(_userConnection);
					item.Load(dataReader);
					Add(item);
				}
			} finally {
				dataReader.Close();
			}
		}
		
		/// <summary>
		/// Загружает сущности коллекции полными данными, которые получает из указанного
		/// экземпляра класса <see cref="IDataReader"/>.
		/// </summary>
		/// <remarks>
		/// Коллекция предварительно очищается.
		/// </remarks>
		/// <param name="dataReader">Экземпляр класса, предоставляющий для чтения полные
		/// данные сущностей коллекции.</param>
		public void Load(IDataReader dataReader) {
			Load(dataReader, true);
		}

		/// <summary>
		/// Загружает сущности коллекции полными данными, которые получает из указанного
		/// экземпляра класса <see cref="IDataReader"/>.
		/// </summary>
		/// <param name="dataReader">Экземпляр класса, предоставляющий для чтения полные
		/// данные сущностей коллекции.</param>
		/// <param name="columnMap">Соответствие выбранных столбцов и столбцов схемы сущности.</param>
		/// <param name="needClear">Признак необходимости очистки коллекции перед загрузкой
		/// данных.</param>
		public void Load(IDataReader dataReader, Dictionary<string, string> columnMap, bool needClear) {
			ValidateUtilities.CheckArgumentNull(dataReader, nameof(dataReader));
			if (needClear) {
				Clear();
			}
			try {
				while (dataReader.Read()) {
					Entity item = Schema.CreateEntity(_userConnection);
					item.Load(dataReader, columnMap);
					Add(item);
				}
			} finally {
				dataReader.Close();
			}
		}

		/// <summary>
		/// Загружает сущности коллекции полными данными, которые получает из указанного
		/// экземпляра класса <see cref="IDataReader"/>.
		/// </summary>
		/// <remarks>
		/// Коллекция предварительно очищается.
		/// </remarks>
		/// <param name="dataReader">Экземпляр класса, предоставляющий для чтения полные
		/// данные сущностей коллекции.</param>
		/// <param name="columnMap">Соответствие выбранных столбцов и столбцов схемы сущности.</param>
		public void Load(IDataReader dataReader, Dictionary<string, string> columnMap) {
			Load(dataReader, columnMap, true);
		}
		
		/// <summary>
		/// Загружает сущности коллекции неполными данными, которые получает из указанного
		/// экземпляра класса <see cref="DataTable"/>.
		/// </summary>
		/// <param name="dataTable">Экземпляр класса, содержащий неполные данные сущностей
		/// коллекции.</param>
		/// <param name="needClear">Признак необходимости очистки коллекции перед загрузкой
		/// данных.</param>
		public void LoadShallow(DataTable dataTable, bool needClear) {
			ValidateUtilities.CheckArgumentNull(dataTable, nameof(dataTable));
			if (needClear) {
				Clear();
			}
			// Rows are loaded in table order. The table is not modified, and the limit check can
			// stop the loop partway through.
			foreach (DataRow dataRow in dataTable.Rows) {
				Entity item = Schema.CreateEntity(_userConnection);
				item.LoadShallow(dataRow);
				Add(item);
			}
		}
		
		/// <summary>
		/// Загружает сущности коллекции неполными данными, которые получает из указанного
		/// экземпляра класса <see cref="DataTable"/>.
		/// </summary>
		/// <remarks>
		/// Коллекция предварительно очищается.
		/// </remarks>
		/// <param name="dataTable">Экземпляр класса, содержащий неполные данные сущностей
		/// коллекции.</param>
		public void LoadShallow(DataTable dataTable) {
			LoadShallow(dataTable, true);
		}
		
		/// <summary>
		/// Загружает сущности коллекции неполными данными, которые получает из указанного
		/// экземпляра класса <see cref="DataTable"/>.
		/// </summary>
		/// <param name="dataTable">Экземпляр класса, содержащий неполные данные сущностей
		/// коллекции.</param>
		/// <param name="columnMap">Соответствие выбранных столбцов и столбцов схемы сущности.</param>
		/// <param name="needClear">Признак необходимости очистки коллекции перед загрузкой
		/// данных.</param>
		public void LoadShallow(DataTable dataTable, Dictionary<string, string> columnMap, bool needClear) {
			ValidateUtilities.CheckArgumentNull(dataTable, nameof(dataTable));
			if (needClear) {
				Clear();
			}
			foreach (DataRow dataRow in dataTable.Rows) {
				Entity item = Schema.CreateEntity(_userConnection);
				item.LoadShallow(dataRow, columnMap);
				Add(item);
			}
		}
		
		/// <summary>
		/// Загружает сущности коллекции неполными данными, которые получает из указанного
		/// экземпляра класса <see cref="DataTable"/>.
		/// </summary>
		/// <remarks>
		/// Коллекция предварительно очищается.
		/// </remarks>
		/// <param name="dataTable">Экземпляр класса, содержащий неполные данные сущностей
		/// коллекции.</param>
		/// <param name="columnMap">Соответствие выбранных столбцов и столбцов схемы сущности.
		/// </param>
		public void LoadShallow(DataTable dataTable, Dictionary<string, string> columnMap) {
			LoadShallow(dataTable, columnMap, true);
		}

		/// <summary>
		/// Загружает сущности коллекции полными данными, которые получает из указанного
		/// экземпляра класса <see cref="DataTable"/>.
		/// </summary>
		/// <param name="dataTable">Экземпляр класса, содержащий полные данные сущностей
		/// коллекции.</param>
		/// <param name="needClear">Признак необходимости очистки коллекции перед загрузкой
		/// данных.</param>
		public void Load(DataTable dataTable, bool needClear) {
			ValidateUtilities.CheckArgumentNull(dataTable, nameof(dataTable));
			if (needClear) {
				Clear();
			}
			foreach (DataRow dataRow in dataTable.Rows) {
				Entity item = Schema.CreateEntity(_userConnection);
				item.Load(dataRow);
				Add(item);
			}
		}
		
		/// <summary>
		/// Загружает сущности коллекции полными данными, которые получает из указанного
		/// экземпляра класса <see cref="DataTable"/>.
		/// </summary>
		/// <remarks>
		/// Коллекция предварительно очищается.
		/// </remarks>
		/// <param name="dataTable">Экземпляр класса, содержащий полные данные сущностей
		/// коллекции.</param>
		public void Load(DataTable dataTable) {
			Load(dataTable, true);
		}
		
		
		/// <summary>
		/// Загружает сущности коллекции полными данными, которые получает из указанного
		/// экземпляра класса <see cref="DataTable"/>.
		/// </summary>
		/// <param name="dataTable">Экземпляр класса, содержащий полные данные сущностей
		/// коллекции.</param>
		/// <param name="columnMap">Соответствие выбранных столбцов и столбцов схемы сущности.
		/// </param>
		/// <param name="needClear">Признак необходимости очистки коллекции перед загрузкой
		/// данных.</param>
		public void Load(DataTable dataTable, Dictionary<string, string> columnMap, bool needClear) {
			ValidateUtilities.CheckArgumentNull(dataTable, nameof(dataTable));
			if (needClear) {
				Clear();
			}
			foreach (DataRow dataRow in dataTable.Rows) {
				Entity item = Schema.CreateEntity(_userConnection);
				item.Load(dataRow, columnMap);
				Add(item);
			}
		}

		/// <summary>
		/// Загружает сущности коллекции полными данными, которые получает из указанного
		/// экземпляра класса <see cref="DataTable"/>.
		/// </summary>
		/// <remarks>
		/// Коллекция предварительно очищается.
		/// </remarks>
		/// <param name="dataTable">Экземпляр класса, содержащий полные данные сущностей
		/// коллекции.</param>
		/// <param name="columnMap">Соответствие выбранных столбцов и столбцов схемы сущности.
		/// </param>
		public void Load(DataTable dataTable, Dictionary<string, string> columnMap) {
			Load(dataTable, columnMap, true);
		}

		/// <summary>
		/// Загружает сущности коллекции заданными значениями столбцов.
		/// </summary>
		/// <param name="takeDisplayLookupValues">Отображать значения первичных колонок
		/// справочников</param>
		public void LoadShallow(bool takeDisplayLookupValues = true) {
			// Without read permission on the schema, the method returns silently and leaves the
			// collection untouched, and no query is run.
			if (!_userConnection.DBSecurityEngine.GetIsEntitySchemaReadingAllowed(Schema.Name)) {
				return;
			}
			Select select = Schema.CreateSelect(_userConnection, takeDisplayLookupValues);
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				// The single-argument overload clears the collection first, so existing items are
				// replaced by the query result.
				LoadShallow(select.ExecuteReader(dbExecutor));
			}
		}

		/// <summary>
		/// Загружает сущности коллекции заданными значениями столбцов по указанным колонками схемы и их алиасам из БД.
		/// </summary>
		/// <param name="columnMap">Соответствие выбранных столбцов и столбцов схемы сущности.
		/// </param>
		public void LoadShallow(Dictionary<string, string> columnMap) {
			if (!_userConnection.DBSecurityEngine.GetIsEntitySchemaReadingAllowed(Schema.Name)) {
				return;
			}
			Select select = Schema.CreateSelect(_userConnection, true);
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				LoadShallow(select.ExecuteReader(dbExecutor), columnMap);
			}
		}

		/// <summary>
		/// Загружает сущности коллекции заданными значениями столбцов.
		/// </summary>
		/// <param name="takeDisplayLookupValues">Отображать значения первичных колонок
		/// справочников</param>
		public void Load(bool takeDisplayLookupValues = true) {
			if (!_userConnection.DBSecurityEngine.GetIsEntitySchemaReadingAllowed(Schema.Name)) {
				return;
			}
			var select = Schema.CreateSelect(_userConnection, takeDisplayLookupValues);
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				Load(select.ExecuteReader(dbExecutor));
			}
		}

		/// <summary>
		/// Загружает сущности коллекции заданными значениями столбцов по указанным колонками схемы и их алиасам из БД.
		/// </summary>
		/// <param name="columnMap">Соответствие выбранных столбцов и столбцов схемы сущности.
		/// </param>
		public void Load(Dictionary<string, string> columnMap) {
			if (!_userConnection.DBSecurityEngine.GetIsEntitySchemaReadingAllowed(Schema.Name)) {
				return;
			}
			Select select = Schema.CreateSelect(_userConnection, true);
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				Load(select.ExecuteReader(dbExecutor), columnMap);
			}
		}

		/// <summary>
		/// Сохраняет сущности коллекции в базе данных.
		/// </summary>
		public void Save() {
			foreach (Entity item in this) {
				// Items are saved one at a time in list order. A failure stops the loop, leaving
				// earlier items saved and later ones not.
				item.Save(true, true);
			}
		}

		/// <summary>
		/// Осуществляет сортировку сущностей заданной коллекции по содержимому указанной колонки.
		/// </summary>
		/// <param name="columnName">Имя колонки.</param>
		/// <param name="orderDirection">Тип сортировки.</param>
		public void Order(string columnName, OrderDirection orderDirection) {
			// NotSpecified keeps the current order unchanged.
			if (orderDirection == OrderDirection.NotSpecified) {
				return;
			}
			// A snapshot is taken because Clear empties the list that the lazy OrderBy would
			// otherwise enumerate. OrderBy is stable, so equal keys keep their relative order.
			var entities = this.ToArray();
			IEnumerable<Entity> orderedEntities;
			if (orderDirection == OrderDirection.Ascending) {
				orderedEntities = entities.OrderBy(entity => entity.GetColumnValue(columnName));
			} else { // orderDirection == OrderDirection.Descending
				orderedEntities = entities.OrderByDescending(entity => entity.GetColumnValue(columnName));
			}
			// Clear detaches the handlers and Add reattaches them. Re-adding the same number of
			// items cannot exceed the limit the list already satisfied.
			Clear();
			foreach (var entity in orderedEntities) {
				Add(entity);
			}
		}
		
		/// <summary>
		/// Читает данные из заданного <see cref="DataReader"/> итемов и изменяет элементы в текущей коллекции.
		/// </summary>
		/// <param name="reader">Объект для чтения данных.</param>
		/// <param name="keyValueName">Имя идентификационного стобца.</param>
		/// <param name="isAutoSave">Флаг для автосохранения итема.</param>
		/// <returns>Возвращает количество прочитанных итемов.</returns>
		public int ReadDataWithUpdateIfExist(DataReader reader, string keyValueName, bool isAutoSave = false, bool useDefRights = true) {
			return ReadDataWithUpdateIfExist(reader, "Entity", keyValueName, isAutoSave, useDefRights);
		}

		/// <summary>
		/// Читает данные из заданного <see cref="DataReader"/> итемов и изменяет элементы в текущей коллекции.
		/// </summary>
		/// <param name="reader">Объект для чтения данных.</param>
		/// <param name="itemNodeName">Имя итем-ноды.</param>
		/// <param name="keyValueName">Имя идентификационного стобца.</param>
		/// <param name="isAutoSave">Флаг для автосохранения итема.</param>
		/// <returns>Возвращает количество прочитанных итемов.</returns>
		public int ReadDataWithUpdateIfExist(DataReader reader, string itemNodeName, string keyValueName, bool isAutoSave = false, bool useDefRights = true) {
			var count = 0;
			// The loop runs while the reader is positioned on an item node with the given name.
			// Each pass must finish with reader.Read, or the loop would never advance.
			while(itemNodeName.Equals(reader.CurrentName)) {
				var entity = Schema.CreateEntity(_userConnection);
				entity.UseDefRights = useDefRights;
				reader.ReadInto();
				entity.ReadData(reader);
				reader.ReadOut();
				// The match is by the value in keyValueName. Because Find skips nulls, an incoming
				// item with a null key is always treated as new.
				var existedEntity = Find(keyValueName, entity.GetColumnValue(keyValueName));
				if (existedEntity != null) {
					existedEntity.UseDefRights = useDefRights;
					CopyColumnValues(existedEntity, entity);
					if (isAutoSave) {
						// With auto-save, a matched item is saved and then taken out of the
						// collection. New items are saved without being added, so the collection
						// ends up holding only unmatched, unsaved items.
						existedEntity.Save(true, true);
						Remove(existedEntity);
					}
				} else {
					if (isAutoSave) {
						entity.Save(true, true);
					} else {
						Add(entity);
					}
				}
				reader.Read();
				// The count covers every item read, whether it was updated, saved or added.
				count++;
			}
			return count;
		}

		/// <summary>
		/// Читает данные из заданного <see cref="DataReader"/> итемов и добавляет в текущую коллекцию.
		/// </summary>
		/// <param name="reader">Объект для чтения данных.</param>
		public void ReadData(DataReader reader) {
			ReadData(reader, "Entity");
		}

		/// <summary>
		/// Читает данные из заданного <see cref="DataReader"/> итемов и добавляет в текущую коллекцию.
		/// </summary>
		/// <param name="reader">Объект для чтения данных.</param>
		/// <param name="itemNodeName">Имя итем-ноды.</param>
		public void ReadData(DataReader reader, string itemNodeName) {
			while(itemNodeName.Equals(reader.CurrentName)) {
				var entity = Schema.CreateEntity(_userConnection);
				reader.ReadInto();
				entity.ReadData(reader);
				reader.ReadOut();
				Add(entity);
				reader.Read();
			}
		}

		/// <summary>
		/// Читает данные из заданного <see cref="DataReader"/> итемов и добавляет в текущую коллекцию, с объредиением значений колонок для экземпляра. 
		/// </summary>
		/// <param name="reader">Объект для чтения данных.</param>
		/// <param name="entity">Экземпляр сущности с данными колонок.</param>
		public void ReadData(DataReader reader, Entity entity) {
			ReadData(reader, entity, "Entity");
		}

		/// <summary>
		/// Читает данные из заданного <see cref="DataReader"/> итемов и добавляет в текущую коллекцию, с объредиением значений колонок для экземпляра. 
		/// </summary>
		/// <param name="reader">Объект для чтения данных.</param>
		/// <param name="itemNodeName">Имя итем-ноды.</param>
		/// <param name="entity">Экземпляр сущности с данными колонок.</param>
		public void ReadData(DataReader reader, Entity entity, string itemNodeName) {
			while(itemNodeName.Equals(reader.CurrentName)) {
				// Each item starts as a copy of the template entity, so column values the reader
				// leaves out keep the template's values.
				var tmpEntity = new Entity(entity);
				reader.ReadInto();
				tmpEntity.ReadData(reader);
				reader.ReadOut();
				Add(tmpEntity);
				reader.Read();
			}
		}
		
		/// <summary>
		/// Записывает данные в экземпляр <see cref="DataWriter"/> всех элементов из текущей коллекции.
		/// </summary>
		/// <param name="writer">Объект для записи данных.</param>
		public void WriteData(DataWriter writer) {
			WriteData(writer, Schema);
		}
		
		/// <summary>
		/// Записывает данные в экземпляр <see cref="DataWriter"/> всех элементов из текущей коллекции.
		/// </summary>
		/// <param name="writer">Объект для записи данных.</param>
		/// <param name="schema">Схема, описывающая структуру данных.</param>
		public void WriteData(DataWriter writer, EntitySchema schema) {
			WriteData(writer, schema, "Entity");
		}

		/// <summary>
		/// Записывает данные в экземпляр <see cref="DataWriter"/> всех элементов из текущей коллекции.
		/// </summary>
		/// <param name="writer">Объект для записи данных.</param>
		/// <param name="itemNodeName">Имя итем-ноды.</param>
		public void WriteData(DataWriter writer, string itemNodeName) {
			WriteData(writer, Schema, itemNodeName);
		}

		/// <summary>
		/// Записывает данные в экземпляр <see cref="DataWriter"/> всех элементов из текущей коллекции.
		/// </summary>
		/// <param name="writer">Объект для записи данных.</param>
		/// <param name="schema">Схема, описывающая структуру данных.</param>
		/// <param name="itemNodeName">Имя итем-ноды.</param>
		public void WriteData(DataWriter writer, EntitySchema schema, string itemNodeName) {
			foreach (var entity in this) {
				writer.WriteStartObject(itemNodeName);
				entity.WriteData(writer, schema);
				// The handler runs between the entity's data and the closing of its object, so
				// subscribers can write extra fields into the same item.
				OnItemDataWritten(new EntityCollectionItemDataWrittenEventArgs {
					Item = entity,
					Writer = writer
				});
				writer.WriteFinishObject();
			}
		}

	/// <summary>
	/// Удаляет из текущей коллекции указанные элементы.
	/// </summary>
	/// <param name="entityCollection">Элементы, которые нужно удалить из текущей коллекции</param>
	public void RemoveRange(Entity[] entityCollection) {
		// A null array is ignored. Items not in the collection are skipped by Remove without
		// error.
		if (entityCollection == null) {
			return;
		}
		for (var i = 0; i < entityCollection.Length; i++) {
			Remove(entityCollection[i]);
		}
	}

		#endregion
	}
}
