/*
 * Removes every occurrence of the current workspace's package working copy root from a string. For
 * example, with root "D:\Root\Pkg", the text "D:\Root\Pkg\UsrA\A.cs" becomes "\UsrA\A.cs".
 */
namespace DorraVex.Core
{
	using DorraVex.Common;

	public class SecurityUtilities : ISecurityUtilities
	{
		private readonly AppConnection _appConnection;

		public SecurityUtilities(AppConnection appConnection) {
			ValidateUtilities.CheckArgumentNull(appConnection, nameof(appConnection));

			_appConnection = appConnection;
		}

		public string RemoveLocalPath(string stringWithLocalPath) {
			ValidateUtilities.CheckArgumentNull(stringWithLocalPath, nameof(stringWithLocalPath));

			// In file design mode the text is returned unchanged.
			if (GlobalAppSettings.IsFileDesignModeEnabled) {
				return stringWithLocalPath;
			}

			string rootPath = _appConnection
				.GetPackagesDefaultWorkingCopyPath(_appConnection.Workspace.Name);

			return stringWithLocalPath.Replace(rootPath, string.Empty);
		}
	}
}
