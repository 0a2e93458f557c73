/*
 * Defines the "CurrentUser" system value, which returns the Id of the user bound to the given
 * connection; its UId matches the CurrentUser item registered in SystemValueManager.
 */
namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;

	#region Class: CurrentUserSystemValue

	/// <summary>
	/// Represents value of current user.
	/// </summary>
	public class CurrentUserSystemValue : SystemValue
	{
		#region Constructors: Public

		public CurrentUserSystemValue(SystemValueManager systemValueManager)
			: base(systemValueManager, "Guid") {
			UId = new System.Guid("{B70AFA32-18C9-4E69-949E-89DDAC35CA98}");
			Name = "CurrentUser";
			Caption.SetResourceInfo("DorraVex.Core", "SystemValue.CurrentUser.Caption");
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// No column-load check is made, unlike the contact value.
		/// </summary>
		protected override object GetSystemValue(UserConnection userConnection) {
			return userConnection.CurrentUser.Id;
		}
		
		#endregion

	}

	#endregion

}
