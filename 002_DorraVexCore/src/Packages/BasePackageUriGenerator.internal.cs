/*
 * Abstract base for building a package's remote URIs (versioned, root and branches); BranchesName
 * and TagsName are the folder names appended under a package root.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	internal abstract class BasePackageUriGenerator
	{

		#region Constants: Public

		public const string BranchesName = "branches";
		public const string TagsName = "tags";

		#endregion

		#region Methods: Public

		public abstract Uri GetPackageUri(Uri repositoryUri, string packageName, string version);
		public abstract Uri GetPackageRootUri(Uri repositoryUri, string packageName);
		public abstract Uri GetPackageBranchesUri(Uri repositoryUri, string packageName);
		
		#endregion

	}
}
