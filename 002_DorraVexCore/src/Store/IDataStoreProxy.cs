/*
 * Data store that also exposes a settable inner data store.
 */
namespace DorraVex.Core.Store
{

	#region Interface: IDataStoreProxy

	/// <summary>
	/// Data store proxy.
	/// </summary>
	public interface IDataStoreProxy : IDataStore
	{
		#region Properties: Public

		IDataStore DataStore { get; set; }
		#endregion

		#region Methods: Public

		#endregion
	}

	#endregion
}
