namespace DorraVex.Core.Store
{
	/// <summary>
	/// Cache store proxy.
	/// </summary>
	public interface ICacheStoreProxy : ICacheStore
	{
		#region Properties: Public

		/// <summary>
		/// Calls are forwarded to the wrapped store, which can be replaced at run time.
		/// </summary>
		ICacheStore CacheStore { get; set; }

		#endregion
	}
}
