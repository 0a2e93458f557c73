/*
 * Reads and closes user session records in SysUserSession, where a session counts as open while
 * its SessionEndDate is null. Reads return the distinct SessionId values of open rows, optionally
 * for one user. Terminations stamp the current UTC time and the Obsolete end method on open rows
 * only, so sessions already closed keep their original end data.
 */
namespace DorraVex.Core{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Factories;
	using System.Linq;
	using System.Data;

	#region Class: SysUserSessionDBProvider

	[DefaultBinding(typeof(ISysUserSessionProvider))]
	internal class SysUserSessionDBProvider : ISysUserSessionProvider
	{
		#region Fields: Private

		private readonly UserConnection _userConnection;
		#endregion

		#region Construstors: Public

		public SysUserSessionDBProvider(SystemUserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// The IsNull condition makes terminating an already ended session a no-op.
		/// </summary>
		private Update GetEndSysUserSessionsUpdate(SessionEndMethod sessionEndMethod) {
			var updateQuery = new Update(_userConnection, "SysUserSession")
				.Set("SessionEndDate", new QueryParameter(DateTime.UtcNow))
				.Set("SessionEndMethod", new QueryParameter((int)sessionEndMethod))
				.Where("SessionEndDate").IsNull() as Update;
			return updateQuery;
		}

		private Select GetOpenedSysUserSessionSelect() {
			var select = new Select(_userConnection)
				.Column("SessionId")
				.From("SysUserSession")
				.Where("SessionEndDate").IsNull() as Select;
			return select;
		}

		/// <summary>
		/// Mutates the passed select to distinct with no-lock hints, and collects ids in a HashSet
		/// so duplicates collapse either way.
		/// </summary>
		private IEnumerable<string> GetActiveSessions(Select activeSessionsSelect) {
			var sessions = new HashSet<string>();
			activeSessionsSelect.IsDistinct = true;
			activeSessionsSelect.SpecifyNoLockHints(true);
			activeSessionsSelect.ExecuteReader(delegate(IDataReader dataReader) {
				string sessionId = dataReader.GetColumnValue<string>("SessionId");
				sessions.Add(sessionId);
			});
			return sessions;
		}

		#endregion

		#region Methods: Public

		public IEnumerable<string> GetActiveSessionsIds() {
			var select = GetOpenedSysUserSessionSelect();
			return GetActiveSessions(select);
		}

		public IEnumerable<string> GetActiveSessionsIds(Guid userId) {
			var select = GetOpenedSysUserSessionSelect()
				.And("SysUserId").IsEqual(new QueryParameter("currentUserId", userId, "Guid")) as Select;
			return GetActiveSessions(select);
		}

		/// <summary>
		/// Ids go out in chunks of 500 so each statement has a bounded IN list, reusing one update
		/// whose parameters and IN list are cleared per chunk. The log shows a running count: 1200
		/// open ids log 500/1200, 1000/1200, 1200/1200, and ids already ended are not counted.
		/// </summary>
		public void TerminateSessions(IEnumerable<string> sessions) {
			var totalCountSessions = sessions.Count();
			int updatedRowsCount = 0;
			var updateTemplate = GetEndSysUserSessionsUpdate(SessionEndMethod.Obsolete);
			var inSysSessionExpressionTemplate = updateTemplate.And("SessionId");
			inSysSessionExpressionTemplate.ConditionType = QueryConditionType.In;
			foreach (var chunk in sessions.SplitOnChunks(500)) {
				updateTemplate.Parameters.Clear();
				inSysSessionExpressionTemplate.RightExpressions.Clear();
				inSysSessionExpressionTemplate.RightExpressions.AddExpressionsRange(
					Column.Parameters(chunk));
				updatedRowsCount += updateTemplate.Execute();
				AuthenticationLog.Logger.Warn(
					$"[{updatedRowsCount}/{totalCountSessions}] obsolete sessions have been terminated");
			}
		}

		/// <summary>
		/// Terminate sessions by user
		/// </summary>
		/// <param name="userId">user id</param>
		public int TerminateSessions(Guid userId) {
			// Returns how many of the user's open sessions were closed, zero when none were open.
			var updateQuery = GetEndSysUserSessionsUpdate(SessionEndMethod.Obsolete);
			updateQuery.And("SysUserId").IsEqual(new QueryParameter("currentUserId", userId, "Guid"));
			var updatedRowsCount = updateQuery.Execute();
			AuthenticationLog.Logger.Warn($"{nameof(TerminateSessions)} for [{nameof(userId)}]=[{userId}] "
				+ $"has updated [{updatedRowsCount}] records.");
			return updatedRowsCount;
		}

		#endregion

	}

	#endregion

}
