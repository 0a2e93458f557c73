namespace DorraVex.Common.Culture
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Gives the cultures of the application.
	/// </summary>
	public interface IAppCultureProvider : ICultureProvider
	{

		#region Methods: Public

		/// <summary>
		/// Returns all the cultures of the application.
		/// </summary>
		IEnumerable<AppCultureInfo> GetAllCultures();

		/// <summary>
		/// Returns the active cultures of the application.
		/// </summary>
		IEnumerable<AppCultureInfo> GetActiveCultures();

		/// <summary>
		/// Returns the identifier of the culture with the given name, or <see cref="Guid.Empty"/>.
		/// </summary>
		Guid GetCultureIdByName(string cultureName);

		#endregion

	}
}
