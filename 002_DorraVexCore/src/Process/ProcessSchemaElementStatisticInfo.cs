namespace DorraVex.Core.Process
{
	/// <summary>
	/// Represents information about process schema element execution statistics.
	/// Contains information about a schema element usage statistics within a process execution.
	/// </summary>
	public class ProcessSchemaElementStatisticInfo
	{

		/// <summary>
		/// Initializes instance of the <see cref="ProcessSchemaElementStatisticInfo"/> class.
		/// </summary>
		/// <param name="executeCount">
		/// Schema element execution statistics counter.
		/// </param>
		public ProcessSchemaElementStatisticInfo(int executeCount) {
			// Stores the counter as given; a negative or zero value is not checked.
			ExecuteCount = executeCount;
		}

		#region Properties: Public

		/// <summary>
		/// Schema element execution statistics counter.
		/// </summary>
		public int ExecuteCount { get; set; }
		
		#endregion

	}
}
