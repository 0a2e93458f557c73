/*
 * Reads an admin unit by id, returning success and the unit through an out parameter.
 */
namespace DorraVex.Core.SystemSettings.Readers
{
	using System;
	using DorraVex.Core.SystemSettings.Objects;

	internal interface ISysAdminUnitReader
	{
		bool TryGetValue(Guid adminUnitId, out SysAdminUnit value);
	}
}
