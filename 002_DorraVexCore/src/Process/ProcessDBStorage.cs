namespace DorraVex.Core.Process
{
	using System;
	using System.Data;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: ProcessDBStorage

	/// <summary>
	/// The base of the process storages that build their queries with a user connection and run them on the
	/// executors of a factory.
	/// </summary>
	internal abstract class ProcessDBStorage
	{

		#region Constructors: Protected

		/// <summary>
		/// Creates the storage that builds its queries with the connection and runs them on the executors of the
		/// factory.
		/// </summary>
		protected ProcessDBStorage(UserConnection userConnection, DBExecutorFactory dbExecutorFactory) {
			UserConnection = userConnection;
			ExecutorFactory = dbExecutorFactory;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// The connection that the queries are built with.
		/// </summary>
		protected UserConnection UserConnection { get; }

		/// <summary>
		/// Makes the executors that the queries run on.
		/// </summary>
		protected DBExecutorFactory ExecutorFactory { get; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// A parameter of a Guid column, null for an empty Guid.
		/// </summary>
		protected static QueryColumnExpression GuidParameter(Guid value) =>
			Column.Parameter(value == Guid.Empty ? (object)null : value, "Guid");

		/// <summary>
		/// Reads the bytes of a binary column, null when it has none.
		/// </summary>
		protected static byte[] ReadBytes(IDataReader reader, string columnName) {
			using (Stream stream = reader.GetStreamValue(columnName)) {
				if (stream == null) {
					return null;
				}
				using (var memoryStream = new MemoryStream()) {
					stream.CopyTo(memoryStream);
					return memoryStream.ToArray();
				}
			}
		}

		/// <summary>
		/// Runs the query on the given executor, or on a new one.
		/// </summary>
		protected int Execute(Query query, DBExecutor dbExecutor = null) {
			if (dbExecutor != null) {
				return query.Execute(dbExecutor);
			}
			using (DBExecutor executor = ExecutorFactory()) {
				return query.Execute(executor);
			}
		}

		/// <summary>
		/// Runs the insert on a new executor.
		/// </summary>
		protected int Execute(Insert insert) {
			using (DBExecutor executor = ExecutorFactory()) {
				return insert.Execute(executor);
			}
		}

		/// <summary>
		/// Hands each row of the select to the action, read on the given executor, or on a new one.
		/// </summary>
		protected void Read(Select select, Action<IDataReader> readAction, DBExecutor dbExecutor = null) {
			DBExecutor executor = dbExecutor ?? ExecutorFactory();
			try {
				using (IDataReader reader = select.ExecuteReader(executor)) {
					while (reader.Read()) {
						readAction(reader);
					}
				}
			} finally {
				if (dbExecutor == null) {
					executor.Dispose();
				}
			}
		}

		#endregion

	}

	#endregion

}
