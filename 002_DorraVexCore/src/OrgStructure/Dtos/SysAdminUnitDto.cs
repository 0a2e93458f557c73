/*
 * Carries one admin unit's id, name, parent role id, unit type and connection type.
 */
namespace DorraVex.Core.OrgStructure.Dtos
{
	using System;
	using DorraVex.Core.DB;

	internal class SysAdminUnitDto
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public Guid ParentRoleId { get; set; }

		public SysAdminUnitType SysAdminUnitType { get; set; }

		public UserType ConnectionType { get; set; }
	}
}
