/*
 * Holds one SysPackageHierarchy row: its Id, base package, optional depended-on package and level.
 */
namespace DorraVex.Core.PackageHierarchy.Dtos
{
	using System;

	internal class SysPackageHierarchyDto
	{
		public Guid Id { get; set; }
		public Guid BaseSysPackageId { get; set; }
		public Guid? DependOnPackageId { get; set; }
		public int Level { get; set; }
	}
}
