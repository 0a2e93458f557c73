/*
 * Schema element for an intermediate event that catches a timer in a process schema. Every
 * constructor, including the copy constructor used by Clone, ends by calling Initialize. So each
 * instance carries this kind's BPMN element name and manager item identifier whatever the base
 * constructor set. InitializeProperties runs the base initialization and then sets this kind's
 * image.
 */
namespace DorraVex.Core.Process
{
	using System;

	#region Class: ProcessSchemaIntermediateCatchTimerEvent

	/// <summary>
	/// Intermediate catch timer event schema.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "IntermediateCatchTimer",
			DefCaptionPrefix = ""),
	DesignModeProperty(Name = "Name", IsRequired = true, Position = 2)]
	public class ProcessSchemaIntermediateCatchTimerEvent : ProcessSchemaIntermediateCatchEvent
	{

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateCatchTimerEvent() {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateCatchTimerEvent(ProcessSchemaIntermediateCatchTimerEvent source)
				: base(source) {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateCatchTimerEvent(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Sets the two values that mark this element kind. It runs after the base constructor, so
		/// these values are the ones left set.
		/// </summary>
		private void Initialize() {
			BpmnElementName = "ICT";
			ManagerItemUId = ProcessSchemaElementManager.IntermediateCatchTimerEventUId;
		}

		#endregion

		#region Methods: Internal

		internal override void InitializeProperties() {
			base.InitializeProperties();
			ImageName = "intermediatecatchtimerevent-img-main.png";
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override object Clone() {
			// The copy is made by the copy constructor, which lets the base copy the shared state
			// and then applies this kind's markers again.
			return new ProcessSchemaIntermediateCatchTimerEvent(this);
		}

		#endregion

	}

	#endregion

}
