/*
 * Reads localized resource rows from SysLocalizableValue for the current workspace, joined to
 * their package and schema, and passes each row as a ResourceData to a callback. Both public
 * methods build a base select with CreateBaseSelect, narrow it with AddSelectFilters and may wrap
 * it in CreateOrderedByPackageResourcesSelect, which orders rows by package level and position.
 * ReadResources then keeps only the first row seen for each key, culture and schema, so the row
 * order decides which package's value is kept. Callbacks run only after the reader has been fully
 * consumed.
 */
namespace DorraVex.Core.ResourceProviders {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	internal class HierarchySchemaResourceReader : IHierarchySchemaResourceReader
	{
		#region Constants: Private

		private const string SchemaIdColumn = "SchemaId";
		private const string SchemaUIdColumn = "SchemaUId";
		private const string SchemaNameColumn = "SchemaName";
		private const string PackageNameColumn = "PackageName";
		private const string PackageIdColumn = "PackageId";
		private const string CultureIdColumn = "CultureId";
		private const string ModifiedOnColumn = "ModifiedOn";
		private const string KeyColumn = "Key";
		private const string ValueColumn = "Value";
		private const string ResourceTypeColumn = "ResourceType";
		private const string ImageDataColumn = "ImageData";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Supplies the workspace Id that CreateBaseSelect uses to restrict every query to packages
		/// of that workspace.
		/// </summary>
		private readonly IAppInfo _appInfo;
		private readonly IQueryExecutor _queryExecutor;

		#endregion

		#region Constructors: Public

