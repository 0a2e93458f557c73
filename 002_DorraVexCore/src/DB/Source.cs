namespace DorraVex.Core.DB {

	#region Class: Source

	/// <summary>
	/// Статический класс для доступа к компонентам управления источниками данных.
	/// </summary>
	public static class Source {

		#region Methods: Public

		/// <summary>
		/// Создает выражение источника данных на основе неинтерпретируемой
		/// инструкции SQL.
		/// </summary>
		/// <param name="value">Инструкция SQL.</param>
		/// <returns>Возвращает выражение источника данных <paramref name="value"/>.</returns>
		public static QuerySourceExpression SqlText(string value) {
			// The SQL text is stored as given, with no parsing or escaping, and is marked SqlText
			// so it is emitted verbatim.
			return new QuerySourceExpression {
				SqlText = value,
				ExpressionType = QuerySourceExpressionType.SqlText
			};
		}

		#endregion

	}

	#endregion

}
