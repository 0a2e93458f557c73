using System.Runtime.Serialization;

namespace DorraVex.Core.ServiceModelContract
{

	#region Class: BaseResponse

	/// <summary>
	/// Base class of service responses.
	/// </summary>
	[DataContract]
	public class BaseResponse
	{

		#region Constructors: Public

		/// <summary>
		/// A response starts successful; derived responses may start otherwise.
		/// </summary>
		public BaseResponse() {
			Success = true;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Whether the request succeeded.
		/// </summary>
		[DataMember(Name = "success")]
		public bool Success { get; set; }

		#endregion

	}

	#endregion

}
