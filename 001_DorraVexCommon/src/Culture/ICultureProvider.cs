namespace DorraVex.Common.Culture
{
	using System;
	using System.Globalization;

	/// <summary>
	/// Gives the current and the primary culture of the application.
	/// </summary>
	public interface ICultureProvider
	{

		#region Methods: Public

		/// <summary>
		/// Returns the culture of the resources on the current thread.
		/// </summary>
		CultureInfo GetCurrentCulture();

		/// <summary>
		/// Returns the primary culture of the application.
		/// </summary>
		CultureInfo GetDefaultCulture();

		/// <summary>
		/// Returns the identifier of the primary culture of the application.
		/// </summary>
		Guid GetDefaultCultureId();

		#endregion

	}
}
