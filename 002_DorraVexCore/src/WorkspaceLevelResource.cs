/*
 * Base for resources tied to a SysWorkspace, which it only stores and exposes; IsCacheable keeps
 * the base default of true.
 */
namespace DorraVex.Core
{
	using DorraVex.Core.Configuration;

	public abstract class WorkspaceLevelResource : BaseResourceFetcher
	{

		#region Fields: Private

		private readonly SysWorkspace _workspace;

		#endregion

		#region Constructors: Protected

		protected WorkspaceLevelResource(SysWorkspace workspace) {
			_workspace = workspace;
		}

		#endregion

		#region Properties: Public

		public SysWorkspace Workspace => _workspace;

		#endregion

	}

}
