/*
 * A start message element that reuses intermediate message event behaviour, passing "SM" to the
 * base. Its private copy constructor backs Clone.
 */
namespace DorraVex.Core.Process
{

	#region Class: FlowStartMessage

	public class FlowStartMessage : FlowIntermediateMessageEvent
	{

		#region Constructors: Private

		private FlowStartMessage(FlowStartMessage flowStartMessage) : base(flowStartMessage) { }

		#endregion

		#region Constructors: Public

		public FlowStartMessage(FlowSchema flowSchema) : base(flowSchema, "SM") { }

		#endregion

		#region Methods: Public

		public override FlowElement Clone() => new FlowStartMessage(this);

		#endregion
	}

	#endregion
}
