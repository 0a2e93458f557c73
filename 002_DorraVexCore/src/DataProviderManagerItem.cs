/*
 * Registration entry for one provider. TypeName is what DataProviderManager resolves by
 * reflection, and Manager returns the DataProviderManager property, which stays null until it is
 * assigned.
 */
namespace DorraVex.Core
{
	public class DataProviderManagerItem<TDataProvider> : ManagerItem<TDataProvider>
			where TDataProvider : DataProvider {
		#region Fields : Private

		private DataProviderManager<TDataProvider> _dataProviderManager;

		#endregion

		#region Properties : Public

		public override IManager Manager => _dataProviderManager;

		public string TypeName {
			get;
			set;
		}

		public DataProviderManager<TDataProvider> DataProviderManager {
			get {
				return _dataProviderManager;
			}
			set {
				_dataProviderManager = value;
			}
		}

		#endregion
	}
}
