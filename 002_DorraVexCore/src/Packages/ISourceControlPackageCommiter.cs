/*
 * Declares committing a package to source control from a copy path, with an optional message and a
 * save type defaulting to Native; returns an int.
 */
namespace DorraVex.Core.Packages
{
	using DorraVex.Common;
	using DorraVex.Core.Configuration;

	internal interface ISourceControlPackageCommiter
	{
        #region Methods : Public

        int CommitPackage(SysPackage package, string packagesCopyPath, string commitMessage = null, SourceControlSaveType sourceControlSaveType = SourceControlSaveType.Native);

        /// <summary>
        /// This overload also takes a Package descriptor.
        /// </summary>
        int CommitPackage(SysPackage package, Package packageDescriptor, string packagesCopyPath, string commitMessage = null,
            SourceControlSaveType sourceControlSaveType = SourceControlSaveType.Native);

        #endregion Methods : Public
    }
}
