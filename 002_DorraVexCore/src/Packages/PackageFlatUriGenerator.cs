using System;

namespace DorraVex.Core.Packages
{
	/// <summary>
	/// Flat repository layout: each package is a folder in the repository root and each package
	/// version is a folder in the package folder, "{repository}/{package}/{version}".
	/// </summary>
	internal class PackageFlatUriGenerator : BasePackageUriGenerator
	{

		#region Methods: Private

		private static Uri Combine(Uri baseUri, string segment) {
			return new Uri(baseUri.ToString().TrimEnd('/') + "/" + Uri.EscapeDataString(segment));
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns "{repository}/{package}/{version}".
		/// </summary>
		public override Uri GetPackageUri(Uri repositoryUri, string packageName, string version) {
			return Combine(GetPackageRootUri(repositoryUri, packageName), version);
		}

		/// <summary>
		/// Returns "{repository}/{package}".
		/// </summary>
		public override Uri GetPackageRootUri(Uri repositoryUri, string packageName) {
			return Combine(repositoryUri, packageName);
		}

		/// <summary>
		/// Returns "{repository}/{package}", where the flat layout keeps the versions.
		/// </summary>
		public override Uri GetPackageBranchesUri(Uri repositoryUri, string packageName) {
			return GetPackageRootUri(repositoryUri, packageName);
		}

		#endregion

	}
}
