/*
 * Answers an iterations count query, carrying the original request alongside the count.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	class GetIterationsCountResponse
	{
		#region Properties: Public

		public GetIterationsCountRequest Request {
			get;
			set;
		}

		public int IterationsCount { get; set; }

		#endregion Properties: Public
	}
}
