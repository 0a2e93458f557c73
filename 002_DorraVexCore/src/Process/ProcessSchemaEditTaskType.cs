namespace DorraVex.Core.Process
{
	/// <summary>
	/// Task types.
	/// </summary>
	public enum ProcessSchemaEditTaskType
	{
		/// <summary>
		/// Task is the generic kind; the other members are specialised tasks.
		/// </summary>
		Task,
		Send,
		Receive,
		User,
		Manual,
		BusinessRule,
		Service,
		Script
	}
}
