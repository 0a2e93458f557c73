/*
 * Builds a package schema data descriptor from the database. GetPackageSchemaDataByUId first reads
 * the SysPackageSchemaData row with its schema and package, then reads its
 * SysPackageSchemaDataColumn rows and attaches them. Column names and data value types are not
 * taken from those rows. They come from the entity schema loaded from metadata for that schema and
 * package, so the header must be read before the columns.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;

	internal class SchemaDataDBProvider : ISchemaDataProvider
	{
		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initialize new instance of <see cref="SchemaDataDBProvider"></see>.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public SchemaDataDBProvider(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Private

		private PackageSchemaDataColumnDescriptor[] GetPackageSchemaDataColumns(PackageSchemaDataDescriptor descriptor) {
			SystemEntitySchemaManager entitySchemaManager = _userConnection.SystemEntitySchemaManager;
			var esq = new EntitySchemaQuery(entitySchemaManager, "SysPackageSchemaDataColumn");
			esq.AddAllSchemaColumns();

			esq.Filters.Add(esq.CreateFilterWithParameters(FilterComparisonType.Equal, "SysPackageSchemaData.UId", descriptor.UId));

			// Each column descriptor starts with an empty name and an empty data value type, and
			// both are filled in below.
			var result = esq.GetEntityCollection(_userConnection)
				.Select(dataColumn => new PackageSchemaDataColumnDescriptor(
					dataColumn.GetTypedColumnValue<Guid>("PackageSchemaColumnUId"),
					dataColumn.GetTypedColumnValue<bool>("IsForceUpdate"),
					dataColumn.GetTypedColumnValue<bool>("IsKey"), 
					"", 
					default(Guid))
				).ToArray();

			// Uses the Schema and Package already set on the descriptor by
			// GetPackageSchemaDataInfoByUId.
			var entitySchema = entitySchemaManager.GetInstanceFromMetaData(
				descriptor.Schema.UId, _userConnection, descriptor.Package.UId);

			// A column UId not found in the entity schema keeps its empty name and type instead of
			// causing a failure.
			result.ForEach(cd => {
				var columnDescriptor = entitySchema.Columns.FindByUId(cd.ColumnUId);
				if (columnDescriptor != null) {
					cd.ColumnName = columnDescriptor.Name;
					cd.DataValueTypeUId = columnDescriptor.DataValueTypeUId;
				}
			});
			return result;
		}

		private PackageSchemaDataDescriptor GetPackageSchemaDataInfoByUId(Guid uId) {
			ValidateUtilities.CheckArgumentEmpty(uId, "uId");
			var esq = new EntitySchemaQuery(_userConnection.SystemEntitySchemaManager, "SysPackageSchemaData");
			foreach (var columnName in new[] { "Name", "InstallType", "IsLocked", "IsChanged", "ModifiedOn" }) {
				esq.AddColumn(columnName);
			}
			// The names the query assigns to these joined-path columns are kept, because values
			// are read back by those names rather than by the path.
			string schemaUIdColumnName = esq.AddColumn("SysSchema.UId").Name;
			string schemaNameColumnName = esq.AddColumn("SysSchema.Name").Name;
			string packageUIdColumnName = esq.AddColumn("SysPackage.UId").Name;
			string packageNameColumnName = esq.AddColumn("SysPackage.Name").Name;

			esq.Filters.Add(esq.CreateFilterWithParameters(FilterComparisonType.Equal, "UId", uId));

			var entityCollection = esq.GetEntityCollection(_userConnection);
			// When no row matches, ItemNotFoundException is thrown carrying the requested UId;
			// when several match, only the first is used.
			if (!entityCollection.Any()) {
				throw new ItemNotFoundException(
					(string)new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.SchemaDataByUIdNotFound"), uId.ToString());
			}
			var dataEntity = entityCollection.First();

			return new PackageSchemaDataDescriptor {
				UId = uId,
				Name = dataEntity.GetTypedColumnValue<string>("Name"),
				InstallType = dataEntity.GetTypedColumnValue<SysPackageSchemaDataInstallType>("InstallType"),
				IsLocked = dataEntity.GetTypedColumnValue<bool>("IsLocked"),
				IsModifiedByUser = dataEntity.GetTypedColumnValue<bool>("IsChanged"),
				ModifiedOnUtc = DateTime.SpecifyKind(dataEntity.GetTypedColumnValue<DateTime>("ModifiedOn"), 
						DateTimeKind.Utc),
				Schema = new SchemaDescriptor(
					dataEntity.GetTypedColumnValue<Guid>(schemaUIdColumnName), 
					dataEntity.GetTypedColumnValue<string>(schemaNameColumnName)),
				Package = new Package(
					dataEntity.GetTypedColumnValue<Guid>(packageUIdColumnName), 
					dataEntity.GetTypedColumnValue<string>(packageNameColumnName))
			};
		}

		#endregion

		#region Methods: Public

		public SysPackageSchemaData FindSysPackageSchemaData(Guid id) {
			var sysPackageSchemaData = new SysPackageSchemaData(_userConnection);
			// Returns null, rather than an unfetched entity, when no record with that id is found.
			return sysPackageSchemaData.FetchFromDB(id) ? sysPackageSchemaData : null;
		}

		public PackageSchemaDataDescriptor GetPackageSchemaDataByUId(Guid uid) {
			ValidateUtilities.CheckArgumentEmpty(uid, "uid");
			PackageSchemaDataDescriptor descriptor = GetPackageSchemaDataInfoByUId(uid);
			// Columns are added one at a time through the descriptor's AddColumn, in the order the
			// query returned them.
			GetPackageSchemaDataColumns(descriptor).ForEach(descriptor.AddColumn);
			return descriptor;
		}

		#endregion
	}
} 
