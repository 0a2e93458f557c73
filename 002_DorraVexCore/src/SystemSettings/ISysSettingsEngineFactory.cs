/*
 * Creates a settings engine for a user connection, with a flag that marks whether the user is a
 * system user.
 */
namespace DorraVex.Core.SystemSettings
{
	internal interface ISysSettingsEngineFactory
	{
		#region Methods: Public

		ISysSettingsEngine Create(UserConnection userConnection, bool isSystemUser);

		#endregion
	}
}
