/*
 * Declares the application installer contract. Install copies from a source to a destination path
 * with install options and the installed app's details, and reports a bool. Uninstall and
 * DeletePackage each take a package manager, a target, and a caller-owned list for error messages.
 * Their options default to null when omitted. IsAppInstalledWithError reports a bool and returns
 * the app id through an out parameter.
 */
namespace DorraVex.Core.Applications.Abstractions.Installation
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Applications.Abstractions.Packages;
	using DorraVex.Core.Packages;

	internal interface IAppInstaller
	{
		bool Install(string sourcePath, string destinationPath, PackageInstallOptions installOptions,
			IInstalledAppInfo installedAppInfo);
		bool Uninstall(ISystemPackageManager systemPackageManager, Guid appId, IList<string> errorMessages,
			PackageInstallOptions installOptions = null);
		bool DeletePackage(IPackageManager packageManager, string packageName, IList<string> errorMessages,
			PackageInstallOptions installOptions = null);
		bool IsAppInstalledWithError(string appCode, out Guid appId);
	}
}
