/*
 * Declares a source for the temp directory path.
 */
namespace DorraVex.Core
{
	internal interface ITempDirectoryInfo
	{

		string GetTempDirectoryPath();
	}
}
