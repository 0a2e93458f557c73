/*
 * Represents a throw event that broadcasts its Message as a signal through the owner connection's
 * process engine. It records its name as the sender, then runs the base execution.
 */
namespace DorraVex.Core.Process
{
	#region Class: ProcessThrowSignalEvent

	/// <summary>
	/// Класс метающего события сигнала.
	/// </summary>
	public class ProcessThrowSignalEvent : ProcessThrowEvent
	{

		#region Methods: Public

		/// <inheritdoc />
		public override bool Execute(ProcessExecutingContext context) {
			Owner.UserConnection.ProcessEngine.ThrowSignal(context, Message);
			context.SenderName = Name;
			return base.Execute(context);
		}

		#endregion

	}

	#endregion

}
