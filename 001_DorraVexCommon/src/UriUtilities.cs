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
		/// Whether the URI starts with the prefix URI, ignoring case; the prefix must end at a path segment
		/// boundary, so "http://host/repo" is a prefix of "http://host/repo/trunk" but not of
		/// "http://host/repository".
		/// </summary>
		public static bool StartsWith(this Uri uri, Uri prefix) {
			if (uri == null || prefix == null) {
				return false;
			}
			string uriString = uri.ToString().TrimEnd('/') + "/";
			string prefixString = prefix.ToString().TrimEnd('/') + "/";
			return uriString.StartsWith(prefixString, StringComparison.OrdinalIgnoreCase);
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
