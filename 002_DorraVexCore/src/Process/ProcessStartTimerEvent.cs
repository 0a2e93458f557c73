/*
 * Represents a non-interactive timer start event. When executed, it sets the owner's
 * ShowExecutionPage from a global setting before running the base logic. It registers element data
 * only while the interactive-elements feature flag is off.
 */
namespace DorraVex.Core.Process
{

	#region Class: ProcessStartTimerEvent

	/// <summary>
	/// Стартовое событие, реагирующее на время.
	/// </summary>
	public class ProcessStartTimerEvent : ProcessFlowElement
	{

		#region Constructors: Public


		/// <inheritdoc cref="ProcessStartTimerEvent"/>
		public ProcessStartTimerEvent() {
			IsInteractive = false;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override bool InternalExecute(ProcessExecutingContext context) {
			// This is set before the base call so that the base execution already sees the
			// setting.
			Owner.ShowExecutionPage = GlobalAppSettings.ShowProcessExecutionPageAfterTimer;
			return base.InternalExecute(context);
		}

		#endregion

		#region Methods: Internal

		/// <inheritdoc />
		internal override bool GetCanRegisterElementData() {
			return !GlobalAppSettings.FeatureUseIsInteractiveProcessElementsBehaviour;
		}

		#endregion

	}

	#endregion

}
