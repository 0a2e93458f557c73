namespace DorraVex.Common.Culture
{
	using System;
	using System.Globalization;

	/// <summary>
	/// Culture of the application, as its record holds it.
	/// </summary>
	[Serializable]
	public class AppCultureInfo
	{

		#region Constructors: Public

		public AppCultureInfo(CultureInfo cultureInfo) {
			ValidateUtilities.CheckArgumentNull(cultureInfo, "cultureInfo");
			CultureInfo = cultureInfo;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the culture's record.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Whether the culture is active in the application.
		/// </summary>
		public bool Active { get; set; }

		/// <summary>
		/// The culture.
		/// </summary>
		public CultureInfo CultureInfo { get; }

		#endregion

	}
}
