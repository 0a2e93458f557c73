/*
 * Base for providers built by a manager. Initialize must be called with the AppConnection before
 * Provider is read, because Provider reads AppConnection.AppManagerProvider on first access and
 * caches it. Manager is reached through ManagerItem, which must be assigned before it is read.
 */
using System.Data.SqlClient;
using DorraVex.Common;
using DorraVex.IO;

namespace DorraVex.Core
{
	public abstract class DataProvider : IManagerItemInstance
	{
		#region Fields : Private

		private AppConnection _appConnection;
		private ManagerProvider _provider;

		#endregion

		#region Properties : Public

		public AppConnection AppConnection => _appConnection;

		public ManagerProvider Provider => _provider ?? (_provider = AppConnection.AppManagerProvider);

		#endregion

		#region IManagerItemInstance

		public IManagerItem ManagerItem {
			get;
			set;
		}

		#endregion

		#region IManagerItem

		public IManager Manager => ManagerItem.Manager;

		#endregion

		#region Methods : Public

		public void Initialize(AppConnection appConnection) {
			_appConnection = appConnection;
		}

		#endregion
	}
}
