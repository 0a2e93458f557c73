namespace DorraVex.Core.Configuration
{
	#region Enum: StoringObjectState

	/// <summary>
	/// Storage state of an object.
	/// </summary>
	public enum StoringObjectState
	{
		/// <summary>
		/// Not changed.
		/// </summary>
		NotChanged,

		/// <summary>
		/// Not changed; the other name of NotChanged.
		/// </summary>
		UnChanged = NotChanged,

		/// <summary>
		/// New.
		/// </summary>
		New,

		/// <summary>
		/// Changed.
		/// </summary>
		Changed,

		/// <summary>
		/// Deleted.
		/// </summary>
		Deleted
	}

	#endregion

}
