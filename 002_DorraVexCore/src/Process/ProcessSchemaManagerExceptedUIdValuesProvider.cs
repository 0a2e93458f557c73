namespace DorraVex.Core.Process {
	#region Class: ProcessSchemaManagerExceptedUIdValuesProvider

	/// <summary>
	/// Represents the special provider which is used for returning excepted processes
	/// that are excluded from list on the metadata edit pages in the process engine setup.
	/// </summary>
	public class ProcessSchemaManagerExceptedUIdValuesProvider : DesignModeSchemaManagerExceptedUIdValuesProvider
	{
		#region Methods: Protected

		/// <summary>
		/// Only the manager name differs from the user task provider; sourceObject is not used, so
		/// the result depends only on the connection.
		/// </summary>
		protected override IManager GetValuesManager(UserConnection userConnection, object sourceObject) {
			return userConnection.GetSchemaManager("ProcessSchemaManager");
		}
		#endregion
	}

	#endregion

}
