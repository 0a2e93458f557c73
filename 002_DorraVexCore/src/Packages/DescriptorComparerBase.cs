/*
 * Base comparer that judges items through their lock and user-modification flags. An item with
 * both flags set counts as protected. Content comparison is left to subclasses.
 */
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	internal abstract class DescriptorComparerBase : IDescriptorComparer
	{
		public abstract bool IsItemOrContentChanged(Descriptor sourceItem, Descriptor targetItem);

		private static bool IsProtected(Descriptor descriptor) {
			return descriptor.IsLocked && descriptor.IsModifiedByUser;
		}

		public bool IsItemNew(Descriptor sourceItem) {
			ValidateUtilities.CheckArgumentNull(sourceItem, nameof(sourceItem));
			// True for protected items and for items with neither flag set. An item with exactly
			// one of the two flags is not new.
			return IsProtected(sourceItem) || (!sourceItem.IsLocked && !sourceItem.IsModifiedByUser);
		}

		public bool IsItemChanged(Descriptor sourceItem, Descriptor targetItem) {
			ValidateUtilities.CheckArgumentNull(sourceItem, nameof(sourceItem));
			ValidateUtilities.CheckArgumentNull(targetItem, nameof(targetItem));
			// False when the source is unlocked but modified by the user, or when the target is
			// protected.
			return !((!sourceItem.IsLocked && sourceItem.IsModifiedByUser) || IsProtected(targetItem));
		}

		public bool IsItemDeleted(Descriptor targetItem) {
			ValidateUtilities.CheckArgumentNull(targetItem, nameof(targetItem));
			// Only protected targets are kept from deletion.
			return !IsProtected(targetItem);
		}
	}
}
