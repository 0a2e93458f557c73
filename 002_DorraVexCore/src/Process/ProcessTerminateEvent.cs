/*
 * Represents a non-interactive end event that marks the whole owning process as Done and then runs
 * the base execution. Like other events here, it registers element data only while the
 * interactive-elements feature flag is off.
 */
namespace DorraVex.Core.Process
{
	#region Class: ProcessTerminateEvent

	/// <summary>
	/// Класс терминирующего события.
	/// </summary>
	public class ProcessTerminateEvent : ProcessFlowElement
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessTerminateEvent"/>.
		/// </summary>
		public ProcessTerminateEvent() {
			IsInteractive = false;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override bool InternalExecute(ProcessExecutingContext context) {
			// The status is set before the base call, so the base execution already sees the
			// process as Done.
			context.Process.Status = ProcessStatus.Done;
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
