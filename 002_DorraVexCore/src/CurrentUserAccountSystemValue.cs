/*
 * Defines the "CurrentUserAccount" system value, which reads the AccountId column of the current
 * user as a Guid.
 */
namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;

	#region Class: CurrentUserAccountSystemValue

	/// <summary>
	/// Represents value of current user account.
	/// </summary>
	public class CurrentUserAccountSystemValue : SystemValue
	{
		#region Constructors: Public

		public CurrentUserAccountSystemValue(SystemValueManager systemValueManager)
			: base(systemValueManager, "Guid") {
			UId = new System.Guid("{C9A1FA4A-0392-4DC0-887C-B6E3D67470B8}");
			Name = "CurrentUserAccount";
			Caption.SetResourceInfo("DorraVex.Core", "SystemValue.CurrentUserAccount.Caption");
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The column is read by name through GetTypedColumnValue, and unlike the contact value no
		/// loaded-column check is made first.
		/// </summary>
		protected override object GetSystemValue(UserConnection userConnection) {
			return userConnection.CurrentUser.GetTypedColumnValue<Guid>("AccountId");
		}

		#endregion

	}

	#endregion

}
