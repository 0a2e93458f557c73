/*
 * Keeps database checksums of package schemas and schema resources in step with their content. A
 * schema checksum is the MD5 hash of the schema's design-mode folder; it is written to SysSchema
 * and IsChanged is reset. A resource checksum is the MD5 hash of the resource bytes; it is stored
 * in SysPackageResourceChecksum and replaces any row for the same package, schema and culture.
 * ClearChecksums blanks the checksum of the given SysSchema rows. Each query has its parameters
 * initialized before it is run through the shared query executor.
 */
using DorraVex.Common;
using DorraVex.Common.Hash;
using DorraVex.Core.DB;
using DorraVex.Core.DesignMode;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorraVex.Core.Packages
{
	internal class ChecksumGenerator : IChecksumGenerator
	{
		#region Fields: Private

		private readonly IQueryExecutor _queryExecutor;
		private readonly IHashProvider _hashProvider;

		#endregion

		#region Constructors: Public

		public ChecksumGenerator(IQueryExecutor queryExecutor, IHashProvider hashProvider) {
			ValidateUtilities.CheckDependencyNull(queryExecutor, nameof(queryExecutor));
			ValidateUtilities.CheckDependencyNull(hashProvider, nameof(hashProvider));
			_queryExecutor = queryExecutor;
			_hashProvider = hashProvider;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Removes the existing row for this package, schema and culture, so the insert that
		/// follows leaves a single row for that combination.
		/// </summary>
		private void ClearCurrentChecksum(Guid packageId, Guid schemaId, Guid cultureId) {
			var delete = new Delete()
				.From("SysPackageResourceChecksum")
				.Where("SysPackageId")
				.IsEqual(Column.Parameter(packageId))
				.And("SysSchemaId")
				.IsEqual(Column.Parameter(schemaId))
				.And("SysCultureId")
				.IsEqual(Column.Parameter(cultureId));
			delete.InitializeParameters();
			_queryExecutor.Execute(delete);
		}

		private void InsertActualChecksum(Guid packageId, Guid schemaId, Guid cultureId, Guid userId, 
				string managerName, byte[] resource) {

			var checksum = _hashProvider.GetMD5HashByByteArray(resource);
			var insert = new Insert()
				.Into("SysPackageResourceChecksum")
				.Set("SysPackageId", Column.Parameter(packageId))
				.Set("SysSchemaId", Column.Parameter(schemaId))
				.Set("SysCultureId", Column.Parameter(cultureId))
				.Set("CreatedById", Column.Parameter(userId))
				.Set("ResourceManager", Column.Parameter(managerName))
				.Set("Checksum", Column.Parameter(checksum))
				.Set("IsChanged", Column.Parameter(false));
			insert.InitializeParameters();
			_queryExecutor.Execute(insert);
		}
		
		#endregion

		#region Methods: Public

		/// <summary>
		/// Hashes the files in the folder built from the package and schema names, then stores the
		/// hash and clears IsChanged on the SysSchema row with this id.
		/// </summary>
		public void UpdateSchemaChecksum(string packageName, string schemaName, Guid schemaId) {
			var schemaFilesPath = FileDesignModePathBuilder.GetSchemaDirectory(packageName, schemaName);
			var checksum = _hashProvider.GetMD5HashByFolder(schemaFilesPath, false);
			var update = new Update("SysSchema")
				.Set("Checksum", Column.Parameter(checksum))
				.Set("IsChanged", Column.Parameter(false))
				.Where("Id")
				.IsEqual(Column.Parameter(schemaId));
			update.InitializeParameters();
			_queryExecutor.Execute(update);
		}

		public void UpdateResourceChecksum(Guid packageId, Guid schemaId, Guid cultureId, Guid userId, 
				string managerName, byte[] resource) {
			
			// The delete must run before the insert; in the reverse order the fresh row would be
			// removed.
			ClearCurrentChecksum(packageId, schemaId, cultureId);
			InsertActualChecksum(packageId, schemaId, cultureId, userId, managerName, resource);
		}

		public void ClearChecksums(IEnumerable<Guid> ids) {
			// Null or empty input returns early, so no update is issued.
			if (ids.IsNullOrEmpty()) {
				return;
			}
			var sysSchemaUIdParameters = ids.Select(e => Column.Parameter(e));
			Update updateChecksum = new Update("SysSchema")
				.Set("Checksum", Column.Parameter(string.Empty))
				.Where("Id").In(sysSchemaUIdParameters) as Update;
			updateChecksum.InitializeParameters();
			_queryExecutor.Execute(updateChecksum);
		}

		#endregion

	}
}
