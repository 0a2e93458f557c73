namespace DorraVex.Core.DB
{

	#region Interface: IQueryColumnExpressionConvertible

	/// <summary>
	/// Объект, который можно представить выражением колонки запроса.
	/// </summary>
	public interface IQueryColumnExpressionConvertible
	{

		/// <summary>
		/// Возвращает выражение колонки запроса.
		/// </summary>
		/// <returns>Выражение колонки запроса.</returns>
		QueryColumnExpression GetQueryColumnExpression();

	}

	#endregion

}
