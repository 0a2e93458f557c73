/*
 * Per-session store lookup: a data store by session id, a cache store by user key and session id,
 * and clearing by session id.
 */
namespace DorraVex.Core.Store
{

	#region Interface: ISessionStores

	/// <summary>
	/// User session stores.
	/// </summary>
	internal interface ISessionStores
	{
		#region Methods: Public

		IDataStore GetSessionDataStore(string sessionId);

		ICacheStore GetSessionCacheStore(string userKey, string sessionId);

		void Clear(string sessionId);

		#endregion
	}

	#endregion
}
