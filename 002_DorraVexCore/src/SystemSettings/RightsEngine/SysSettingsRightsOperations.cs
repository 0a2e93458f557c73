namespace DorraVex.Core.SystemSettings.RightsEngine
{
	using System;

	/// <summary>
	/// Действия, на выполнение которых устанавливаются права
	/// </summary>
	[Flags]
	public enum SysSettingsRightsOperations
	{
		/// <summary>
		/// Нет прав
		/// </summary>
		None = 0,

		/// <summary>
		/// Чтение своего доп. значения системной
		/// </summary>
		ReadSelfHierarchyValue = 1 << 0,

		/// <summary>
		/// Чтение чужого доп. значения системной
		/// </summary>
		ReadOtherUserHierarchyValue = 1 << 1,

		/// <summary>
		/// Чтение
		/// </summary>
		ReadValue = ReadSelfHierarchyValue | ReadOtherUserHierarchyValue,

		/// <summary>
		/// Изменение своего доп. значения системной
		/// </summary>
		ChangeSelfValue = 1 << 5,

		/// <summary>
		/// Изменение чужого доп. значения системной
		/// </summary>
		ChangeOtherUserValue = 1 << 6,

		/// <summary>
		/// Добавление и изменение значения
		/// </summary>
		ChangeValue = ChangeSelfValue | ChangeOtherUserValue,

		/// <summary>
		/// Управление правами доступа к системной
		/// </summary>
		ManageSysSettingsRights = 1 << 10,

		/// <summary>
		/// Управление системной
		/// </summary>
		ManageSysSettings = 1 << 11,

		/// <summary>
		/// Все права
		/// </summary>
		ManageAll = ReadValue | ChangeValue | ManageSysSettingsRights | ManageSysSettings
	}
}
