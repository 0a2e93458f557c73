/*
 * Models an admin unit identified by a Guid with a display name, and an entry that ties such a
 * unit to a role source and an optional source unit id. The two comparers define equality for
 * hash-based collections: units by Id only, and role entries by unit Id, source and source unit
 * id.
 */
namespace DorraVex.Core.OrgStructure
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	internal class OrgStructureAdminUnit
	{
		public OrgStructureAdminUnit(Guid id) {
			Id = id;
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		public override string ToString() {
			return Name;
		}
	}

	internal class OrgStructureAdminUnitComparer: IEqualityComparer<OrgStructureAdminUnit>
	{

		public bool Equals(OrgStructureAdminUnit x, OrgStructureAdminUnit y) {
			// Names are ignored, and both arguments must be non-null.
			return x.Id==y.Id;
		}

		public int GetHashCode(OrgStructureAdminUnit obj) {
			return obj.Id.GetHashCode();
		}
	}

	internal class OrgStructureAdminUnitInRole
	{
		public OrgStructureAdminUnit UserRole { get; set; }

		public AdminUnitRoleSources Source { get; set; }

		public Guid? SourceAdminUnitId { get; set; }
	}

	internal class OrgStructureAdminUnitInRoleComparer: IEqualityComparer<OrgStructureAdminUnitInRole>
	{
		public bool Equals(OrgStructureAdminUnitInRole x, OrgStructureAdminUnitInRole y) {
			return x.UserRole.Id == y.UserRole.Id
				&& x.Source == y.Source
				&& x.SourceAdminUnitId == y.SourceAdminUnitId;
		}

		public int GetHashCode(OrgStructureAdminUnitInRole obj) {
			// Summing keeps equal entries on equal hashes, and a null SourceAdminUnitId adds 0.
			return obj.UserRole.Id.GetHashCode()
				   + obj.Source.GetHashCode()
				   + obj.SourceAdminUnitId.GetHashCode();
		}
	}
}
