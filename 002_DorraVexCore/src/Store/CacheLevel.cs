namespace DorraVex.Core.Store
{
	/// <summary>
	/// Cache level.
	/// </summary>
	public enum CacheLevel
	{
		/// <summary>
		/// Session level.
		/// </summary>
		Session = 0,

		/// <summary>
		/// Workspace level.
		/// </summary>
		Workspace = 1,

		/// <summary>
		/// Application level.
		/// </summary>
		Application = 2
	}
}
