namespace DorraVex.Core.Process
{
	/// <summary>
	/// User task instance factory implementation. 
	/// </summary>
	internal interface IProcessUserTaskInstanceFactory
	{

		#region Methods: Public

		/// <summary>
		/// Returns the schema extension that user tasks from this factory are built against.
		/// </summary>
		ProcessUserTaskSchemaExtension GetSchemaExtension();

		/// <summary>
		/// Each call creates a new user task on the given connection.
		/// </summary>
		ProcessUserTask CreateUserTask(UserConnection userConnection);

		#endregion
	}
}
