/*
 * Creates the locker for a package storage object type from a map of factory delegates keyed by
 * that type. SQL scripts, assemblies and schema data have their own lockers. Any type not in the
 * map falls back to SchemaLocker. The map can be injected through the internal constructor;
 * otherwise it is built on first use.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;

	internal class PackageElementLockerFactory : IPackageElementLockerFactory
	{
		private Dictionary<PackageStorageObjectType, Func<UserConnection, IPackageElementLocker>> _itemFactories;
		
		internal PackageElementLockerFactory(Dictionary<PackageStorageObjectType, Func<UserConnection, IPackageElementLocker>> itemFactories) {
			_itemFactories = itemFactories;
		}
		
		public PackageElementLockerFactory() {
			InitItems();
		}

		private Dictionary<PackageStorageObjectType, Func<UserConnection, IPackageElementLocker>> ItemsFactories {
			get { 
				// Builds the default map lazily the first time it is read while the field is still
				// null.
				return _itemFactories ?? (_itemFactories = InitItems());
			}
		}

		private static Dictionary<PackageStorageObjectType, Func<UserConnection, IPackageElementLocker>> InitItems() {
			return new Dictionary<PackageStorageObjectType, Func<UserConnection, IPackageElementLocker>> {
				{ PackageStorageObjectType.SqlScript, (userConnection) => new SqlScriptLocker(userConnection, true) },
				{ PackageStorageObjectType.Assembly, (userConnection) => new AssemblyLocker(userConnection, true) },
				{ PackageStorageObjectType.SchemaData, (userConnection) => new SchemaDataLocker(userConnection, true) },
			};
		}

		/// <summary>
		/// Each call builds a new locker for the given connection, so lockers are not shared
		/// between calls.
		/// </summary>
		public IPackageElementLocker Create(UserConnection userConnection, PackageStorageObjectType storageObjectType) {
			if (!ItemsFactories.ContainsKey(storageObjectType)) {
				return new SchemaLocker(userConnection, true);
			}
			return ItemsFactories[storageObjectType].Invoke(userConnection);
		}
	}
}
