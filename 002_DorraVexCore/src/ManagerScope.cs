namespace DorraVex.Core
{
	/// <summary>
	/// Provides information about the scope of the launch manager.
	/// </summary>
	public enum ManagerScope
	{
		/// <summary>
		/// Lowercase member names are part of the contract, so renaming them would change their
		/// string form.
		/// </summary>
		app,
		user
	}
}
