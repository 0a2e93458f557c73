/*
 * Reads a setting's values through a DbSysSettingsValuesLoader on every call, instead of using the
 * data provider's stores. A null result from Load for the setting code is reported as not found.
 */
using DorraVex.Core.SystemSettings.DbLoaders;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Readers
{
	/// <inheritdoc cref="ISysSettingsValueReader"/>
	internal class DbSysSettingsValueReader : BaseSysSettingsValueReader
	{
		#region Properties: Private

		private IDbSysSettingsValuesLoader Loader { get; }

		#endregion

		#region Constructors: Internal

		internal DbSysSettingsValueReader(UserConnection userConnection) : base(userConnection)
		{
			Loader = new DbSysSettingsValuesLoader(userConnection);
		}

		#endregion

		#region Methods: Protected

		protected override bool TryGetAllValues(ISysSettings settings, out SysSettingsValues result)
		{
			result = Loader.Load(settings.Code);

			return result != null;
		}

		#endregion
	}
}
