/*
 * Signals an org structure change, either with the ids of the changed admin units or, through the
 * shared ChangesUnknown instance, with ChangedGroupIds left null.
 */
namespace DorraVex.Core.OrgStructure
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common.Messaging;

	public class OrgStructureChangedEvent : INotification
	{
		public static OrgStructureChangedEvent ChangesUnknown { get; } =
			new OrgStructureChangedEvent();

		public IList<Guid> ChangedGroupIds { get; private set; }

		public static OrgStructureChangedEvent AdminUnitsChanged(
				IEnumerable<Guid> adminUnitIds) {
			return new OrgStructureChangedEvent {
				ChangedGroupIds = adminUnitIds.ToList(),
			};
		}
	}
}
