using System.Collections.Generic;

namespace DorraVex.Core.Process
{

	#region Interface: IProcessStartTimerScheduleSynchronizer

	/// <summary>
	/// Provides access to the process start timer schedule synchronizer.
	/// </summary>
	internal interface IStartTimerScheduleSynchronizer
	{

		#region Methods: Public

		/// <summary>
		/// Gets timer events info enumerable.
		/// </summary>
		/// <param name="schema">Process schema.</param>
		/// <returns>Timer events info enumerable.</returns>
		IEnumerable<TimerEventInfo> GetTimerEventsInfo(ISchemaManagerItem<ProcessSchema> schema);

		#endregion

	}

	#endregion

}
