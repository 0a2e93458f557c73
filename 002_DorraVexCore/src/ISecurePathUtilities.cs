/*
 * Declares a utility that removes local paths from a message.
 */
namespace DorraVex.Core
{
	internal interface ISecurePathUtilities
	{
		string RemoveLocalPath(string message);
	}
}
