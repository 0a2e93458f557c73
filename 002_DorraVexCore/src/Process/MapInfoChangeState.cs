namespace DorraVex.Core.Process
{
	/// <summary>
	/// Enum for storing map info changed state.
	/// </summary>
	internal enum MapInfoChangeState
	{
		/// <summary>
		/// Unchanged means the map info matches its loaded state; Modified means it must be saved.
		/// </summary>
		Unchanged,
		Modified
	}
}
