namespace DorraVex.Core {
	#region Class: PageSchemaParametersDataValueTypeManagerInstanceValuesProvider

	/// <summary>
	/// Provides the collection of data value types.
	/// </summary>
	public class PageSchemaParametersDataValueTypeManagerInstanceValuesProvider : DesignModeManagerInstanceValuesProvider
	{

		/// <summary>
		/// Lists only the types that can be page schema parameters. It uses the same manager as the
		/// full list and differs only in this method name.
		/// </summary>
		public override string DataGetMethod => "GetPageSchemaParameterDataValueTypes";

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
