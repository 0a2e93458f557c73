/*
 * Data contract that pairs a process's component set with its flow schema for startup.
 */
namespace DorraVex.Core.Process
{
	using System.Runtime.Serialization;
	
	/// <summary>
	/// Represents startup process data.
	/// </summary>
	[DataContract]
	internal class StartProcessData
	{
		[DataMember]
		public ProcessComponentSet ProcessComponentSet { get; set; }

		[DataMember]
		public FlowSchema FlowSchema { get; set; }
	}
}
