/*
 * Distinguishes assembly items from source items in package content.
 */
namespace DorraVex.Core.Packages
{
	internal enum PackageContentItemType
	{
		Assembly,
		Source
	}
}
