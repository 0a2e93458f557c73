namespace DorraVex.Core.Configuration
{
	#region Enum: SysLicType

	/// <summary>
	/// Type of a licence, as in the SysLicType value list.
	/// </summary>
	public enum SysLicType
	{
		/// <summary>
		/// Named licence, given to one user.
		/// </summary>
		Personal = 0,

		/// <summary>
		/// Concurrent licence, taken by a user while logged in.
		/// </summary>
		Competitive = 1,

		/// <summary>
		/// Server licence, limited by a count of the package's conditions.
		/// </summary>
		Server = 2
	}

	#endregion

}
