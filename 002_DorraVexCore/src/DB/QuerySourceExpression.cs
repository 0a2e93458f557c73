using System;
using Microsoft.Extensions.DependencyInjection;
using DorraVex.Common;
using DorraVex.Core.DB.SqlQuerySecurity;

namespace DorraVex.Core.DB
{
	#region Class: QuerySourceExpression

	/// <summary>
	/// Класс, описывающий источник выборки колонок.
	/// </summary>
	public class QuerySourceExpression : IQueryExpression, ICloneable
	{

		#region Constructors: Public

		/// <exclude/>
		public QuerySourceExpression() {
		}

		/// <summary>
		/// Создает экземпляр класса <see cref="QuerySourceExpression" />  с параметрами <paramref name="schemaName" />.
		/// </summary>
		/// <param name="schemaName">Имя схемы данных.</param>
		public QuerySourceExpression(string schemaName) {
			// Constructors taking a schema name mark the source as a schema name source, and those
			// taking a select mark it as a subselect source.
			ExpressionType = QuerySourceExpressionType.SchemaName;
			SchemaName = schemaName;
		}

		/// <summary>
		/// Создает экземпляр класса <see cref="QuerySourceExpression" />  с параметрами <paramref name="schemaName" />,
		/// <paramref name="alias" />.
		/// </summary>
		/// <param name="schemaName">Имя схемы данных.</param>
		/// <param name="alias">Псевдоним схемы данных.</param>
		public QuerySourceExpression(string schemaName, string alias) {
			ExpressionType = QuerySourceExpressionType.SchemaName;
			SchemaName = schemaName;
			Alias = alias;
		}

		/// <summary>
		/// Создает экземпляр класса <see cref="QuerySourceExpression" />  с параметрами <paramref name="subSelect" />.
		/// </summary>
		/// <param name="subSelect">Подзапрос.</param>
		public QuerySourceExpression(Select subSelect) {
			ExpressionType = QuerySourceExpressionType.SubSelect;
			SubSelect = subSelect;
		}

		/// <summary>
		/// Создает экземпляр класса <see cref="QuerySourceExpression" />  с параметрами <paramref name="subSelect" />,
		/// <paramref name="alias" />.
		/// </summary>
		/// <param name="subSelect">Подзапрос.</param>
		/// <param name="alias">Псевдоним подзапроса.</param>
		public QuerySourceExpression(Select subSelect, string alias) {
			ExpressionType = QuerySourceExpressionType.SubSelect;
			SubSelect = subSelect;
			Alias = alias;
		}

		/// <summary>
		/// Создает экземпляр класса <see cref="QuerySourceExpression" />  с параметрами <paramref name="subSelectQuery" />.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		public QuerySourceExpression(Query subSelectQuery) {
			// A query that is not a Select is rejected with a cast error; a null query is accepted
			// and leaves SubSelect null while the type is still SubSelect.
			var subSelect = subSelectQuery as Select;
			if (subSelect == null && subSelectQuery != null) {
				throw new InvalidTypeCastException(subSelectQuery.GetType(), typeof(Select));
			}
			ExpressionType = QuerySourceExpressionType.SubSelect;
			SubSelect = subSelect;
		}

		/// <summary>
		/// Создает экземпляр класса <see cref="QuerySourceExpression" />  с параметрами <paramref name="subSelectQuery" />,
		/// <paramref name="alias" />.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <param name="alias">Псевдоним подзапроса.</param>
		public QuerySourceExpression(Query subSelectQuery, string alias)
			: this(subSelectQuery) {
			// The alias is set after the chained constructor, so it goes through the same
			// injection check as any other alias.
			Alias = alias;
		}

		/// <summary>
		/// Создает экземпляр класса <see cref="QuerySourceExpression" />  с параметрами <paramref name="source" />.
		/// </summary>
		/// <param name="source">Источник выборки колонок.</param>
		public QuerySourceExpression(QuerySourceExpression source) {
			// Copy constructor: hints and the subselect are copied into new objects, so changing
			// the copy does not change the source.
			ExpressionType = source.ExpressionType;
			Alias = source.Alias;
			SchemaName = source.SchemaName;
			// The hint collection is created only when the source has hints, so a copy without
			// hints does not allocate one.
			if (source.HasHints) {
				_hints = new HintCollection(source.Hints);
			}
			Select subSelect = source.SubSelect;
			if (subSelect != null) {
				SubSelect = new Select(subSelect);
			}
			SqlText = source.SqlText;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Тип источника.
		/// </summary>
		public QuerySourceExpressionType ExpressionType {
			get;
			set;
		}

		/// <summary>
		/// Псевдоним источника.
		/// </summary>
		public string Alias {
			get {
				return _alias;
			}
			set {
				// Every alias is checked for SQL injection before it is stored, because it ends up
				// in SQL text.
				SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
				_alias = value;
			}
		}

		/// <summary>
		/// Имя схемы данных.
		/// </summary>
		public string SchemaName {
			get {
				return _schemaName;
			}
			set {
				// The schema name is checked the same way, since it is also written into the SQL
				// text.
				SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
				_schemaName = value;
			}
		}

		/// <summary>
		/// Выборка.
		/// </summary>
		public Select SubSelect {
			get;
			set;
		}

		/// <summary>
		/// Текст SQL-команды.
		/// </summary>
		public string SqlText {
			get;
			set;
		}

		/// <summary>
		/// Коллекция hint-подсказок запросу.
		/// </summary>
		public HintCollection Hints {
			get {
				// The hint collection is created on first read; use HasHints to test for hints
				// without creating it.
				return (_hints ?? (_hints = new HintCollection()));
			}
		}

		/// <summary>
		/// Возвращает признак наличия hint-подсказок запроса.
		/// </summary>
		public bool HasHints {
			get {
				return ((_hints != null) && (_hints.Count > 0));
			}
		}

		#endregion

		#region Fields: Private

		private string _alias;
		private string _schemaName;
		private HintCollection _hints;

		#endregion

		#region Methods: Public

		public object Clone() {
			return new QuerySourceExpression(this);
		}

		#endregion

	}

	#endregion

}
