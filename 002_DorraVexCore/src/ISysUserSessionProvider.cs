/*
 * Declares lookup of active session ids, for all users or one user, and their termination.
 */
using System;
using System.Collections.Generic;

namespace DorraVex.Core
{
	internal interface ISysUserSessionProvider
	{
		IEnumerable<string> GetActiveSessionsIds();
		IEnumerable<string> GetActiveSessionsIds(Guid userId);
		void TerminateSessions(IEnumerable<string> sessions);
		/// <summary>
		/// Terminating by user id returns an int, while terminating by session list returns
		/// nothing.
		/// </summary>
		int TerminateSessions(Guid userId);
	}
}
