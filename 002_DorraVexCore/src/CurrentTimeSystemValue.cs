/*
 * Defines the "CurrentTime" system value, which yields only the time-of-day part of the current
 * user's current date and time.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;

	#region Class: CurrentTimeSystemValue

	/// <summary>
	/// Represents the the value of current time.
	/// </summary>
	public class CurrentTimeSystemValue : SystemValue
	{
		#region Constructors: Public

		public CurrentTimeSystemValue(SystemValueManager systemValueManager)
			: base(systemValueManager, "Time") {
			UId = new System.Guid("{0EC58691-F653-4C6B-927E-7CD26F7F5511}");
			Name = CurrentTimeSystemValueName;
			Caption.SetResourceInfo("DorraVex.Core", "SystemValue.CurrentTime.Caption");
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The date is dropped: a user time of 14:30:05 on any day returns a TimeSpan of 14:30:05.
		/// </summary>
		protected override object GetSystemValue(UserConnection userConnection) {
			return userConnection.CurrentUser.GetCurrentDateTime().TimeOfDay;
		}
		
		#endregion

	}

	#endregion

}
