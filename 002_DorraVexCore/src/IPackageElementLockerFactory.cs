/*
 * Declares a factory that builds an element locker for a connection and storage object type.
 */
namespace DorraVex.Core
{
	using DorraVex.Core.Packages;

	internal interface IPackageElementLockerFactory
	{
		IPackageElementLocker Create(UserConnection userConnection,
			PackageStorageObjectType storageObjectType);
	}
}
