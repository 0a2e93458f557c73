namespace DorraVex.Core
{

	#region Class: LicManagerItem

	/// <summary>
	/// Элемент менеджера лицензий.
	/// </summary>
	public class LicManagerItem : ManagerItem<LicData>
	{

		#region Properties: Internal

		/// <summary>
		/// Менеджер лицензий.
		/// </summary>
		internal LicManager LicManager {
			get;
			set;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Менеджер.
		/// </summary>
		public override IManager Manager {
			get {
				// Returns the typed LicManager, so Manager stays null until LicManager is
				// assigned.
				return LicManager;
			}
		}

		#endregion

	}

	#endregion

}
