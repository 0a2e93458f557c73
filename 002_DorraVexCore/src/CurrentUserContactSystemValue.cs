/*
 * Defines the "CurrentUserContact" system value, which returns the current user's ContactId and
 * refuses to answer when that column was not loaded.
 */
namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;

	#region Class: CurrentUserContactSystemValue

	/// <summary>
	/// Represents value of current user contact.
	/// </summary>
	public class CurrentUserContactSystemValue : SystemValue
	{
		#region Constructors: Public

		public CurrentUserContactSystemValue(SystemValueManager systemValueManager)
			: base(systemValueManager, "Guid") {
			UId = new System.Guid("{4F367CA9-549B-4A1A-B64E-A40123F52AC0}");
			Name = "CurrentUserContact";
			Caption.SetResourceInfo("DorraVex.Core", "SystemValue.CurrentUserContact.Caption");
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The check runs first, so an unloaded ContactId raises InvalidObjectStateException with a
		/// localized message naming the column instead of the property being read.
		/// </summary>
		protected override object GetSystemValue(UserConnection userConnection) {
			if (!userConnection.CurrentUser.IsColumnValueLoaded("ContactId")) {
				string error = (string)new LocalizableString("DorraVex.Core", "SystemValue.Exception.ColumnValueNotLoadedForCurrentUser");
				throw new InvalidObjectStateException(error, "ContactId");
			}
			return userConnection.CurrentUser.ContactId;
		}
		
		#endregion
	}

	#endregion
}
