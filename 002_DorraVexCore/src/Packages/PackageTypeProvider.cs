/*
 * Caches the package type for each package UId in the system connection's workspace. The first
 * lookup lazily loads every SysPackage row of the workspace into a concurrent dictionary. A miss
 * falls back to a single-row query run under a lock, and its result is cached as well. ResetCache
 * swaps in a new Lazy, so the next lookup reloads the whole map.
 */
namespace DorraVex.Core.Packages
{

	#region Using Directives.

	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;

	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using Query = DB.Query;

	#endregion

	/// <summary>
	/// Provides the methods for working with package type.
	/// </summary>
	internal class PackageTypeProvider : IPackageTypeProvider
	{
		#region Fields: Private

		private readonly UserConnection _systemUserConnection;
		private readonly Lazy<CachedQuery> _packagesTypesQuery;
		private readonly Lazy<CachedQuery> _packageTypeQuery;
		private readonly object _getPackageTypeLock = new object();

		#endregion

		#region Constructors: Public

		public PackageTypeProvider(UserConnection systemUserConnection) {
			ValidateUtilities.CheckArgumentNull(systemUserConnection, "systemUserConnection");
			_systemUserConnection = systemUserConnection;
			_uidToPackageType = new Lazy<ConcurrentDictionary<Guid, PackageType>>(GetUIdToPackageType);
			_packagesTypesQuery = new Lazy<CachedQuery>(InitPackagesTypeQueryQuery);
			_packageTypeQuery = new Lazy<CachedQuery>(InitPackageTypeQueryQuery);
		}

		#endregion

		#region Properties: Private

		private Lazy<ConcurrentDictionary<Guid, PackageType>> _uidToPackageType;
		private ConcurrentDictionary<Guid, PackageType> UIdToPackageType => _uidToPackageType.Value;

		#endregion

		#region Methods: Private

		private CachedQuery InitPackagesTypeQueryQuery() {
			return (new Select(_systemUserConnection)
			   .Column("UId")
			   .Column("Type")
			   .From("SysPackage")
			   .Where("SysWorkspaceId").IsEqual(new QueryParameter(_systemUserConnection.Workspace.Id)) as Select)
				.AsCached();
		}

		/// <summary>
		/// Same query as the bulk one, narrowed to one package by the PackageUId parameter.
		/// </summary>
		private CachedQuery InitPackageTypeQueryQuery() {
			return (new Select(_systemUserConnection)
			   .Column("UId")
			   .Column("Type")
			   .From("SysPackage")
			   .Where("SysWorkspaceId").IsEqual(new QueryParameter(_systemUserConnection.Workspace.Id))
			   .And("UId").IsEqual(QueryParameter.Guid("PackageUId")) as Select)
				.AsCached();
		}

		/// <summary>
		/// Gets information about package type from data base.  
		/// </summary>
		private ConcurrentDictionary<Guid, PackageType> GetUIdToPackageType() {
			var uidToPackageType = new Dictionary<Guid, PackageType>();
			CachedQuery query = _packagesTypesQuery.Value;
			QueryParameterCollection queryParameters = query.GetParameters();
			// Dictionary.Add throws on a repeated UId, so one row per UId is expected.
			query.Execute(queryParameters, reader => {
				var uid = reader.GetColumnValue<Guid>("UId");
				PackageType packageType = reader.GetColumnValue<PackageType>("Type");
				uidToPackageType.Add(uid, packageType);
			});
			return new ConcurrentDictionary<Guid, PackageType>(uidToPackageType);
		}

		private PackageType GetPackageTypeFromDB(Guid packageUId) {
			// Returns the type's default value when no row matches, and that value is cached too.
			return _packageTypeQuery.Value.ReadAll<PackageType>("Type", new { PackageUId = packageUId }).FirstOrDefault();
		}

		private PackageType GetPackageTypeFromDbAndSetToCache(Guid packageUId) {
			lock (_getPackageTypeLock) {
				// Checked again inside the lock so that concurrent misses query the database only
				// once.
				if (UIdToPackageType.TryGetValue(packageUId, out PackageType packageType)) {
					return packageType;
				}
				packageType = GetPackageTypeFromDB(packageUId);
				UIdToPackageType.AddOrUpdate(packageUId, packageType, (_, oldValue) => packageType);
				return packageType;
			}
		}
		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public PackageType GetPackageType(Guid packageUId) {
			// Lock-free fast path for cached UIds.
			if (UIdToPackageType.TryGetValue(packageUId, out PackageType packageType)) {
				return packageType;
			}
			return GetPackageTypeFromDbAndSetToCache(packageUId);
		}

		/// <summary>
		/// Resets package type cache.
		/// </summary>
		public void ResetCache() => _uidToPackageType =
			new Lazy<ConcurrentDictionary<Guid, PackageType>>(GetUIdToPackageType);
		#endregion
	}

}
