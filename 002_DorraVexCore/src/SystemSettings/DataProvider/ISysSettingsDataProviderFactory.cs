/*
 * Factory that creates a data provider for a user connection and accepts a configuration object.
 */
namespace DorraVex.Core.SystemSettings.DataProvider
{
	internal interface ISysSettingsDataProviderFactory
	{
		ISysSettingsDataProvider Create(UserConnection userConnection);

		void Configure(SysSettingsDataProviderFactoryConfig config);
	}
}
