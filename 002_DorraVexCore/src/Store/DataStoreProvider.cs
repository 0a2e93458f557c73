namespace DorraVex.Core.Store {
	
	/// <summary>
	/// Storage provider.
	/// </summary>
	public class DataStoreProvider : BaseStoreProvider<IDataStore, DataLevel> {
		#region Constructors: Public

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DataStoreProvider() {
		}

		#endregion
	}
}
