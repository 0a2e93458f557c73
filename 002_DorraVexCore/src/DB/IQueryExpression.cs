namespace DorraVex.Core.DB
{

	#region Interface: IQueryExpression

	/// <summary>
	/// Выражение запроса, которому можно задать псевдоним.
	/// </summary>
	public interface IQueryExpression
	{

		/// <summary>
		/// Псевдоним выражения.
		/// </summary>
		string Alias { get; set; }

	}

	#endregion

}
