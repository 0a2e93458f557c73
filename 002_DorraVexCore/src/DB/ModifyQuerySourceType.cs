namespace DorraVex.Core.DB
{

	#region Enum: ModifyQuerySourceType

	/// <summary>
	/// Тип изменяемого источника запроса.
	/// </summary>
	public enum ModifyQuerySourceType
	{
		/// <summary>
		/// Обычная таблица.
		/// </summary>
		RegularTable,

		/// <summary>
		/// Временная таблица.
		/// </summary>
		TemporaryTable
	}

	#endregion

}
