/*
 * Declares the contract that installs packages from a zip source and exposes the UIds of the
 * installed packages.
 */
using System;
using System.Collections.Generic;
using DorraVex.Core.Packages;

namespace DorraVex.Core.Applications.Abstractions.Installation
{
	internal interface IPackageZipInstaller
	{
		/// <summary>
		/// InstalledPackageUIds is get-only and separate from Install's bool result.
		/// </summary>
		IEnumerable<Guid> InstalledPackageUIds { get; }
		bool Install(string sourcePath, string destinationPath, PackageInstallOptions installOptions);
	}
}
