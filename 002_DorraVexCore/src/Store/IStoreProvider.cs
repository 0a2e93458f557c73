/*
 * Provides request and session data stores by session id, and a session cache store that also
 * requires a user key.
 */
namespace DorraVex.Core.Store
{

	#region Interface: IStoreProvider

	/// <summary>
	/// User stores.
	/// </summary>
	internal interface IStoreProvider
	{
		#region Methods: Public

		IDataStore GetRequestDataStore(string sessionId);

		IDataStore GetSessionDataStore(string sessionId);

		ICacheStore GetSessionCacheStore(string userKey, string sessionId);

		#endregion
	}

	#endregion
}
