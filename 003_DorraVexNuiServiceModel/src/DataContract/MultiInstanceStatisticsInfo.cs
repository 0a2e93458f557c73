using System.Runtime.Serialization;

namespace DorraVex.Nui.ServiceModel.DataContract
{

	#region Class: MultiInstanceStatisticsInfo

	/// <summary>
	/// Iteration counts of a multi-instance process element.
	/// </summary>
	[DataContract]
	public class MultiInstanceStatisticsInfo
	{

		#region Properties: Public

		/// <summary>
		/// Number of completed iterations.
		/// </summary>
		[DataMember(Name = "completedCount")]
		public int CompletedCount { get; set; }

		/// <summary>
		/// Number of failed iterations.
		/// </summary>
		[DataMember(Name = "failedCount")]
		public int FailedCount { get; set; }

		#endregion

	}

	#endregion

}
