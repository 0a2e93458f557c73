namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Process data storage modes.
	/// </summary>
	[Flags]
	public enum ProcessDataStorageModes
	{
		/// <summary>
		/// No special modes.
		/// </summary>
		None = 0,

		/// <summary>
		/// Uses process parameter data optimization.
		/// </summary>
		UseProcessParameterDataOptimization = 1,

		/// <summary>
		/// Stores flow visitor in SysProcessData.
		/// </summary>
		StoreFlowVisitorInSysProcessData = 2
	}
}
