/*
 * Extends the database package storage so that, after the base save, the checksums of every schema
 * whose save produced an item error are cleared through the injected checksum generator. The base
 * is built with the connection's workspace id and a file content storage.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DesignMode;
	using System.Linq;

	/// <summary>
	/// Представляет данные, которые содержит структура пакета(файловая и БД):
	/// схемы, их тела и ресурсы, вшитые ресурсы и т.д.
	/// </summary>
	internal class PackageFileDesignModeDBStorage : PackageDBStorage
	{
		private readonly IChecksumGenerator _checksumGenerator;

		public PackageFileDesignModeDBStorage(AppConnection appConnection, PackageInstallUtilities installUtilities,
			ISchemaContentSaver schemaContentSaver, IChecksumGenerator checksumGenerator)
				: base(appConnection, appConnection.WorkspaceId, installUtilities, schemaContentSaver,
					CreateFileContentStorage()) {
			ValidateUtilities.CheckDependencyNull(checksumGenerator, "checksumGenerator");
			_checksumGenerator = checksumGenerator;
		}

		private void ClearBrokenSchemasChecksums() {
			// Only errors whose descriptor is a schema are used, and each schema UId is turned
			// into its id through SchemaUIdToIdMap. The query is lazy, so the mapping happens when
			// ClearChecksums enumerates it.
			IEnumerable<Guid> brokenSchemasIds = ItemErrors
				.Where(error => error.Descriptor is SchemaDescriptor)
				.Select(error => SchemaUIdToIdMap[error.Descriptor.UId]);
			_checksumGenerator.ClearChecksums(brokenSchemasIds);
		}

		public override bool Save(IPackageContentProvider packageContentProvider) {
			bool resultOfSave = base.Save(packageContentProvider);
			// Runs whether the base save returned true or false, so the checksums of broken
			// schemas are cleared even when the save fails. The base result is passed back
			// unchanged.
			ClearBrokenSchemasChecksums();
			return resultOfSave;
		}
	}
}
