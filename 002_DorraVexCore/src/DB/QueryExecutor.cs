/*
 * Runs queries for one user connection. Each method gives the query this connection if it has
 * none, opens a database executor from the constructor's connection, runs the query through it and
 * disposes the executor when the call ends. Reader methods pass the open reader to a callback and
 * dispose the reader before the executor, so all reading must finish inside the callback.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.Data;
	using DorraVex.Common;

	#region Class: QueryExecutor

	/// <summary>
	/// Исполнитель запросов в подключении пользователя. Каждый вызов берёт исполнитель БД
	/// подключения и освобождает его по завершении.
	/// </summary>
	public class QueryExecutor : IQueryExecutor
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создаёт исполнитель запросов.
		/// </summary>
		/// <param name="userConnection">Пользовательское подключение.</param>
		public QueryExecutor(UserConnection userConnection) {
			// Rejecting null here lets every later method use _userConnection without checks.
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc cref="IQueryExecutor.Execute(Query)"/>
		public int Execute(Query query) {
			// Only a query without its own connection gets this one, and a connection already set
			// is kept. The executor below still comes from the constructor's connection either
			// way.
			query.UserConnection = query.UserConnection ?? _userConnection;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				return query.Execute(dbExecutor);
			}
		}

		/// <inheritdoc cref="IQueryExecutor.Execute(BaseInsert)"/>
		public int Execute(BaseInsert insert) {
			insert.UserConnection = insert.UserConnection ?? _userConnection;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				return insert.Execute(dbExecutor);
			}
		}

		/// <inheritdoc cref="IQueryExecutor.ExecuteReader(Select, Action{IDataReader})"/>
		public void ExecuteReader(Select select, Action<IDataReader> readAction) {
			select.UserConnection = select.UserConnection ?? _userConnection;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
					// The callback runs while the reader and executor are both open. When it
					// returns, the reader is disposed first and then the executor, so the reader
					// must not be kept or used afterwards.
					readAction(dataReader);
				}
			}
		}

		/// <inheritdoc cref="IQueryExecutor.ExecuteReader(string, QueryParameterCollection, Action{IDataReader})"/>
		public void ExecuteReader(string sqlText, QueryParameterCollection parameters, Action<IDataReader> readAction) {
			// Raw SQL has no query object, so no connection is assigned and the text and
			// parameters go straight to the executor.
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = dbExecutor.InternalExecuteReader(sqlText, parameters)) {
					readAction(dataReader);
				}
			}
		}

		/// <inheritdoc cref="IQueryExecutor.ExecuteReaderForCustomQuery"/>
		void IQueryExecutor.ExecuteReaderForCustomQuery(CustomQuery query, Action<IDataReader> readAction) {
			// This method is reachable only through IQueryExecutor, and unlike the Select overload
			// it leaves the query's connection unchanged.
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = query.InternalExecuteReader(dbExecutor)) {
					readAction(dataReader);
				}
			}
		}

		/// <inheritdoc cref="IQueryExecutor.ExecuteScalar{TResult}"/>
		public TResult ExecuteScalar<TResult>(Select select) {
			select.UserConnection = select.UserConnection ?? _userConnection;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				return select.ExecuteScalar<TResult>(dbExecutor);
			}
		}

		#endregion

	}

	#endregion

}
