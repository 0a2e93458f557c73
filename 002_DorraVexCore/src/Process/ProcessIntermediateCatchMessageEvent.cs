namespace DorraVex.Core.Process {
	/// <summary>
	/// A catch event that waits for the message named in Message.
	/// </summary>
	public class ProcessIntermediateCatchMessageEvent : ProcessIntermediateCatchEvent {
		public ProcessIntermediateCatchMessageEvent() { }
		public ProcessIntermediateCatchMessageEvent(UserConnection userConnection) : base(userConnection) { }
		public string Message { get; set; }

		/// <summary>
		/// Waits until the message is thrown to the process.
		/// </summary>
		protected override bool InternalExecute(ProcessExecutingContext context) {
			return false;
		}
	}
}
