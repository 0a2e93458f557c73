/*
 * Adds a Message string to a flow element and keeps it through copying and serialization. The copy
 * constructor takes the source's Message, WriteProperties writes it after the base properties
 * under a fixed key, and ReadProperties sets it after the base read.
 */
namespace DorraVex.Core.Process
{
	public abstract class FlowIntermediateMessageEvent : FlowElement
	{

		#region Constants: Protected

		/// <summary>
		/// Key shared by WriteProperties and ReadProperties; changing it leaves earlier written
		/// data unreadable here.
		/// </summary>
		protected const string MessagePropertyName = "IH1";

		#endregion

		#region Constructors: Protected

		protected FlowIntermediateMessageEvent(FlowIntermediateMessageEvent flowElement) : base(flowElement) {
			// Strings are immutable, so sharing the reference is enough.
			Message = flowElement.Message;
		}

		protected FlowIntermediateMessageEvent(FlowSchema flowSchema, string bpmnElementName) : base(flowSchema,
			bpmnElementName) {
		}

		#endregion

		#region Properties: Public

		public string Message { get; set; }

		#endregion

		#region Methods: Public

		public override void WriteProperties(DorraVex.Common.DataWriter dataWriter) {
			base.WriteProperties(dataWriter);
			dataWriter.WriteValue(MessagePropertyName, Message, string.Empty);
		}

		public override void ReadProperties(DorraVex.Common.DataReader dataReader) {
			base.ReadProperties(dataReader);
			// Message is left unchanged unless the reader's current name is this element's key.
			if (dataReader.CurrentName == MessagePropertyName) {
				Message = dataReader.GetStringValue();
			}
		}

		#endregion
	}
}
