/*
 * Event data for a failed source control lock on an item. It carries the error text and,
 * optionally, the name of the lock holder, all fixed at construction.
 */
using System;

namespace DorraVex.Core.Packages
{
	public class SourceControlLockErrorEventArgs : EventArgs
	{
		public SourceControlLockErrorEventArgs(string itemName, string errorMessage, string lockedByName = null) {
			ItemName = itemName;
			ErrorMessage = errorMessage;
			LockedByName = lockedByName;
		}

		public string ItemName { get; private set; }
		public string LockedByName { get; private set; }
		public string ErrorMessage { get; private set; }
	}
}
