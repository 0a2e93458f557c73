/*
 * Links a user id to a role id as plain data.
 */
namespace DorraVex.Core.OrgStructure.Dtos
{
	using System;

	internal class SysUserInRoleDto
	{
		public Guid SysUserId { get; set; }

		public Guid SysRoleId { get; set; }
	}
}
