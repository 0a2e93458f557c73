namespace DorraVex.Core.DB
{
	using System.Data;
	using System.Text;
	using DorraVex.Common;

	#region Class: UserDefinedFunction

	/// <summary>
	/// Database user-defined function object.
	/// </summary>
	public class UserDefinedFunction : BaseStoredProcedure
	{
		public UserDefinedFunction(UserConnection userConnection) : base(userConnection) {
			/*EMPTY BODY*/
		}

		public UserDefinedFunction(UserConnection userConnection, string name) :
				base(userConnection, name) {
			/*EMPTY BODY*/
		}
		public UserDefinedFunction(UserDefinedFunction source) : base(source) {
			// The base copy does not carry ReturnType; without this line a clone would fall back
			// to the default kind and its read calls could throw.
			ReturnType = source.ReturnType;
		}

		/// <summary>
		/// Gets or sets the returned value type for <see cref="UserDefinedFunction"/> instance.
		/// </summary>
		public UserDefinedFunctionReturnType ReturnType { get; set; }

		/// <summary>
		/// Creates a copy of the <see cref="UserDefinedFunction"/> instance.
		/// </summary>
		public override object Clone() {
			// The copy constructor also carries ReturnType, so the clone keeps the same allowed
			// read kind.
			return new UserDefinedFunction(this);
		}

		/// <summary>
		/// Generates the database engine procedure text.
		/// </summary>
		/// <returns>Database engine procedure text.</returns>
		public override string GetSqlText() {
			// Parameters are initialized before the engine renders the function call text.
			InitializeParameters();
			return DBEngine.GetQuerySqlText(this);
		}

		/// <summary>
		/// Builds SQL text for the user-defined function.
		/// </summary>
		/// <param name="sb">Object to write SQL text to.</param>
		public override void BuildSqlText(StringBuilder sb) {
			InitializeParameters();
			DBEngine.BuildQuerySqlText(sb, this);
		}

		/// <summary>
		/// Executes the user-defined function and returns results to a query reader.
		/// </summary>
		/// <param name="dbExecutor">Database executor.</param>
		public override IDataReader ExecuteReader(DBExecutor dbExecutor) {
			// Only a function declared as returning a table may be read row by row; any other kind
			// throws before the database is contacted.
			if (ReturnType != UserDefinedFunctionReturnType.Table) {
				throw new DbOperationException((string)new LocalizableString("DorraVex.Core",
					"UserDefinedFunction.Exception.InvalidExecuteReaderCall"));
			}
			return base.ExecuteReader(dbExecutor);
		}

		/// <summary>
		/// Executes the database user-defined function as a query and returns
		/// the first column of the first row in the result set returned
		/// by the query. Additional columns or rows are ignored.
		/// </summary>
		public override TResult ExecuteScalar<TResult>() {
			// Only a function declared as returning a single value may be read as a scalar; a
			// table function throws here instead of returning its first cell.
			if (ReturnType != UserDefinedFunctionReturnType.Value) {
				throw new DbOperationException((string)new LocalizableString("DorraVex.Core",
					"UserDefinedFunction.Exception.InvalidExecuteScalarCall"));
			}
			return base.ExecuteScalar<TResult>();
		}

		/// <summary>
		/// The effect is same as ExecuteScalar but receives a DB executor.
		/// </summary>
		public override TResult ExecuteScalar<TResult>(DBExecutor dbExecutor) {
			// Same check as the parameterless overload, so both scalar paths refuse non-value
			// functions alike.
			if (ReturnType != UserDefinedFunctionReturnType.Value) {
				throw new DbOperationException((string)new LocalizableString("DorraVex.Core",
					"UserDefinedFunction.Exception.InvalidExecuteScalarCall"));
			}
			return base.ExecuteScalar<TResult>(dbExecutor);
		}
	}

	#endregion
}
