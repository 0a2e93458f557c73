namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.ObjectModel;

	#region Class: ModifyQueryColumnValueCollection

	/// <summary>
	/// Коллекция значений колонок изменяемого источника запроса.
	/// </summary>
	public class ModifyQueryColumnValueCollection : Collection<ModifyQueryColumnValue>, ICloneable
	{

		#region Constructors: Public

		/// <summary>
		/// Создаёт пустую коллекцию значений колонок.
		/// </summary>
		public ModifyQueryColumnValueCollection() {
		}

		/// <summary>
		/// Создаёт копию коллекции значений колонок.
		/// </summary>
		/// <param name="source">Исходная коллекция.</param>
		public ModifyQueryColumnValueCollection(ModifyQueryColumnValueCollection source) {
			foreach (ModifyQueryColumnValue columnValue in source) {
				Add(new ModifyQueryColumnValue(columnValue));
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Добавляет значение колонки.
		/// </summary>
		/// <param name="sourceColumnAlias">Имя колонки.</param>
		/// <param name="valueExpression">Выражение значения.</param>
		/// <returns>Добавленное значение колонки.</returns>
		public ModifyQueryColumnValue Add(string sourceColumnAlias, QueryColumnExpression valueExpression) {
			var columnValue = new ModifyQueryColumnValue(sourceColumnAlias, valueExpression);
			Add(columnValue);
			return columnValue;
		}

		/// <summary>
		/// Добавляет значение колонки.
		/// </summary>
		/// <param name="sourceColumnAlias">Имя колонки.</param>
		/// <param name="expression">Выражение значения.</param>
		/// <returns>Добавленное значение колонки.</returns>
		public ModifyQueryColumnValue Add(string sourceColumnAlias, IQueryColumnExpressionConvertible expression) {
			return Add(sourceColumnAlias, expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Создаёт копию коллекции.
		/// </summary>
		/// <returns>Копия коллекции.</returns>
		public object Clone() {
			return new ModifyQueryColumnValueCollection(this);
		}

		#endregion

	}

	#endregion

}
