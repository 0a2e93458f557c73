/*
 * Schema element for an intermediate event that throws a message. The base throw event reads and
 * writes Message under the key this class returns. That key matches the MetaPropertyName of the
 * Message design-mode attribute, so designer edits and stored metadata use the same value. Every
 * constructor ends with Initialize to fix the element kind, and Clone goes through the copy
 * constructor. CreateFlowElement hands the message on to the runtime flow element.
 */
namespace DorraVex.Core.Process
{
	using System;

	#region Class: ProcessSchemaIntermediateThrowMessageEvent

	/// <summary>
	/// Intermediate throw message event schema.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "IntermediateThrowMessage",
			DefCaptionPrefix = ""),
	DesignModeGroup(Name = "Behaviour", Position = 3),
	DesignModeProperty(Name = "Message", UsageType = DesignModeUsageType.General, DefValue = "",
			IsRequired = true, Position = 1, Group = "Behaviour", MetaPropertyName = "GL1"),
	DesignModeProperty(Name = "Name", IsRequired = true, Position = 2)]
	public class ProcessSchemaIntermediateThrowMessageEvent : ProcessSchemaIntermediateThrowEvent
	{

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowMessageEvent() {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowMessageEvent(ProcessSchemaIntermediateThrowMessageEvent source)
				: base(source) {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowMessageEvent(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// This key must match MetaPropertyName on the Message design-mode attribute.
		/// </summary>
		protected override string MessagePropertyName => "GL1";

		#endregion

		#region Methods: Private

		/// <summary>
		/// Sets the BPMN element name and manager item identifier of this kind. It is called last
		/// in every constructor, so the values hold even on a copied instance.
		/// </summary>
		private void Initialize() {
			BpmnElementName = "ITM";
			ManagerItemUId = ProcessSchemaElementManager.IntermediateThrowMessageEventUId;
		}

		#endregion

		#region Methods: Internal

		internal override void InitializeProperties() {
			base.InitializeProperties();
			ImageName = "intermediatethrowmessageevent-img-main.png";
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override FlowElement CreateFlowElement(FlowSchema flowSchema) {
			// The base must build a FlowIntermediateThrowMessage here; if it returns another type,
			// the cast throws InvalidCastException.
			var flowElement = (FlowIntermediateThrowMessage)base.CreateFlowElement(flowSchema);
			flowElement.Message = Message;
			return flowElement;
		}

		/// <inheritdoc />
		public override object Clone() {
			// The copy constructor lets the base copy Message and ThrowToBase before Initialize
			// runs again.
			return new ProcessSchemaIntermediateThrowMessageEvent(this);
		}

		#endregion

	}

	#endregion

}
