/*
 * Manages providers registered by name and type name. Add stores an item under a fresh id. The
 * instance methods create the provider by reflection, give it the manager's AppConnection and keep
 * it on the item.
 */
using System;

namespace DorraVex.Core
{
	public class DataProviderManager<TDataProvider> : Manager<DataProviderManagerItem<TDataProvider>, TDataProvider>
			where TDataProvider : DataProvider {
		#region Methods : Protected

		protected override IManagerItemCollection<IManagerItem> CreateItemCollection() {
			return new ManagerItemCollection<DataProviderManagerItem<TDataProvider>>();
		}

		protected override TDataProvider InitializeInstance(DataProviderManagerItem<TDataProvider> item) {
			// When Type.GetType cannot resolve TypeName it returns null, and the thrown
			// ArgumentNullException carries the type name as its parameter name. The type needs a
			// public parameterless constructor and must derive from TDataProvider, or the cast
			// fails.
			var instance = (TDataProvider)Activator.CreateInstance(Type.GetType(item.TypeName)
				?? throw new ArgumentNullException(item.TypeName));
			instance.Initialize(Provider.AppConnection);
			item.Instance = instance;
			return instance;
		}

		protected override TDataProvider InitializeSafeInstance(DataProviderManagerItem<TDataProvider> item) {
			var instance = (TDataProvider)Activator.CreateInstance(Type.GetType(item.TypeName)
				?? throw new ArgumentNullException(item.TypeName));
			instance?.Initialize(Provider.AppConnection);
			item.Instance = instance;
			return instance;
		}

		#endregion

		#region Methods : Public

		public void Add(string name, string typeName) {
			Guid uId = Guid.NewGuid();
			// The same new Guid serves as both UId and RealUId.
			Add(new DataProviderManagerItem<TDataProvider> {UId = uId, RealUId = uId, Name = name, TypeName = typeName});
		}

		#endregion
	}
}
