namespace DorraVex.Core.Compilation
{

	#region Enum: JobObjectInfoClass

	/// <summary>
	/// Information classes of a Windows job object.
	/// </summary>
	internal enum JobObjectInfoClass
	{
		/// <summary>
		/// Extended limit information.
		/// </summary>
		JobObjectExtendedLimitInformation = 9
	}

	#endregion

}
