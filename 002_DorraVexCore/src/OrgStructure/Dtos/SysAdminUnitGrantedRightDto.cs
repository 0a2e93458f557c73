/*
 * Pairs a grantor admin unit id with a grantee admin unit id.
 */
namespace DorraVex.Core.OrgStructure.Dtos
{
	using System;

	internal class SysAdminUnitGrantedRightDto
	{
		public Guid GrantorSysAdminUnitId { get; set; }

		public Guid GranteeSysAdminUnitId { get; set; }
	}
}