		public HierarchySchemaResourceReader(IQueryExecutor queryExecutor, IAppInfo appInfo) {
			ValidateUtilities.CheckArgumentNull(queryExecutor, "queryExecutor");
			ValidateUtilities.CheckArgumentNull(appInfo, "appInfo");
			_queryExecutor = queryExecutor;
			_appInfo = appInfo;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Buffers kept rows in a list and drops a row whose key, culture and schema Id match one
		/// already kept; e.g. with rows (Caption, culture C, schema S) from a level 3 package and
		/// then from a level 1 package, only the level 3 value is kept. The duplicate check scans
		/// the whole list for every row, so cost grows with the square of the row count.
		/// </summary>
		private void ReadResources(IDataReader dataReader, Action<ResourceData> resourceDataAction) {
			var resources = new List<ResourceData>();
			while (dataReader.Read()) {
				string key = DBUtilities.GetColumnValue<string>(dataReader, KeyColumn);
				Guid cultureId = DBUtilities.GetColumnValue<Guid>(dataReader, CultureIdColumn);
				Guid schemaId = DBUtilities.GetColumnValue<Guid>(dataReader, SchemaIdColumn);
				bool isDuplicatedResource = resources.Exists(resource => resource.ResourceName == key
						&& resource.CultureId == cultureId
						&& resource.SchemaId == schemaId
				);
				if (!isDuplicatedResource) {
					// The remaining columns are read only for rows that are kept, skipping the
					// work for duplicates.
					Guid schemaUId = DBUtilities.GetColumnValue<Guid>(dataReader, SchemaUIdColumn);
					string schemaName = DBUtilities.GetColumnValue<string>(dataReader, SchemaNameColumn);
					string packageName = DBUtilities.GetColumnValue<string>(dataReader, PackageNameColumn);
					string value = DBUtilities.GetColumnValue<string>(dataReader, ValueColumn);
					DateTime modifiedOn = DBUtilities.GetColumnValue<DateTime>(dataReader, ModifiedOnColumn);
					Guid packageId = DBUtilities.GetColumnValue<Guid>(dataReader, PackageIdColumn);
					var resourceType = DBUtilities.GetColumnValue<LocalizableResourceType>(dataReader, ResourceTypeColumn);
					var imageData = DBUtilities.GetColumnValue<byte[]>(dataReader, ImageDataColumn);
					var resourceData = new ResourceData {
						SchemaId = schemaId,
						SchemaUId = schemaUId,
						SchemaName = schemaName,
						PackageName = packageName,
						PackageId = packageId,
						CultureId = cultureId,
						ModifiedOn = modifiedOn,
						ResourceName = key,
						Value = value,
						ResourceType = resourceType,
						ImageData = imageData
					};
					resources.Add(resourceData);
				}
			}
			// Callbacks are invoked after the reader loop ends, in the order the rows were kept;
			// an empty result calls the callback zero times.
			resources.ForEach(resourceDataAction);
		}

		/// <summary>
		/// Applies filters to select request.
		/// </summary>
		/// <param name="select">Select.</param>
		/// <param name="resourceFilters">Filters.</param>
		private void AddSelectFilters(Select select, ResourceFilters resourceFilters) {
			// Each filter is added only when set: a null or empty name, a ModifiedFrom of
			// DateTime.MinValue, a null resource type and a null or empty id list leave the select
			// unchanged. Conditions refer to the LocalizableValue and SysSchema aliases, so they
			// must be applied to the base select before it is wrapped.
			string schemaName = resourceFilters.SchemaName;
			if (schemaName.IsNotNullOrEmpty()) {
				select.And("SysSchema", "Name").IsEqual(Column.Parameter(schemaName));
			}
			string resourceName = resourceFilters.ResourceName;
			if (resourceName.IsNotNullOrEmpty()) {
				select.And("LocalizableValue", KeyColumn).IsEqual(Column.Parameter(resourceName));
			}
			DateTime modifiedFrom = resourceFilters.ModifiedFrom;
			// ModifiedFrom is inclusive, matching values modified at or after that moment.
			if (modifiedFrom > DateTime.MinValue) {
				select.And("LocalizableValue", ModifiedOnColumn).IsGreaterOrEqual(Column.Parameter(modifiedFrom));
			}
			LocalizableResourceType? resourceType = resourceFilters.ResourceType;
			if (resourceType != null) {
				select.And("LocalizableValue", ResourceTypeColumn).IsEqual(Column.Parameter(resourceType.Value));
			}
			IEnumerable<Guid> schemaIds = resourceFilters.SchemaIds;
			if (!schemaIds.IsNullOrEmpty()) {
				// A single id becomes an equality condition instead of an IN list with one
				// parameter.
				if (schemaIds.Count() == 1) {
					Guid schemaId = schemaIds.First();
					select.And("LocalizableValue", "SysSchemaId").IsEqual(Column.Parameter(schemaId));
				} else {
					select.And("LocalizableValue", "SysSchemaId").In(Column.Parameters(schemaIds));
				}
			}
		}

		private Select CreateBaseSelect() {
			// The workspace Id is passed as a query parameter rather than written into the SQL
			// text.
			QueryColumnExpression workspaceId = Column.Parameter(_appInfo.WorkspaceId);
			// Inner joins drop any value whose package or schema row is missing; the aliases given
			// here are the column names ReadResources reads back, so renaming one requires
			// changing both places.
			var baseResourceSelect = new Select()
				.Column("LocalizableValue", "SysSchemaId").As(SchemaIdColumn)
				.Column("SysSchema", "UId").As(SchemaUIdColumn)
				.Column("SysSchema", "Name").As(SchemaNameColumn)
				.Column("SysPackage", "Name").As(PackageNameColumn)
				.Column("LocalizableValue", "SysPackageId").As(PackageIdColumn)
				.Column("LocalizableValue", "SysCultureId").As(CultureIdColumn)
				.Column("LocalizableValue", ModifiedOnColumn).As(ModifiedOnColumn)
				.Column("LocalizableValue", KeyColumn).As(KeyColumn)
				.Column("LocalizableValue", ValueColumn).As(ValueColumn)
				.Column("LocalizableValue", ResourceTypeColumn).As(ResourceTypeColumn)
				.Column("LocalizableValue", ImageDataColumn).As(ImageDataColumn)
				.From("SysLocalizableValue").WithHints(new NoLockHint()).As("LocalizableValue")
					.InnerJoin("SysPackage").WithHints(new NoLockHint())
					.On("SysPackage", "Id").IsEqual("LocalizableValue", "SysPackageId")
					.InnerJoin("SysSchema").WithHints(new NoLockHint())
					.On("SysSchema", "Id").IsEqual("LocalizableValue", "SysSchemaId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(workspaceId) as Select;
			return baseResourceSelect;
		}

		/// <summary>
		/// Wraps the filtered select as the derived table ResourceSelect and orders it by package
		/// level descending, then package position descending, then package name ascending. A
		/// package's level is the maximum Level among SysPackageHierarchy rows whose
		/// BaseSysPackageId is that package, so packages with a deeper hierarchy come first and
		/// their values win in ReadResources.
		/// </summary>
		private Select CreateOrderedByPackageResourcesSelect(Select baseResourceSelect) {
			var noLockHint = new NoLockHint();
			// Without the global setting, the level is a correlated subquery evaluated against
			// each resource row's package Id.
			if (!GlobalAppSettings.UseNewHierarchicalResourcesQuery) {
				var maxLevelSubquery = new Select().Column(Func.Max("SysPackageHierarchy", "Level"))
						.From("SysPackageHierarchy").WithHints(noLockHint)
					.Where("SysPackageHierarchy", "BaseSysPackageId").IsEqual("ResourceSelect", PackageIdColumn) as Select;
				Select query = new Select()
					.Column("SysPackage", "Position").As("PackagePosition")
					.Column(maxLevelSubquery).As("PackageLevel")
					.Column("ResourceSelect", SchemaIdColumn).As(SchemaIdColumn)
					.Column("ResourceSelect", SchemaUIdColumn).As(SchemaUIdColumn)
					.Column("ResourceSelect", SchemaNameColumn).As(SchemaNameColumn)
					.Column("ResourceSelect", PackageNameColumn).As(PackageNameColumn)
					.Column("ResourceSelect", PackageIdColumn).As(PackageIdColumn)
					.Column("ResourceSelect", CultureIdColumn).As(CultureIdColumn)
					.Column("ResourceSelect", ModifiedOnColumn).As(ModifiedOnColumn)
					.Column("ResourceSelect", KeyColumn).As(KeyColumn)
					.Column("ResourceSelect", ValueColumn).As(ValueColumn)
					.Column("ResourceSelect", ResourceTypeColumn).As(ResourceTypeColumn)
					.Column("ResourceSelect", ImageDataColumn).As(ImageDataColumn)
					.From(baseResourceSelect).As("ResourceSelect")
					.InnerJoin("SysPackage").WithHints(noLockHint)
					.On("SysPackage", "Id").IsEqual("ResourceSelect", PackageIdColumn)
					.OrderByDesc("PackageLevel")
					.OrderByDesc("PackagePosition")
					.OrderByAsc(PackageNameColumn)
					as Select;
				return query;
			} else {
				// With the setting, levels are computed per SysPackage row in a derived table,
				// PackagesWithMaxLevel, which is joined to the resources by package Id; this
				// derived table is not limited to the workspace, but the join keeps only packages
				// present in ResourceSelect.
				var maxLevelSubqueryForBasePackages = new Select().Column(Func.Max("SysPackageHierarchy", "Level"))
						.From("SysPackageHierarchy").WithHints(noLockHint)
					.Where("SysPackageHierarchy", "BaseSysPackageId").IsEqual("SysPackage", "Id") as Select;
				Select packagesWithMaxLevelSelect = new Select()
					.Column("SysPackage", "Id").As("SysPackageId")
					.Column("SysPackage", "Position").As("PackagePosition")
					.Column(maxLevelSubqueryForBasePackages).As("PackageLevel")
					.From("SysPackage").WithHints(noLockHint);
				Select query = new Select()
					.Column("PackagesWithMaxLevel", "PackagePosition").As("PackagePosition")
					.Column("ResourceSelect", SchemaIdColumn).As(SchemaIdColumn)
					.Column("ResourceSelect", SchemaUIdColumn).As(SchemaUIdColumn)
					.Column("ResourceSelect", SchemaNameColumn).As(SchemaNameColumn)
					.Column("ResourceSelect", PackageNameColumn).As(PackageNameColumn)
					.Column("ResourceSelect", PackageIdColumn).As(PackageIdColumn)
					.Column("ResourceSelect", CultureIdColumn).As(CultureIdColumn)
					.Column("ResourceSelect", ModifiedOnColumn).As(ModifiedOnColumn)
					.Column("ResourceSelect", KeyColumn).As(KeyColumn)
					.Column("ResourceSelect", ValueColumn).As(ValueColumn)
					.Column("ResourceSelect", ResourceTypeColumn).As(ResourceTypeColumn)
					.Column("ResourceSelect", ImageDataColumn).As(ImageDataColumn)
					.From(baseResourceSelect).As("ResourceSelect")
					.InnerJoin(packagesWithMaxLevelSelect).As("PackagesWithMaxLevel")
					.On("PackagesWithMaxLevel", "SysPackageId").IsEqual("ResourceSelect", PackageIdColumn)
					.OrderByDesc("PackagesWithMaxLevel", "PackageLevel")
					.OrderByDesc("PackagePosition")
					.OrderByAsc(PackageNameColumn)
					as Select;
				return query;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Retrieve hierarchical schema resource with filter.
		/// </summary>
		/// <param name="resourceFilters">Filters.</param>
		/// <param name="resourceDataAction">Resource data action.</param>
		public void ReadHierarchycalResources(ResourceFilters resourceFilters, Action<ResourceData> resourceDataAction) {
			// Filters are added before wrapping because their conditions use aliases that exist
			// only inside the base select; every call applies the package ordering.
			Select resourceSelect = CreateBaseSelect();
			AddSelectFilters(resourceSelect, resourceFilters);
			resourceSelect = CreateOrderedByPackageResourcesSelect(resourceSelect);
			_queryExecutor.ExecuteReader(resourceSelect, reader => ReadResources(reader, resourceDataAction));
		}

		/// <summary>
		/// Retrieves resources from incoming list.
		/// </summary>
		/// <param name="schemaHierarchyIds">Resource IDs list.</param>
		/// <param name="includeResourcesFromPackageId">Include resources from package ID.</param>
		/// <param name="resourceDataAction">Resource data action.</param>
		public void ReadPlainResources(IEnumerable<Guid> schemaHierarchyIds, Guid includeResourcesFromPackageId,
				Action<ResourceData> resourceDataAction) {
			ValidateUtilities.CheckArgumentNull(schemaHierarchyIds, "schemaHierarchyIds");
			ValidateUtilities.CheckArgumentNull(resourceDataAction, "resourceDataAction");
			// An empty id list returns without querying and without invoking the callback.
			if (schemaHierarchyIds.IsEmpty()) {
				return;
			}
			var resourceFilters = new ResourceFilters {
				SchemaIds = schemaHierarchyIds
			};
			// Restricts values to the packages that own the given schemas, plus, when a non-empty
			// package Id is given, that package through a UNION.
			var packageIdsSelect = new Select()
					.Column("SysPackageId")
					.From("SysSchema").WithHints(new NoLockHint()).Where("Id")
						.In(Column.Parameters(schemaHierarchyIds)) as Select;
			if (includeResourcesFromPackageId.IsNotEmpty()) {
				var metadataPackageIdSelect = new Select().Column("Id")
						.From("SysPackage").Where("SysPackage", "Id")
						.IsEqual(Column.Parameter(includeResourcesFromPackageId));
				packageIdsSelect.Union(metadataPackageIdSelect);
			}
			Select resourceSelect = CreateBaseSelect();
			// The package restriction is added to the base select with And, and AddSelectFilters
			// then also restricts rows to the given schema Ids, so both conditions must hold.
			resourceSelect.And("LocalizableValue", "SysPackageId").In(packageIdsSelect);
			AddSelectFilters(resourceSelect, resourceFilters);
			// Package ordering applies when more than one schema id or an extra package id is given.
			// Otherwise rows come in database order and the first row per key and culture is kept.
			if (schemaHierarchyIds.Count() > 1 || includeResourcesFromPackageId.IsNotEmpty()) {
				resourceSelect = CreateOrderedByPackageResourcesSelect(resourceSelect);
			}
			_queryExecutor.ExecuteReader(resourceSelect, reader => ReadResources(reader, resourceDataAction));
		}
		#endregion
	}
}
