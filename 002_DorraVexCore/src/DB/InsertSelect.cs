namespace DorraVex.Core.DB
{
	using System.Text;
	using DorraVex.Common;

	#region Class: InsertSelect

	/// <summary>
	/// Запрос вставки записей, выбранных запросом-селектом (INSERT INTO ... SELECT).
	/// </summary>
	public class InsertSelect : BaseInsert, IDBCommand
	{

		#region Fields: Private

		private ModifyQueryColumnCollection _columns;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создаёт запрос вставки с выборкой.
		/// </summary>
		/// <param name="userConnection">Пользовательское подключение.</param>
		public InsertSelect(UserConnection userConnection) : base(userConnection) {
		}

		/// <summary>
		/// Создаёт копию запроса вставки с выборкой.
		/// </summary>
		/// <param name="source">Исходный запрос.</param>
		public InsertSelect(InsertSelect source) : base(source) {
			if (source._columns != null) {
				_columns = new ModifyQueryColumnCollection(source._columns);
			}
			if (source.Select != null) {
				Select = new Select(source.Select);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Колонки, в которые вставляются значения, в порядке колонок выборки.
		/// </summary>
		public ModifyQueryColumnCollection Columns {
			get { return _columns ?? (_columns = new ModifyQueryColumnCollection()); }
		}

		/// <summary>
		/// Запрос-селект, строки которого вставляются.
		/// </summary>
		public Select Select { get; private set; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Задаёт таблицу вставки.
		/// </summary>
		/// <param name="schemaName">Имя схемы.</param>
		/// <returns>Текущий запрос.</returns>
		public InsertSelect Into(string schemaName) {
			Source = new ModifyQuerySource(schemaName);
			return this;
		}

		/// <summary>
		/// Добавляет колонку вставки.
		/// </summary>
		/// <param name="sourceColumnAlias">Имя колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public InsertSelect Set(string sourceColumnAlias) {
			Columns.Add(sourceColumnAlias);
			return this;
		}

		/// <summary>
		/// Добавляет колонки вставки.
		/// </summary>
		/// <param name="sourceColumnAliases">Имена колонок.</param>
		/// <returns>Текущий запрос.</returns>
		public InsertSelect Set(params string[] sourceColumnAliases) {
			foreach (string sourceColumnAlias in sourceColumnAliases) {
				Columns.Add(sourceColumnAlias);
			}
			return this;
		}

		/// <summary>
		/// Задаёт запрос-селект вставляемых строк.
		/// </summary>
		/// <param name="select">Запрос-селект.</param>
		/// <returns>Текущий запрос.</returns>
		public InsertSelect FromSelect(Select select) {
			Select = select;
			return this;
		}

		/// <summary>
		/// Задаёт запрос-селект вставляемых строк. Принимается только запрос-селект.
		/// </summary>
		/// <param name="selectQuery">Запрос-селект.</param>
		/// <returns>Текущий запрос.</returns>
		public InsertSelect FromSelect(Query selectQuery) {
			var select = selectQuery as Select;
			if (select == null && selectQuery != null) {
				throw new InvalidTypeCastException(selectQuery.GetType(), typeof(Select));
			}
			return FromSelect(select);
		}

		/// <summary>
		/// Возвращает параметры запроса-селекта.
		/// </summary>
		/// <returns>Используемые параметры.</returns>
		public override QueryParameterCollection GetUsingParameters() {
			QueryParameterCollection parameters = base.GetUsingParameters();
			if (Select != null) {
				parameters.AddRangeIfNotExists(Select.GetUsingParameters());
			}
			return parameters;
		}

		/// <summary>
		/// Возвращает текст SQL запроса.
		/// </summary>
		/// <returns>Текст SQL.</returns>
		public override string GetSqlText() {
			InitializeParameters();
			return DBEngine.GetQuerySqlText(this);
		}

		/// <summary>
		/// Строит текст SQL запроса.
		/// </summary>
		/// <param name="sb">Построитель текста.</param>
		public override void BuildSqlText(StringBuilder sb) {
			InitializeParameters();
			DBEngine.BuildQuerySqlText(sb, this);
		}

		/// <summary>
		/// Создаёт копию запроса.
		/// </summary>
		/// <returns>Копия запроса.</returns>
		public override object Clone() {
			return new InsertSelect(this);
		}

		#endregion

	}

	#endregion

}
