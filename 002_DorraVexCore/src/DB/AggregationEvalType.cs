namespace DorraVex.Core.DB
{

	#region Enum: AggregationEvalType

	/// <summary>
	/// Способ вычисления агрегации.
	/// </summary>
	public enum AggregationEvalType
	{
		/// <summary>
		/// Не указан.
		/// </summary>
		None,

		/// <summary>
		/// По всем значениям.
		/// </summary>
		All,

		/// <summary>
		/// По уникальным значениям.
		/// </summary>
		Distinct
	}

	#endregion

}
