using System;
using System.Collections.Generic;
using System.Globalization;
using DorraVex.Common;

namespace DorraVex.Core
{
	/// <summary>
	/// Contains utilities to work with <see cref="CultureInfo"/>.
	/// </summary>
	public static class CultureUtilities
	{

		#region Methods : Public

		/// <summary>
		/// Returns context culture without priority sign.
		/// </summary>
		/// <param name="contextCulture">Context culture.</param>
		public static string GetCultureWithoutPriority(string contextCulture) {
			// Only the part before the first semicolon is kept, so "en-US;q=0.8" gives "en-US"; a
			// string without a semicolon comes back whole, and a null argument throws.
			return contextCulture.Split(';')[0];
		}

		/// <summary>
		/// Tries to return <see cref="CultureInfo"/> by specific culture which
		/// provided in argument. Returns null if culture is not found.
		/// </summary>
		/// <param name="culture">Specific culture.</param>
		public static CultureInfo TryCreateSpecificCulture(string culture) {
			CultureInfo creatingCulture;
			var cultureName = GetCultureWithoutPriority(culture);
			try {
				creatingCulture = CultureInfo.CreateSpecificCulture(cultureName);
			} catch (CultureNotFoundException) {
				return null;
			}
			// Culture creation can fall back to the invariant culture instead of throwing; that is
			// treated as not found unless the requested name was itself empty.
			if (creatingCulture.Equals(CultureInfo.InvariantCulture)
				&& cultureName != string.Empty) {
				return null;
			}
			return creatingCulture;
		}

		/// <summary>
		/// Selects <see cref="CultureInfo"/> depends on <paramref name="userLanguages"/> with priority
		/// considered, available in the database and <paramref name="defaultCulture"/>.
		/// </summary>
		/// <param name="userLanguages">User languages. They considered priority due to order</param>
		/// <param name="defaultCulture">Default culture.</param>
		public static CultureInfo GetPriorityContextCulture(string[] userLanguages,
				CultureInfo defaultCulture) {
			// Browser languages are tried first in their given order, then the configured default
			// UI culture as a last candidate before defaultCulture.
			var cultures = new List<string>();
			if (userLanguages?.Length > 0) {
				cultures = new List<string>(userLanguages);
			}
			if (GlobalAppSettings.DefUICultureName.IsNotNullOrWhiteSpace()) {
				cultures.Add(GlobalAppSettings.DefUICultureName);
			}
			if (cultures.IsNullOrEmpty()) {
				return defaultCulture;
			}

			foreach (var cultureWithPriority in cultures) {
				var cultureAsString = GetCultureWithoutPriority(cultureWithPriority);
				var cultureCandidate = TryCreateSpecificCulture(cultureAsString);
				// A culture is picked only if it is one of the cultures held by
				// GeneralResourceStorage; the first match wins, so list order is the priority.
				if (cultureCandidate != null && GeneralResourceStorage.Cultures.Contains(cultureCandidate)) {
					return cultureCandidate;
				}
			}
			return defaultCulture;
		}

		/// <summary>
		/// Sets context culture to <see cref="GeneralResourceStorage"/> and
		/// returns context culture.
		/// </summary>
		/// <param name="userLanguages">User languages. They considered priority due to order.</param>
		/// <param name="userCulture">User culture.</param>
		public static CultureInfo SetContextCultureToGeneralStorage(string[] userLanguages,
				CultureInfo userCulture) {
			CultureInfo contextCulture;
			// With null languages the user culture is used as is, without checking it against the
			// stored cultures.
			if (userLanguages != null) {
				contextCulture = GetPriorityContextCulture(userLanguages, userCulture);
			} else {
				contextCulture = userCulture;
			}
			
			// The chosen culture becomes the storage-wide current culture as a side effect before
			// it is returned.
			GeneralResourceStorage.CurrentCulture = contextCulture;
			return contextCulture;
		}
		
		#endregion
		
	}
	
}
