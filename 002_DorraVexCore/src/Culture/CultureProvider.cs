/*
 * Gives access to culture information. CultureProvider returns the current and default cultures
 * from the shared resource storage. AppCultureProvider adds queries over the cultures read through
 * SysCulture for one user connection.
 */
using System;
using System.Collections.Generic;
using DorraVex.Common;
using DorraVex.Common.Culture;
using DorraVex.Core.Configuration;
using DorraVex.Core.Entities;

namespace DorraVex.Core.Culture
{

	#region Class: AppCultureProvider

	internal class AppCultureProvider : CultureProvider, IAppCultureProvider
	{

		#region Constructors: Public

		public AppCultureProvider(UserConnection userConnection) {
			// A null connection is rejected here, so later methods can use the field without
			// checking it.
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
		}

		#endregion

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Methods: Public

		public IEnumerable<AppCultureInfo> GetAllCultures() {
			// Each call creates a new SysCulture for the stored connection.
			var sysCulture = new SysCulture(_userConnection);
			return sysCulture.GetAppCulturesInfo();
		}

		public IEnumerable<AppCultureInfo> GetActiveCultures() {
			var sysCulture = new SysCulture(_userConnection);
			return sysCulture.GetAppCulturesInfo(false);
		}

		/// <summary>
		/// This searches all cultures, not only the active ones. Names are compared with exact,
		/// case-sensitive equality, so "en-us" does not match "en-US". The first match is returned,
		/// and Guid.Empty is returned when nothing matches.
		/// </summary>
		public Guid GetCultureIdByName(string cultureName) {
			foreach (var item in GetAllCultures()) {
				if (item.CultureInfo.Name == cultureName) {
					return item.Id;
				}
			}
			return Guid.Empty;
		}

		#endregion
		
	}

	#endregion

	#region Class: CultureProvider

	internal class CultureProvider : ICultureProvider
	{

		#region Constructors: Public

		public CultureProvider() { }

		#endregion
		
		#region Methods: Public

		public System.Globalization.CultureInfo GetCurrentCulture() {
			return GeneralResourceStorage.CurrentCulture;
		}

		public System.Globalization.CultureInfo GetDefaultCulture() {
			return GeneralResourceStorage.DefCulture;
		}

		public Guid GetDefaultCultureId() {
			return GeneralResourceStorage.DefCultureId;
		}

		#endregion
		
	}

	#endregion

}
