/*
 * Declares a locker for package elements. Both the lock and unlock methods follow the Try pattern,
 * returning bool and giving a message through an out string.
 */
namespace DorraVex.Core
{
	using System.Collections.Generic;
	using DorraVex.Core.Packages;

	internal interface IPackageElementLocker
	{
		bool TryLockElements(IEnumerable<PackageElementInfo> packageElements, out string errorMessage);

		bool TryUnlockElements(IEnumerable<PackageElementInfo> packageElements, out string message);
	}
}
