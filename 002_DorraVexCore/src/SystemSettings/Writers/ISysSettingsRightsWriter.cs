namespace DorraVex.Core.SystemSettings.Writers
{
	using DorraVex.Core.SystemSettings.Objects;

	/// <summary>
	/// Writes and removes access rights of a system setting, limited to values the user is allowed
	/// to write. Each method reports success as a bool.
	/// </summary>
	internal interface ISysSettingsRightsWriter
	{

		/// <summary>
		/// Устанавливает права системной настройки, для значений, у которых пользователь обладает доступом на запись
		/// </summary>
		/// <param name="settings">Системная настройка</param>
		bool TrySetValue(ISysSettings settings, ISysSettingsRights settingsRights);

		/// <summary>
		/// Удаляет права системной настройки, для значений, у которых пользователь обладает доступом на запись
		/// </summary>
		/// <param name="settings">Системная настройка</param>
		bool TryRemoveValue(ISysSettings settings);

		/// <summary>
		/// Returns true when the setting's stored rights were brought up to date.
		/// </summary>
		bool TryActualizeValues(ISysSettings settings);
	}
}
