namespace DorraVex.Core.DB
{
	using System;
	using System.Text;

	#region Class: QueryFunction

	/// <summary>
	/// Функция запроса.
	/// </summary>
	public abstract class QueryFunction : IQueryColumnExpressionConvertible, ICloneable
	{

		#region Methods: Protected

		/// <summary>
		/// Добавляет в коллекцию выражения-аргументы функции.
		/// </summary>
		/// <param name="collection">Коллекция выражений.</param>
		protected abstract void AddQueryColumnExpressions(QueryColumnExpressionCollection collection);

		#endregion

		#region Methods: Public

		/// <summary>
		/// Строит текст SQL функции.
		/// </summary>
		/// <param name="sb">Построитель текста.</param>
		/// <param name="dbEngine">Движок БД.</param>
		public abstract void BuildSqlText(StringBuilder sb, DBEngine dbEngine);

		/// <summary>
		/// Создаёт копию функции.
		/// </summary>
		/// <returns>Копия функции.</returns>
		public abstract object Clone();

		/// <summary>
		/// Добавляет используемые функцией параметры. Функция без аргументов параметров не имеет.
		/// </summary>
		/// <param name="resultParameters">Коллекция параметров.</param>
		public virtual void AddUsingParameters(QueryParameterCollection resultParameters) {
		}

		/// <summary>
		/// Возвращает выражения-аргументы функции.
		/// </summary>
		/// <returns>Коллекция выражений.</returns>
		public QueryColumnExpressionCollection GetQueryColumnExpressions() {
			var collection = new QueryColumnExpressionCollection();
			AddQueryColumnExpressions(collection);
			return collection;
		}

		/// <summary>
		/// Возвращает выражение колонки запроса с этой функцией.
		/// </summary>
		/// <returns>Выражение колонки запроса.</returns>
		public QueryColumnExpression GetQueryColumnExpression() {
			return new QueryColumnExpression(this);
		}

		#endregion

	}

	#endregion

}
