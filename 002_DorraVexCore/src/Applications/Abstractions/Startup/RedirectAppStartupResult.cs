namespace DorraVex.Core.Applications.Abstractions.Startup
{
	/// <summary>
	/// <see cref="IAppStartupResult"/> that redirects.
	/// </summary>
	internal class RedirectAppStartupResult : IAppStartupResult
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="RedirectAppStartupResult"/> class.
		/// </summary>
		/// <param name="redirectUrl">Redirect URL.</param>
		public RedirectAppStartupResult(string redirectUrl) {
			// The URL is stored without any check and cannot change after construction.
			RedirectUrl = redirectUrl;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the redirect URL.
		/// </summary>
		/// <value>Redirect URL.</value>
		public string RedirectUrl {
			get;
		}
		#endregion

	}
}
