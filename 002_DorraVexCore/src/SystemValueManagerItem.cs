namespace DorraVex.Core
{
	using DorraVex.Common;

	#region Class: SystemValueManagerItem

	/// <summary>
	/// Represents manager item of system value.
	/// </summary>
	public class SystemValueManagerItem : ManagerItem<SystemValue>
	{
		#region Fields: Private

		private SystemValueManager _systemValueManager;

		#endregion

		#region Properties: Public

		/// <summary>
		/// The owning manager is the one set through SystemValueManager.
		/// </summary>
		public override IManager Manager {
			get {
				return _systemValueManager;
			}
		}

		/// <summary>
		/// Gets or sets the value caption.
		/// </summary>
		/// <value>The value caption.</value>
		public override LocalizableString Caption { get; set; }

		/// <summary>
		/// System value type.
		/// </summary>
		public string TypeName {get;set;}

		/// <summary>
		/// Gets or sets the system values manager.
		/// </summary>
		/// <value>The system values manager.</value>
		public SystemValueManager SystemValueManager {
			get {
				return _systemValueManager;
			}
			set {
				_systemValueManager = value;
			}
		}

		#endregion

	}

	#endregion

}
