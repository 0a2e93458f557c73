namespace DorraVex.Core {
	#region Class: ProcessSchemaParametersDataValueTypeManagerInstanceValuesProvider

	/// <summary>
	/// Provides the collection of data value types.
	/// </summary>
	public class ProcessSchemaParametersDataValueTypeManagerInstanceValuesProvider : DesignModeManagerInstanceValuesProvider
	{

		/// <summary>
		/// Lists the types allowed as process schema parameters. It uses the same manager and
		/// differs only in this method name.
		/// </summary>
		public override string DataGetMethod => "GetProcessSchemaParameterDataValueTypes";

		/// <summary>
		/// Return data value type manager.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="sourceObject">Owner object.</param>
		/// <returns>Return the data value type manager.</returns>
		protected override IManager GetValuesManager(UserConnection userConnection, object sourceObject) {
			return userConnection.AppManagerProvider.GetManager("DataValueTypeManager");
		}
	}

	#endregion

}
