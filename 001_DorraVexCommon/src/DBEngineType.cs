namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Database engine type.
	/// </summary>
	public enum DBEngineType
	{

		/// <summary>
		/// Any engine.
		/// </summary>
		All = 0,

		/// <summary>
		/// Microsoft SQL Server.
		/// </summary>
		MSSql = 1,

		/// <summary>
		/// Microsoft SQL Server.
		/// </summary>
		MSSQL = MSSql,

		/// <summary>
		/// Oracle.
		/// </summary>
		Oracle = 2,

		/// <summary>
		/// PostgreSQL.
		/// </summary>
		PostgreSql = 3,

		/// <summary>
		/// PostgreSQL.
		/// </summary>
		PostgreSQL = PostgreSql
	}

	#endregion

}
