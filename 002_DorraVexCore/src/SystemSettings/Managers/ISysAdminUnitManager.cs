/*
 * Looks up an admin unit by id using the try pattern with an out value.
 */
namespace DorraVex.Core.SystemSettings.Managers
{
	using System;
	using DorraVex.Core.SystemSettings.Objects;

	internal interface ISysAdminUnitManager
	{
		#region Methods: Public

		bool TryGetValue(Guid adminUnitId, out SysAdminUnit value);

		#endregion
	}
}
