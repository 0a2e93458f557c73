/*
 * Static entry point holding one data-store provider and one cache-store provider, both created
 * when the type is initialized.
 */
namespace DorraVex.Core.Store
{
	#region Class: Store

	/// <summary>
	/// Represents store.
	/// </summary>
	public static class Store
	{
		#region Properties: Public

		public static DataStoreProvider Data {
			get;
		} = new DataStoreProvider();

		public static CacheStoreProvider Cache {
			get;
		} = new CacheStoreProvider();

		#endregion
	}

	#endregion
}
