namespace DorraVex.Core
{
	using System.Net;

	#region Class: HttpWebRequestFactory

	/// <summary>
	/// Creates web requests through <see cref="WebRequest"/>.
	/// </summary>
	public class HttpWebRequestFactory : IHttpWebRequestFactory
	{

		#region Methods: Public

		/// <inheritdoc />
		public HttpWebRequest Create(string requestUriString) {
			return (HttpWebRequest)WebRequest.Create(requestUriString);
		}

		#endregion

	}

	#endregion

}
