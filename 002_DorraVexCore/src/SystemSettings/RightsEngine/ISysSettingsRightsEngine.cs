namespace DorraVex.Core.SystemSettings.RightsEngine
{
	using System;
	using DorraVex.Core.SystemSettings.Objects;

	/// <summary>
	/// Decides and maintains who may read, change or manage a system setting. Operations are flag
	/// combinations of SysSettingsRightsOperations, so a composite such as ReadValue (1 | 2 = 3)
	/// covers both own and other users' values.
	/// </summary>
	internal interface ISysSettingsRightsEngine
	{

		/// <summary>
		/// Отображает права на действие с системной настройкой. В некоторых случаях, определяется без запроса к БД
		/// </summary>
		/// <param name="operation">Операция выполнения действия</param>
		/// <returns>Возможность выполнения действия</returns>
		bool CanExecuteOperation(SysSettingsRightsOperations operation);

		/// <summary>
		/// Отображает права на действие с системной настройкой.
		/// </summary>
		/// <param name="settingsCode">Код системной настройки</param>
		/// <param name="operation">Операция выполнения действия</param>
		/// <returns>Возможность выполнения действия</returns>
		bool CanExecuteOperation(string settingsCode, SysSettingsRightsOperations operation);

		/// <summary>
		/// Отображает права на действие с системной настройкой с текущим контактом и рабочим местом.
		/// </summary>
		/// <param name="settingsCode">Код системной настройки</param>
		/// <param name="adminUnitId">Id контакта или рабочего места</param>
		/// <param name="operation">Операция выполнения действия</param>
		bool CanExecuteOperation(string settingsCode, Guid adminUnitId, SysSettingsRightsOperations operation);

		/// <summary>
		/// Возвращает права доступа к настройке
		/// </summary>
		/// <param name="code">Код системной настройки</param>
		/// <returns>Права к системной настройке</returns>
		ISysSettingsRights GetSysSettingsRights(string code);

		/// <summary>
		/// Добавляет права к системной настройке
		/// </summary>
		/// <param name="settingsCode">Код системной настройки</param>
		/// <param name="sysSettingsRights">Права к системной настройке</param>
		bool SetSysSettingsRights(string settingsCode, ISysSettingsRights sysSettingsRights);

		/// <summary>
		/// Актулизирует права системной настройки на основании предоставленного кода системной настройки
		/// </summary>
		/// <param name="sysSettingsCode">Код системной настройки</param>
		/// <returns>True, если права актуализированы, иначе - false</returns>
		bool ActualizeRights(string sysSettingsCode);
	}
}
