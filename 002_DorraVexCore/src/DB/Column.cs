namespace DorraVex.Core.DB
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Security;
	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Класс, представляющий выражения колонок.
	/// Содержит методы, упрощающие создание выражений колонок.
	/// </summary>
	public static class Column
	{

		/// <summary>
		/// Builds raw SQL text with no check; SqlText below is the public entry that applies the
		/// deny setting first.
		/// </summary>
		internal static QueryColumnExpression InternalSqlText(string value) {
			return new QueryColumnExpression {
				ExpressionType = QueryColumnExpressionType.SqlText,
				InternalSqlText = value
			};
		}

		/// <summary>
		/// Создает новое выражение колонки, представляющее колонку таблицы
		/// из источника запроса, указанного как источник по умолчанию.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки в источнике запроса.</param>
		public static QueryColumnExpression SourceColumn(string sourceColumnAlias) {
			return new QueryColumnExpression(sourceColumnAlias);
		}

		/// <summary>
		/// Создает новое выражение колонки, представляющее колонку таблицы
		/// из указанного источника запроса.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним источника запроса.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки источника запроса.</param>
		public static QueryColumnExpression SourceColumn(string sourceAlias, string sourceColumnAlias) {
			return new QueryColumnExpression(sourceAlias, sourceColumnAlias);
		}

		/// <summary>
		/// Создает новое выражение колонки, представляющее всех колонки
		/// из источника запроса, указанного как источник по умолчанию.
		/// С помощью этого выражения создается SQL-выражение "*".
		/// </summary>
		public static QueryColumnExpression Asterisk() {
			return new QueryColumnExpression { ExpressionType = QueryColumnExpressionType.Asterisk };
		}

		/// <summary>
		/// Создает новое выражение колонки, представляющее всех колонки
		/// из указанного источника запроса. С помощью этого выражения
		/// создается SQL-выражение "table.*".
		/// </summary>
		/// <param name="sourceAlias">Псевдоним источника запроса.</param>
		public static QueryColumnExpression Asterisk(string sourceAlias) {
			return new QueryColumnExpression { 
				ExpressionType = QueryColumnExpressionType.Asterisk, 
				SourceAlias = sourceAlias 
			};
		}

		/// <summary>
		/// Создает новое выражение колонки, представляющее константу.
		/// </summary>
		/// <param name="value">Значение константы.</param>
		public static QueryColumnExpression Const(object value) {
			// When the feature setting is on, a non-null constant becomes a query parameter
			// instead of literal text; null always stays a Const expression.
			if(GlobalAppSettings.FeatureReplaceQueryColumnConstsWithParameters && value != null) {
				return Parameter(value);
			}
			return new QueryColumnExpression { 
				ExpressionType = QueryColumnExpressionType.Const,
				ConstValue = value 
			};
		}

		/// <summary>
		/// Создает выражение параметра запроса.
		/// </summary>
		public static QueryColumnExpression Parameter(object value) {
			return new QueryColumnExpression(new QueryParameter(value));
		}

		/// <summary>
		/// Создает выражение параметра запроса.
		/// </summary>
		public static QueryColumnExpression Parameter(object value, string name, ParameterDirection direction) {
			// Name and direction are set after construction, overriding whatever the value
			// constructor chose.
			return new QueryColumnExpression(new QueryParameter(value) { Name = name, Direction = direction });
		}

		/// <summary>
		/// Создает выражение параметра запроса.
		/// </summary>
		public static QueryColumnExpression Parameter(System.IO.Stream streamValue) {
			// The cast to object makes the stream use the general value constructor.
			return new QueryColumnExpression(new QueryParameter((object)streamValue));
		}

		/// <summary>
		/// Создает выражение параметра запроса.
		/// </summary>
		public static QueryColumnExpression Parameter(object value, DataValueType parameterType) {
			return new QueryColumnExpression(new QueryParameter(value) { ValueType = parameterType });
		}

		/// <summary>
		/// Создает выражение параметра запроса.
		/// </summary>
		public static QueryColumnExpression Parameter(object value, string parameterTypeName) {
			// The type is given by name and resolved from that name later, not here.
			return new QueryColumnExpression(new QueryParameter(value) { ValueTypeName = parameterTypeName });
		}

		/// <summary>
		/// Создает коллекцию выражений параметров запроса.
		/// </summary>
		public static QueryColumnExpressionCollection Parameters<T>(IEnumerable<T> values) {
			var result = new QueryColumnExpressionCollection();
			// One parameter per element, in enumeration order; an empty sequence gives an empty
			// collection.
			foreach (T value in values) {
				result.Add(new QueryParameter(value));
			}
			return result;
		}

		/// <summary>
		/// Создает коллекцию выражений параметров запроса.
		/// </summary>
		public static QueryColumnExpressionCollection Parameters(params object[] values) {
			var result = new QueryColumnExpressionCollection();
			foreach (object value in values) {
				result.Add(new QueryParameter(value));
			}
			return result;
		}

		/// <summary>
		/// Создает выражение подзапроса запроса.
		/// </summary>
		public static QueryColumnExpression SubSelect(Select select) {
			return new QueryColumnExpression(select);
		}

		/// <summary>
		/// Создает выражение подзапроса запроса.
		/// </summary>
		public static QueryColumnExpression SubSelect(Query selectQuery) {
			return new QueryColumnExpression(selectQuery);
		}

		[Obsolete("This method is obsolete. Use another QueryColumnExpression instead.")]
		public static QueryColumnExpression SqlText(string value) {
			// With the deny setting on, the call throws SecurityException and no expression is
			// created.
			if (GlobalAppSettings.DenySqlTextApiUsage) {
				throw new SecurityException(string.Format((string)new LocalizableString("DorraVex.Core", "SecurityException.UsageIsDenied"), "Column.SqlText()"));
			}
			return InternalSqlText(value);
		}

	}

}
