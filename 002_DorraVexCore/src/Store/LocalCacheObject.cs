/*
 * Wraps any object with a SyncDate set to the UTC creation time; Source cannot be changed after
 * construction.
 */
namespace DorraVex.Core.Store
{
	using System;

	/// <summary>
	/// Represents local cache wrapper.
	/// </summary>
	internal class LocalCacheObject
	{

		#region Properties: Internal

		public DateTime SyncDate { get; set; }

		public object Source { get; private set; }

		#endregion

		#region Constructors: Internal

		public LocalCacheObject(object source) {
			Source = source;
			SyncDate = DateTime.UtcNow;
		}

		#endregion
	}
}
