/*
 * A GenericPrincipal that also carries a session id; the constructor rejects a null or empty id.
 */
namespace DorraVex.Core
{
	using System;
	using System.Security.Principal;
	using DorraVex.Common;

	public class DorraVexPrincipal : GenericPrincipal
	{
		public string SessionId { get; private set; }

		public DorraVexPrincipal(IIdentity identity, string[] roles, string sessionId) : base(identity, roles)
		{
			if (string.IsNullOrEmpty(sessionId))
			{
				throw new ArgumentNullOrEmptyException("sessionId");
			}
			SessionId = sessionId;
		}

		/// <summary>
		/// Fills in defaults. A null name becomes an empty identity name, a missing session id
		/// becomes a new Guid in "N" format (32 hex digits, no hyphens), and the role list is
		/// empty.
		/// </summary>
		public static DorraVexPrincipal Create(string userName = null, string sessionId = null)
		{
			userName = userName ?? System.String.Empty;
			sessionId = StringUtilities.IsNullOrEmpty(sessionId) ? Guid.NewGuid().ToString("N") : sessionId;
			return new DorraVexPrincipal(new GenericIdentity(userName), new string[0], sessionId);
		}
	}
}
