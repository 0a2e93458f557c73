namespace DorraVex.Core
{
	/// <summary>
	/// Provides information about the direction of events.
	/// </summary>
	public enum MessageDirection
	{
		/// <summary>
		/// Subscribe is for receiving events and Publish for sending them.
		/// </summary>
		Subscribe,
		Publish
	}
}
