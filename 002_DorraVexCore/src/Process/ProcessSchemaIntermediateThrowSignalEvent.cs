/*
 * Schema element for an intermediate event that throws a signal. It reuses the base throw event's
 * message handling, storing the signal text as Message under its own key. Each constructor ends
 * with Initialize to fix the BPMN element name and manager item identifier. Clone builds a copy
 * through the copy constructor, so the base copies Message and ThrowToBase.
 */
namespace DorraVex.Core.Process
{
	using System;

	#region Class: ProcessSchemaIntermediateThrowSignalEvent

	/// <summary>
	/// Intermediate throw signal event schema.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "IntermediateThrowSignal",
			DefCaptionPrefix = ""),
	DesignModeGroup(Name = "Behaviour", Position = 3),
	DesignModeProperty(Name = "Message", UsageType = DesignModeUsageType.General, DefValue = "",
			IsRequired = true, Position = 1, Group = "Behaviour", MetaPropertyName = "GM1"),
	DesignModeProperty(Name = "Name", IsRequired = true, Position = 2)]
	public class ProcessSchemaIntermediateThrowSignalEvent : ProcessSchemaIntermediateThrowEvent
	{

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowSignalEvent() {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowSignalEvent(ProcessSchemaIntermediateThrowSignalEvent source)
				: base(source) {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowSignalEvent(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// This key must match MetaPropertyName on the Message design-mode attribute.
		/// </summary>
		protected override string MessagePropertyName => "GM1";

		#endregion

		#region Methods: Private

		/// <summary>
		/// Called last in every constructor, so the kind markers hold even on a copied instance.
		/// </summary>
		private void Initialize() {
			BpmnElementName = "ITS";
			ManagerItemUId = ProcessSchemaElementManager.IntermediateThrowSignalEventUId;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Runs the base initialization first and then sets the image of this kind.
		/// </summary>
		internal override void InitializeProperties() {
			base.InitializeProperties();
			ImageName = "intermediatethrowsignalevent-img-main.png";
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override object Clone() {
			// The copy gets a fresh Initialize call after the base copy.
			return new ProcessSchemaIntermediateThrowSignalEvent(this);
		}

		#endregion

	}

	#endregion

}
