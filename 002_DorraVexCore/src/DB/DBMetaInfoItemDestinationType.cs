namespace DorraVex.Core.DB
{
	#region Enum: DBMetaInfoItemDestinationType

	/// <summary>
	/// Database object that holds the stored meta description.
	/// </summary>
	public enum DBMetaInfoItemDestinationType
	{
		/// <summary>
		/// Table comment.
		/// </summary>
		Table,

		/// <summary>
		/// Column comment.
		/// </summary>
		Column
	}

	#endregion

}
