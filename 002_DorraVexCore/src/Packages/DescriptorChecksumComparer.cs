/*
 * Decides whether an item changed by comparing checksums case-insensitively. When both checksums
 * are empty, it compares modification times instead.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	internal sealed class DescriptorChecksumComparer : DescriptorComparerBase {

		public override bool IsItemOrContentChanged(Descriptor sourceItem, Descriptor targetItem) {
			ValidateUtilities.CheckArgumentNull(sourceItem, nameof(sourceItem));
			ValidateUtilities.CheckArgumentNull(targetItem, nameof(targetItem));
			string sourceItemChecksum = sourceItem.Checksum;
			string targetItemChecksum = targetItem.Checksum;
			// The time fallback applies only when both checksums are missing. If only one is
			// missing, the checksum comparison still decides.
			if (StringUtilities.IsNullOrEmpty(sourceItemChecksum) && StringUtilities.IsNullOrEmpty(targetItemChecksum)) {
				return !DateTime.Equals(targetItem.ModifiedOnUtc, sourceItem.ModifiedOnUtc);
			}
			return !StringUtilities.EqualsIgnoreCase(sourceItemChecksum, targetItemChecksum);
		}
	}
}
