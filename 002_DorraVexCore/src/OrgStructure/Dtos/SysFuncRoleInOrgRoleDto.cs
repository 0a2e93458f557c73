/*
 * Links an org role id to a func role id as plain data.
 */
namespace DorraVex.Core.OrgStructure.Dtos
{
	using System;

	internal class SysFuncRoleInOrgRoleDto
	{
		public Guid OrgRoleId { get; set; }

		public Guid FuncRoleId { get; set; }
	}
}
