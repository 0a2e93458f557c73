namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;

	#region Interface: IPackageStorageItemErrors

	/// <summary>
	/// Errors of the items of package storages.
	/// </summary>
	internal interface IPackageStorageItemErrors : IEnumerable<PackageStorageItemError>
	{

		/// <summary>
		/// Checks whether an item with the unique identifier <paramref name="uid"/> has an error.
		/// </summary>
		bool Contains(Guid uid);

	}

	#endregion

}
