/*
 * Declares a utility that removes local paths from a string.
 */
namespace DorraVex.Core
{
	internal interface ISecurityUtilities
	{
		string RemoveLocalPath(string stringWithLocalPath);
	}
}
