namespace DorraVex.Core.Process
{
	/// <summary>
	/// Process schema flow element extra data keys.
	/// </summary>
	public static class ProcessElementExtraDataKeys
	{

		#region Constants: Internal

		/// <summary>
		/// Key of version extra data.
		/// </summary>
		internal const string VersionKey = "Version";

		/// <summary>
		/// Extra data key for parent element UId
		/// </summary>
		internal const string ParentSchemaElementUIdPropertyName = "ParentSchemaElementUId";

		/// <summary>
		/// Extra data key for parent schema UId
		/// </summary>
		internal const string ParentSchemaUIdPropertyName = "ParentSchemaUId";

		#endregion

		#region Constants: Public

		/// <summary>
		/// Process user task schema's entity schema name extra data key.
		/// </summary>
		public const string UserTaskEntitySchemaNameKey = "UserTaskEntitySchemaName";

		#endregion

	}
}
