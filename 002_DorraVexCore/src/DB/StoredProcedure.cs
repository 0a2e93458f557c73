namespace DorraVex.Core.DB
{
	using System.Text;
	using DorraVex.Common;

	#region Class: StoredProcedure

	/// <summary>
	/// Database stored procedure object.
	/// </summary>
	public class StoredProcedure : BaseStoredProcedure, IDBCommand
	{
		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="StoredProcedure"/> instance with
		/// the specified database user connection.
		/// </summary>
		/// <param name="userConnection">Database user connection.</param>
		public StoredProcedure(UserConnection userConnection) : base(userConnection) {
			/*EMPTY BODY*/
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StoredProcedure"/> instance with
		/// the specified database user connection and name.
		/// </summary>
		/// <param name="userConnection">Database user connection.</param>
		/// <param name="name">Database stored procedure name.</param>
		public StoredProcedure(UserConnection userConnection, string name) :
				base(userConnection, name) {
			/*EMPTY BODY*/
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StoredProcedure"/> instance
		/// as a copy of a specified stored procedure.
		/// </summary>
		/// <param name="source">The <see cref="StoredProcedure"/> instance used to initialize.</param>
		public StoredProcedure(StoredProcedure source) : base(source) {
			/*EMPTY BODY*/
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Creates a copy of the <see cref="StoredProcedure"/> instance.
		/// </summary>
		public override object Clone() {
			// The copy is built through the copy constructor, so it shares no mutable state set up
			// by this method.
			return new StoredProcedure(this);
		}

		/// <summary>
		/// Generates the database engine procedure text.
		/// </summary>
		/// <returns>Database engine procedure text.</returns>
		public override string GetSqlText() {
			// Parameters are initialized before the engine renders the text, so the SQL reflects
			// the current parameter set.
			InitializeParameters();
			return DBEngine.GetQuerySqlText(this);
		}

		/// <summary>
		/// Builds SQL text for the stored procedure.
		/// </summary>
		/// <param name="sb">Object to write SQL text to.</param>
		public override void BuildSqlText(StringBuilder sb) {
			// Same order as GetSqlText: parameters first, then the engine appends to the caller's
			// builder.
			InitializeParameters();
			DBEngine.BuildQuerySqlText(sb, this);
		}

		/// <summary>
		/// Executes the stored procedure (as a non-query or action query).
		/// </summary>
		/// <returns>The number of rows affected.</returns>
		public int Execute() {
			string query = GetSqlText();
			// The executor from EnsureDBConnection is disposed when this call returns, so it
			// serves only this one execution.
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				// Parameters are passed only when there are any; otherwise the query runs with no
				// parameter collection.
				return HasParameters
					? dbExecutor.InternalExecute(query, Parameters)
					: dbExecutor.InternalExecute(query);
			}
		}
		
		/// <summary>
		/// Executes the stored procedure (as a non-query or action query).
		/// </summary>
		/// <param name="dbExecutor">Database executor.</param>
		/// <returns>The number of rows affected.</returns>
		public override int Execute(DBExecutor dbExecutor) {
			// The caller owns this executor and its disposal; nothing here disposes it, so it can
			// be shared across several commands.
			string query = GetSqlText();
			return HasParameters
				? dbExecutor.InternalExecute(query, Parameters)
				: dbExecutor.InternalExecute(query);
		}
		
		#endregion
	}

	#endregion

}
