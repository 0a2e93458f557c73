namespace DorraVex.Core.DB
{
	using System;

    /// <summary>
    /// Класс представляет сущность последовательности.
    /// </summary>
    public class Sequence : ICloneable
	{
		/// <summary>
		/// Кэшированный SQL.
		/// </summary>
		protected string CachedSqlText { get; set; }
		
		/// <summary>
		/// Пользовательское подключение
		/// </summary>
		protected UserConnection UserConnection { get; set; }

		private DBEngine _dbEngine;
		protected DBEngine DBEngine {
			// The engine is taken lazily from the connection and cached. A copy keeps the engine
			// instance of its source.
			get { return _dbEngine ?? (_dbEngine = UserConnection.DBEngine); }
		}

		/// <summary>
		/// Имя последовательности.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Начальное значение последовательности.
		/// </summary>
		public int StartWith { get; set; }
		
		/// <summary>
		/// Шаг последовательности.
		/// </summary>
		public int IncrementBy { get; set; }
		
		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public Sequence(UserConnection userConnection) {
			UserConnection = userConnection;
			StartWith = 1;
			IncrementBy = 1;
		}

		/// <summary>
		/// Конструктор с именем последовательности.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="name">Имя последовательности.</param>
		public Sequence(UserConnection userConnection, string name) : this(userConnection) {
			Name = name;
		}

		/// <summary>
		/// Конструктор копии другой последовательности.
		/// </summary>
		/// <param name="source">Последовательность.</param>
		public Sequence(Sequence source) {
			UserConnection = source.UserConnection;
			Name = source.Name;
			StartWith = source.StartWith;
			IncrementBy = source.IncrementBy;
			_dbEngine = source.DBEngine;
		}
		#region Methods: ICloneable members
		/// <summary>
		/// Clones object.
		/// </summary>
		/// <returns>Object copy.</returns>
		public object Clone() {
			return new Sequence(this);
		}
		#endregion

		#region Method: GetNextValue

		/// <summary>
		/// Получить следующее значение последовательности.
		/// </summary>
		/// <returns>Следующее значение последовательности.</returns>
		public int GetNextValue() {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				return GetNextValue(dbExecutor);
			}
		}

		/// <summary>
		/// Получить текущее значение последовательности.
		/// </summary>
		/// <returns>Текущее значение последовательности.</returns>
		public int GetCurrentValue()
		{
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				return GetCurrentValue(dbExecutor);
			}
		}

		public int GetCurrentValue(DBExecutor dbExecutor)
		{
			string query = DBEngine.GetQuerySqlText(this, (sb, sequence) =>
				DBEngine.BuildCurrentValueSequenceQuerySqlText(sb, sequence));
			return dbExecutor.InternalExecuteScalar<int>(query);
		}

		/// <summary>
		/// Получить следующее значение последовательности.
		/// </summary>
		/// <param name="dbExecutor">Объект отвечающий за выполнение запросов к БД.</param>
		/// <returns>Следующее значение последовательности.</returns>
		public int GetNextValue(DBExecutor dbExecutor) {
			// The next-value SQL is built once and reused. Name cannot change after construction,
			// so the cached text stays valid for this instance. Copies start without a cached
			// text.
			if (!string.IsNullOrEmpty(CachedSqlText)) {
				return dbExecutor.InternalExecuteScalar<int>(CachedSqlText);
			}
			string query = DBEngine.GetQuerySqlText(this, (sb, sequence) =>
				DBEngine.BuildNextValueSequenceQuerySqlText(sb, sequence));
			CachedSqlText = query;
			return dbExecutor.InternalExecuteScalar<int>(query);
		}

		#endregion

		#region Method: ReCreate

		/// <summary>
		/// Пересоздать последовательность.
		/// </summary>
		/// <param name="startWith">Начальное значение последовательности.</param>
		/// <param name="incrementBy">Шаг последовательности.</param>
		public void ReCreate(int startWith, int incrementBy = 1) {
			// These values are stored on the instance, so later Create or ReCreate calls also use
			// them.
			StartWith = startWith;
			IncrementBy = incrementBy;
			ReCreate();
		}

		/// <summary>
		/// Пересоздать последовательность.
		/// </summary>
		/// <param name="dbExecutor">Объект отвечающий за выполнение запросов к БД.</param>
		/// <param name="startWith">Начальное значение последовательности.</param>
		/// <param name="incrementBy">Шаг последовательности.</param>
		public void ReCreate(DBExecutor dbExecutor, int startWith, int incrementBy = 1) {
			StartWith = startWith;
			IncrementBy = incrementBy;
			ReCreate(dbExecutor);
		}

		/// <summary>
		/// Пересоздать последовательность.
		/// </summary>
		public void ReCreate() {
			// Overloads without an executor open a connection for the single statement and dispose
			// it afterwards.
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				ReCreate(dbExecutor);
			}
		}

		/// <summary>
		/// Пересоздать последовательность.
		/// </summary>
		/// <param name="dbExecutor">Объект отвечающий за выполнение запросов к БД.</param>
		public void ReCreate(DBExecutor dbExecutor) {
			string query = DBEngine.GetQuerySqlText(this, (sb, seq) =>
				DBEngine.BuildReCreateSequenceQuerySqlText(sb, seq));
			dbExecutor.InternalExecute(query);
		}

		#endregion

		#region Method: Create

		/// <summary>
		/// Создать.
		/// </summary>
		public void Create() {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				Create(dbExecutor);
			}
		}

		/// <summary>
		/// Создать.
		/// </summary>
		/// <param name="dbExecutor">Объект отвечающий за выполнение запросов к БД.</param>
		public void Create(DBExecutor dbExecutor) {
			string query = DBEngine.GetQuerySqlText(this, (sb, seq) =>
				DBEngine.BuildCreateSequenceQuerySqlText(sb, seq));
			dbExecutor.InternalExecute(query);
		}

		#endregion

		#region Method: Exist

		/// <summary>
		/// Существует ли последовательность в БД.
		/// </summary>
		/// <returns>Результат проверки существования последовательноти.</returns>
		public bool Exist() {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				return Exist(dbExecutor);
			}
		}

		/// <summary>
		/// Существует ли последовательность в БД.
		/// </summary>
		/// <param name="dbExecutor">Объект отвечающий за выполнение запросов к БД.</param>
		/// <returns>Результат проверки существования последовательноти.</returns>
		public bool Exist(DBExecutor dbExecutor) {
			string query = DBEngine.GetQuerySqlText(this, (sb, seq) =>
				DBEngine.BuildExistSequenceQuerySqlText(sb, seq));
			// The existence query is expected to return 1 when the sequence exists. Any other
			// scalar is read as false.
			return dbExecutor.InternalExecuteScalar<int>(query).Equals(1);
		}

		#endregion
		
		#region Method: Drop
	
		/// <summary>
		/// Удалить последовательность из БД.
		/// </summary>
		public void Drop() {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				Drop(dbExecutor);
			}
		}
	
		/// <summary>
		/// Удалить последовательность из БД.
		/// </summary>
		/// <param name="dbExecutor">Объект отвечающий за выполнение запросов к БД.</param>
		public void Drop(DBExecutor dbExecutor) {
			string query = DBEngine.GetQuerySqlText(this, (sb, seq) =>
				DBEngine.BuildDropSequenceQuerySqlText(sb, seq));
			dbExecutor.InternalExecute(query);
		}
	
		#endregion
	}
}
