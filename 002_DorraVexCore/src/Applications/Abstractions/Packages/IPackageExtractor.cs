/*
 * Declares the contract that extracts an archive file into a target path.
 */
namespace DorraVex.Core.Applications.Abstractions.Packages
{
	internal interface IPackageExtractor
	{
		void Extract(string archiveFilePath, string extractPath);
	}
}
