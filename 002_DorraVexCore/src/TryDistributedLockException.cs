namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;

	/// <summary>
	/// Attempting to block exceeds the expected execution limit.
	/// </summary>
	[Serializable]
	public class TryDistributedLockException : Exception
	{
		#region Constructors: Public

		/// <summary>
		/// The message comes from the localized resource, so it is the same for every key.
		/// </summary>
		public TryDistributedLockException() : base(new LocalizableString("DorraVex.Core", "DistributedLock.Exception.TryLock")) {
		}
		
		public TryDistributedLockException(string key) : this() {
			Key = key;
		}

		#endregion

		#region Properties : Public

		/// <summary>
		/// Name of record, which block will be released.
		/// </summary>
		public string Key {
            get {
                // Key is stored in Data instead of a field, so it travels with the exception data.
                // It reads as null when no key was given.
                return (string)Data[nameof(Key)];
            }
            private set {
                Data[nameof(Key)] = value;
            }
        }

		#endregion
	}
}
