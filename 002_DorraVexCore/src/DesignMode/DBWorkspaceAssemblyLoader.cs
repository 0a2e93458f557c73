namespace DorraVex.Core.DesignMode
{
	using System;
	using System.Linq;
	using System.Reflection;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.DI;
	using DorraVex.Core.Packages;

	[Obsolete("7.19.0 | Class is not in use and will be removed in upcoming releases")]
	public class DBWorkspaceAssemblyLoader : IWorkspaceAssemblyLoader {

		#region IWorkspaceAssemblyLoader Members

		/// <summary>
		/// Always returns null; the public overload only resolves the factory and forwards here.
		/// </summary>
		internal Assembly LoadAssemblyToWorkspace(SysWorkspace workspace,
				SystemFileStorageTransactionFactory factory) {
			return null;
		}

		public Assembly LoadAssemblyToWorkspace(DorraVex.Core.Configuration.SysWorkspace workspace) {
			SystemFileStorageTransactionFactory factory = CoreApiContainer.Resolve<SystemFileStorageTransactionFactory>();
			return LoadAssemblyToWorkspace(workspace, factory);
		}

		/// <summary>
		/// Gets initialization status of specified workspace assembly in the database.
		/// </summary>
		/// <param name="userConnection">User db connection instance.</param>
		/// <param name="workspaceName">Workspace name to check.</param>
		/// <returns>Boolean value that indicates initialization status of specified workspace assembly in the database.</returns>
		public bool GetIsWorkspaceAssemblyInitialized(UserConnection userConnection, string workspaceName) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNullOrEmpty(workspaceName, "workspaceName");
			// Returns true when a workspace with this name has AssemblyData that is not null and
			// not of zero length. No matching row gives the default bool, false.
			bool isInitialized = (new Select(userConnection)
					.Column(Column.Const(1))
					.From("SysWorkspace")
					.Where("Name").IsEqual(Column.Parameter(workspaceName))
					.And().OpenBlock("AssemblyData").Not().IsNull()
					.And(Func.DataLength("AssemblyData")).IsGreater(Column.Parameter(0)).CloseBlock() as Select)
				.ExecuteScalar<bool>();
			return isInitialized;
		}

		#endregion

	}
}
