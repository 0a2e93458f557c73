namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysProcessIntermediateEvent

	/// <summary>
	/// Intermediate event that a process element waits for.
	/// </summary>
	public class SysProcessIntermediateEvent : SysBaseEntity
	{

		#region Constructors: Public

		public SysProcessIntermediateEvent(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysProcessIntermediateEvent";
		}

		public SysProcessIntermediateEvent(SysProcessIntermediateEvent source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the process element.
		/// </summary>
		public Guid SysProcessElementId {
			get => GetTypedColumnValue<Guid>("SysProcessElementId");
			set => SetColumnValue("SysProcessElementId", value);
		}

		/// <summary>
		/// Message that the element waits for.
		/// </summary>
		public string Message {
			get => GetTypedColumnValue<string>("Message");
			set => SetColumnValue("Message", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysProcessIntermediateEvent(this);
		}

		#endregion

	}

	#endregion

}
