namespace DorraVex.Common
{
	using System;

	#region Class: UriUtilities

	/// <summary>
	/// Methods that work with URIs.
	/// </summary>
	public static class UriUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Whether the URIs are equal, ignoring case.
		/// </summary>
		public static bool EqualsIgnoreCase(Uri uri, Uri otherUri) {
			if (uri == null || otherUri == null) {
				return uri == otherUri;
			}
			return string.Equals(uri.ToString(), otherUri.ToString(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns the URI with the segment appended to its path.
		/// </summary>
		public static Uri Append(this Uri uri, string segment) {
			ValidateUtilities.CheckArgumentNull(uri, "uri");
			if (string.IsNullOrEmpty(segment)) {
				return uri;
			}
			string uriString = uri.ToString();
			return new Uri(uriString.TrimEnd('/') + "/" + segment.TrimStart('/'), uri.IsAbsoluteUri
				? UriKind.Absolute
				: UriKind.Relative);
		}

		#endregion

	}

	#endregion

}
