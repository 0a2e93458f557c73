namespace DorraVex.Core.SystemSettings.Writers
{
	using DorraVex.Core.SystemSettings.Objects;

	/// <summary>
	/// Writes and removes additional values of a system setting for an admin unit, that is, a
	/// contact or a workplace, limited to units the user may write for.
	/// </summary>
	internal interface ISysSettingsValueWriter
	{

		/// <summary>
		/// Устанавливает значение системной настройки, для пользователей, у которых имеется доступ на запись
		/// </summary>
		/// <param name="settings">Элемент системной настройки</param>
		/// <param name="adminUnit">Анминистративная единица (контакт или рабочее место), для которой устанавливается значение</param>
		/// <param name="value">Значение системной настройки</param>
		bool TrySetValue(ISysSettings settings, SysAdminUnit adminUnit, object value);

		/// <summary>
		/// Удаляет доп. значения системной настройки счет, для доступных для записи пользователей
		/// </summary>
		/// <param name="settings">Системная настройка</param>
		bool TryRemoveValues(ISysSettings settings);
		/// <summary>
		/// Returns true when the setting's stored values were brought up to date.
		/// </summary>
		bool TryActualizeValues(ISysSettings settings);
	}
}
