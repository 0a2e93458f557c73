/*
 * Looks up an admin unit by id in the data provider's AdminUnits store. On a miss it asks the
 * store to reload that id, and only if the reload reports success does it try the lookup once
 * more.
 */
using System;
using DorraVex.Core.SystemSettings.DataProvider;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Readers
{
	/// <inheritdoc cref="ISysAdminUnitReader"/>
	internal class SysAdminUnitReader : ISysAdminUnitReader
	{
		private ISysSettingsDataProvider DataProvider { get; }

		internal SysAdminUnitReader(ISysSettingsDataProvider dataProvider)
		{
			DataProvider = dataProvider;
		}

		/// <inheritdoc cref="ISysAdminUnitReader.TryGetValue"/>
		public bool TryGetValue(Guid adminUnitId, out SysAdminUnit value)
		{
			bool isValueLoaded = DataProvider.AdminUnits.TryGet(adminUnitId, out value);

			if (!isValueLoaded && DataProvider.AdminUnits.TryReload(adminUnitId))
			{
				isValueLoaded = DataProvider.AdminUnits.TryGet(adminUnitId, out value);
			}

			return isValueLoaded;
		}
	}
}
