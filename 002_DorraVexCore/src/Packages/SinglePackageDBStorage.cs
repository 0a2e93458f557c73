namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	/// <summary>
	/// Represents the data storage with information about one package.
	/// </summary>
	public class SinglePackageDBStorage : PackageDBStorage
	{
		#region Fields: Private

		private readonly Guid _packageUId;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates an instance of the object <see cref="SinglePackageDBStorage"/>.
		/// </summary>
		/// <param name="appConnection">Links to applications with different workspaces.</param>
		/// <param name="workspaceId">Workspace identifier.</param>
		/// <param name="packageUId">Package unique identifier.</param>
		public SinglePackageDBStorage(AppConnection appConnection, Guid workspaceId, Guid packageUId) : base(appConnection, workspaceId) {
			// An empty identifier is rejected here, so every package filter below always compares
			// against a real package UId.
			if (packageUId.IsEmpty()) {
				throw new ArgumentNullOrEmptyException("packageUId");
			}
			_packageUId = packageUId;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Each returned schema becomes the Parent of every child whose recorded parent UId matches
		/// it, so several children sharing one parent all receive the same descriptor.
		/// </summary>
		private void SpecifyParentSchemas(IDictionary<SchemaDescriptor, Guid> schemasInfo, QueryParameter[] uids) {
			Select select = CreateSchemasSelect();
			// Only the schemas whose UIds are in this batch are read; children with no matching
			// row keep their current Parent.
			select.And("SysSchema", "UId").In(uids);
			select.ExecuteReader(dataReader => {
				var schemaDescriptor = CreateSchemaDescriptor(dataReader);
				foreach (var preSchemaInfo in schemasInfo) {
					if (preSchemaInfo.Value == schemaDescriptor.UId) {
						preSchemaInfo.Key.Parent = schemaDescriptor;
					}
				}
			});
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Adds a filter by the current package to the select.
		/// </summary>
		/// <param name="select">Select with all packages of the application.</param>
		protected override void AddLoadPackagesSchemasExtraFilters(Select select) {
			// Schema loading is limited to the one package this storage was created for.
			select.And("SysPackage", "UId").IsEqual(Column.Parameter(_packageUId));
		}

		/// <summary>
		/// Adds a filter by the current package to the select.
		/// </summary>
		/// <param name="select">Select with all packages of the application.</param>
		protected override void AddLoadPackagesDataExtraFilters(Select select) {
			// Data loading is limited to the one package this storage was created for.
			select.And("SysPackage", "UId").IsEqual(Column.Parameter(_packageUId));
		}

		/// <summary>
		/// Adds a filter by the current package to the select.
		/// </summary>
		/// <param name="select">Select with all packages of the application.</param>
		protected override void AddLoadPackagesAssembliesExtraFilters(Select select) {
			// Assembly loading is limited to the one package this storage was created for.
			select.And("SysPackage", "UId").IsEqual(Column.Parameter(_packageUId));
		}
		
		/// <inheritdoc />
		protected override void SaveDependencies() {
			foreach (var package in Packages) {
				// Unmodified packages are skipped, so their scripts, schema parents and data links
				// are not rewritten.
				if (!package.IsModified) {
					continue;
				}
				SaveSqlScriptsDependencies(package);
				SaveSchemasParent(package);
				LinkSchemasDataToSchemas(package);
			}
		}

		/// <inheritdoc />
		protected override void DeleteDependencies() {
			ClearPackagesSchemasParent();
			DeleteSqlScriptDependencies();
			ClearPackagesSchemasDataToSchemasLinks();
		}

		/// <summary>
		/// Left empty on purpose so that this storage never deletes package hierarchy rows.
		/// </summary>
		protected override void DeletePackageHierarchy() { }
		
		/// <summary>
		/// Left empty on purpose so that this storage never writes package hierarchy rows.
		/// </summary>
		protected override void UpdatePackageHierarchy(DBExecutor db) { }

		protected override void AddPackages(IEnumerable<Package> packages) {
			// If no package has this UId, Find's result is passed on to Add unchanged.
			var rootPackage = packages.Find(item => item.UId == _packageUId);
			// Only the package this storage was created for is added, replacing any entry already
			// held; all other packages are ignored.
			Add(rootPackage, replace: true);
		}

		internal override void SpecifyParentSchemas(IEnumerable<Package> source,
			IDictionary<SchemaDescriptor, Guid> childSchemaInfos) {
			// The dictionary values are the parent UIds, so a parent shared by several children is
			// sent once per child.
			var parentSchemaUIds = childSchemaInfos.Select(schema => new QueryParameter(schema.Value)).ToArray();
			if (GlobalAppSettings.SpecifyParentSchemasInChunks) {
				// Batches of 1000 keep each IN list bounded; for example 2500 UIds are sent as
				// 1000, 1000 and 500.
				for (var i = 0; i < parentSchemaUIds.Length; i += 1000) {
					var uids = parentSchemaUIds.Skip(i).Take(1000).ToArray();
					SpecifyParentSchemas(childSchemaInfos, uids);
				}
			} else {
				SpecifyParentSchemas(childSchemaInfos, parentSchemaUIds);
			}
		}

		#endregion
	}
}
