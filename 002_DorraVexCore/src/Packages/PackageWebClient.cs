namespace DorraVex.Core.Packages
{
	using System;
	using System.Net;

	/// <summary>
	/// Package web client.
	/// </summary>
	internal class PackageWebClient : IWebClient, IDisposable
	{
		#region Fields: Private

		/// <summary>
		/// Owned by this instance and released only through Dispose.
		/// </summary>
		private readonly WebClient _webClient;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="PackageWebClient"/> class.
		/// </summary>
		public PackageWebClient() {
			_webClient = new WebClient();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Downloads file.
		/// </summary>
		/// <param name="address">The URI.</param>
		/// <param name="fileName">File name.</param>
		public void DownloadFile(Uri address, string fileName) {
			_webClient.DownloadFile(address, fileName);
		}

		/// <summary>
		/// Disposing the wrapper disposes the inner WebClient, so the instance cannot download
		/// again afterwards.
		/// </summary>
		public void Dispose() {
			_webClient.Dispose();
		}

		#endregion

	}
} 
