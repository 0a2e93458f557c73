/*
 * Looks up admin units by id through a SysAdminUnitReader built on the given settings data
 * provider. TryGetValue passes the call straight through, so the result and the out value are
 * exactly those of the reader.
 */
namespace DorraVex.Core.SystemSettings.Managers
{
	using DorraVex.Core.SystemSettings.DataProvider;
	using DorraVex.Core.SystemSettings.Objects;
	using DorraVex.Core.SystemSettings.Readers;
	using System;

	#region Class: SysAdminUnitManager

	internal class SysAdminUnitManager : ISysAdminUnitManager
	{
		#region Constructors: Internal

		internal SysAdminUnitManager(ISysSettingsDataProvider dataProvider) {
			AdminUnitReader = new SysAdminUnitReader(dataProvider);
		}

		#endregion

		#region Properties: Private

		private ISysAdminUnitReader AdminUnitReader {
			get;
		}

		#endregion

		#region Methods: Public

		public bool TryGetValue(Guid adminUnitId, out SysAdminUnit value) {
			return AdminUnitReader.TryGetValue(adminUnitId, out value);
		}

		#endregion
	}

	#endregion
}
