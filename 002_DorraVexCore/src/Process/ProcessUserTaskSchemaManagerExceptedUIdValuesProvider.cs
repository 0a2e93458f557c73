namespace DorraVex.Core.Process {
	#region Class: ProcessUserTaskSchemaManagerExceptedUIdValuesProvider

	/// <summary>
	/// Represents the special provider which is used for returning excepted user tasks
	/// that are excluded from list on the metadata edit pages in the process engine setup.
	/// </summary>
	public class ProcessUserTaskSchemaManagerExceptedUIdValuesProvider : DesignModeSchemaManagerExceptedUIdValuesProvider
	{
		#region Methods: Protected

		/// <summary>
		/// Only the manager name differs from the sibling provider; sourceObject is not used, so
		/// the result depends only on the connection.
		/// </summary>
		protected override IManager GetValuesManager(UserConnection userConnection, object sourceObject) {
			return userConnection.GetSchemaManager("ProcessUserTaskSchemaManager");
		}
		#endregion
	}

	#endregion

}
