namespace DorraVex.Core.DB
{
	using System;

	#region Class: ModifyQueryColumnValue

	/// <summary>
	/// Значение колонки изменяемого источника запроса.
	/// </summary>
	public class ModifyQueryColumnValue : ModifyQueryColumn
	{

		#region Constructors: Public

		/// <summary>
		/// Создаёт значение колонки.
		/// </summary>
		/// <param name="sourceColumnAlias">Имя колонки.</param>
		/// <param name="valueExpression">Выражение значения.</param>
		public ModifyQueryColumnValue(string sourceColumnAlias, QueryColumnExpression valueExpression)
				: base(sourceColumnAlias) {
			ValueExpression = valueExpression;
		}

		/// <summary>
		/// Создаёт копию значения колонки.
		/// </summary>
		/// <param name="source">Исходное значение колонки.</param>
		public ModifyQueryColumnValue(ModifyQueryColumnValue source) : base(source) {
			if (source.ValueExpression != null) {
				ValueExpression = new QueryColumnExpression(source.ValueExpression);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Выражение значения колонки.
		/// </summary>
		public QueryColumnExpression ValueExpression { get; set; }

		#endregion

	}

	#endregion

}
