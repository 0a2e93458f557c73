namespace DorraVex.Core
{
	using System.Net;

	#region Interface: IHttpWebRequestFactory

	/// <summary>
	/// Creates web requests.
	/// </summary>
	public interface IHttpWebRequestFactory
	{

		#region Methods: Public

		/// <summary>
		/// Creates the request to the address given.
		/// </summary>
		/// <param name="requestUriString">Request address.</param>
		HttpWebRequest Create(string requestUriString);

		#endregion

	}

	#endregion

}
