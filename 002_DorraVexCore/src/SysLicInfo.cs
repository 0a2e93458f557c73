/*
 * Serializable record of a license package's name, counts and type.
 */
using System;
using DorraVex.Core.Configuration;

namespace DorraVex.Core
{
	[Serializable]
	internal class SysLicInfo
	{
		internal Guid SysLicPackageId { get; set; }
		
		internal string Name { get; set; }
		
		internal int Count { get; set; }
		
		internal int UsedLicenses { get; set; }

		internal SysLicType LicType { get; set; }

		/// <summary>
		/// Spaces and hyphens become underscores: "Sales Pro-X" gives "Sales_Pro_X".
		/// </summary>
		public string GetCleanItemName() {
			return Name.Replace(' ', '_').Replace('-', '_');
		}
	}
}
