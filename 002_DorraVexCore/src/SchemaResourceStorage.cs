namespace DorraVex.Core
{
	using System.Collections.Concurrent;
	using DorraVex.Common;
	using DorraVex.Common.Culture;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Culture;
	using DorraVex.Core.DB;
	using DorraVex.Core.ResourceProviders;

	#region Class: SchemaResourceStorage

	/// <summary>
	/// Storage of the workspace's schema resource managers, which read the schema resources from the
	/// database.
	/// </summary>
	public class SchemaResourceStorage : IResourceStorage
	{

		#region Fields: Private

		private readonly SysWorkspace _workspace;
		private readonly ConcurrentDictionary<string, IResourceManager> _managers =
			new ConcurrentDictionary<string, IResourceManager>();
		private IHierarchySchemaResourceReader _resourceReader;
		private IAppCultureProvider _cultureProvider;

		#endregion

		#region Constructors: Public

		public SchemaResourceStorage(SysWorkspace workspace) {
			ValidateUtilities.CheckArgumentNull(workspace, "workspace");
			_workspace = workspace;
		}

		#endregion

		#region Properties: Private

		private UserConnection UserConnection => _workspace.UserConnection;

		private IHierarchySchemaResourceReader ResourceReader =>
			_resourceReader ?? (_resourceReader = new HierarchySchemaResourceReader(new QueryExecutor(UserConnection),
				UserConnection.AppConnection));

		private IAppCultureProvider CultureProvider =>
			_cultureProvider ?? (_cultureProvider = new AppCultureProvider(UserConnection));

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the schema resource manager with the given name, made on the first request.
		/// </summary>
		public IResourceManager GetManager(string managerName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(managerName, "managerName");
			return _managers.GetOrAdd(managerName,
				name => new SchemaResourceManager(name, ResourceReader, CultureProvider));
		}

		/// <summary>
		/// Drops the schema resource manager with the given name, so that its resources are read again on
		/// the next request.
		/// </summary>
		public void Invalidate(string managerName) {
			_managers.TryRemove(managerName, out IResourceManager _);
		}

		#endregion

	}

	#endregion

}
