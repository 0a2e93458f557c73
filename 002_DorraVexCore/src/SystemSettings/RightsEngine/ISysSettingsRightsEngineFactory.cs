namespace DorraVex.Core.SystemSettings.RightsEngine
{
	/// <summary>
	/// Builds a rights engine for one user connection; isSystemUser marks the operation as
	/// performed on behalf of the system user rather than the connection's own user.
	/// </summary>
	internal interface ISysSettingsRightsEngineFactory
	{

		/// <summary>
		/// Создает экземпляр <see cref="ISysSettingsRightsEngine" /> на основе параметров подключения пользователя
		/// </summary>
		/// <param name="userConnection">Параметры подключения пользователя</param>
		/// <param name="isSystemUser">Признак выполнения операции от имени системного пользователя</param>
		ISysSettingsRightsEngine Create(UserConnection userConnection, bool isSystemUser);
	}
}
