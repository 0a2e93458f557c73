namespace DorraVex.Core.Process
{
	/// <summary>
	/// Enum for storing parameters changed state.
	/// </summary>
	internal enum ParameterChangeState
	{
		/// <summary>
		/// NotLoaded means the value has not been read yet; Created means it is new and not yet
		/// stored.
		/// </summary>
		Unknown,
		NotLoaded,
		Loaded,
		Created,
		Modified
	}
}
