namespace DorraVex.Core.DB
{

	#region Enum: SysAdminUnitType

	/// <summary>
	/// Тип элемента оргструктуры (значение колонки SysAdminUnitTypeValue).
	/// </summary>
	public enum SysAdminUnitType
	{
		/// <summary>
		/// Организация; корневая роль без родителя имеет этот тип.
		/// </summary>
		Organisation = 0,

		/// <summary>
		/// Подразделение.
		/// </summary>
		Department = 1,

		/// <summary>
		/// Руководители.
		/// </summary>
		Manager = 2,

		/// <summary>
		/// Команда.
		/// </summary>
		Team = 3,

		/// <summary>
		/// Пользователь.
		/// </summary>
		User = 4,

		/// <summary>
		/// Пользователь портала самообслуживания.
		/// </summary>
		SelfServicePortalUser = 5,

		/// <summary>
		/// Функциональная роль.
		/// </summary>
		FunctionalRole = 6
	}

	#endregion

}
