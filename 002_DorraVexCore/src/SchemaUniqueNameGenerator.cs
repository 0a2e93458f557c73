/*
 * Produces schema names and captions that do not clash with the ones already stored for one
 * manager in one workspace. Each public method reads the existing values once and passes them to
 * CreateUniqueItem. For names that read is a raw Select, and for captions it is a localized
 * SysSchema query. CreateUniqueItem builds candidates from the prefix until it finds one that is
 * not in the list. Names use either a counter or a random seven-character suffix, as
 * UseNameRandomGenerator decides; captions always use a counter.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	internal class SchemaUniqueNameGenerator : ISchemaUniqueNameGenerator
	{
		/// <summary>
		/// Used only on the caption path: for the entity schema manager, the culture list and its
		/// own DB connection. Names are read through _queryExecutor instead.
		/// </summary>
		private readonly SystemUserConnection _userConnection;
		private readonly IQueryExecutor _queryExecutor;

		/// <summary>
		/// Each instance starts from the global setting, and because the property is settable one
		/// generator can switch between sequential and random names.
		/// </summary>
		internal bool UseNameRandomGenerator { get; set; } = GlobalAppSettings.UseSchemaUniqueNameRandomGenerator;

		public SchemaUniqueNameGenerator(SystemUserConnection userConnection, ISystemQueryExecutor queryExecutor)
		{
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			ValidateUtilities.CheckArgumentNull(queryExecutor, nameof(queryExecutor));

			_userConnection = userConnection;
			_queryExecutor = queryExecutor;
		}

		private string CreateUniqueItem(string prefix, string managerName, Guid workspaceId,
										Func<string, Guid, List<string>> getExistingItems,
										string format, bool useRandomGenerator)
		{
			ValidateUtilities.CheckArgumentNullOrEmpty(prefix, "prefix");
			ValidateUtilities.CheckArgumentNullOrEmpty(managerName, "managerName");
			ValidateUtilities.CheckArgumentEmpty(workspaceId, "workspaceId");

			// The existing values are fetched once, before the loop, and every candidate is
			// checked against this one list with an ordinal, case-sensitive comparison.
			List<string> existingItemNames = getExistingItems(managerName, workspaceId);
			int num = 0;
			string uniqueItemName;
			do {
				// The counter starts at 1. With prefix "UsrPage" and existing names "UsrPage1" and
				// "UsrPage2", the loop tries 1 and 2 and returns "UsrPage3". In random mode the
				// counter only counts attempts, and each pass draws a new suffix.
				num++;
				string serialNumber = useRandomGenerator
					? GetRandomString()
					: num.ToString(CultureInfo.InvariantCulture);

				uniqueItemName = string.Format(format, prefix, serialNumber);
			} while (existingItemNames.Contains(uniqueItemName, StringComparer.Ordinal));

			return uniqueItemName;
		}

		private List<string> GetExistingSchemaCaptions(string managerName, Guid workspaceId)
		{
			Select select = CreateSchemaCaptionsQuery(managerName, workspaceId)
				.GetSelectQuery(_userConnection);
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
			using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
				// Every Caption value is copied into the list while the connection and the reader
				// are open; both are disposed when the block ends.
				return new List<string>(dataReader.GetAllColumnValues<string>("Caption"));
			}
		}

		private EntitySchemaQuery CreateSchemaCaptionsQuery(string managerName, Guid workspaceId)
		{
			// Admin rights are turned off and localization is on, so Caption is read as a
			// localized value for the culture chosen in SetQueryLocalization.
			var entitySchemaQuery = new EntitySchemaQuery(_userConnection.SystemEntitySchemaManager, "SysSchema") {
				UseAdminRights = false,
				UseLocalization = true
			};
			SetQueryLocalization(entitySchemaQuery);
			entitySchemaQuery.AddColumn("Caption");

			IEntitySchemaQueryFilterItem filterByManagerName =
				entitySchemaQuery.CreateFilterWithParameters(FilterComparisonType.Equal,
					"ManagerName", managerName);
			IEntitySchemaQueryFilterItem filterByWorkspace =
				entitySchemaQuery.CreateFilterWithParameters(FilterComparisonType.Equal,
					"SysPackage.SysWorkspace.Id", workspaceId);

			entitySchemaQuery.Filters.Add(filterByManagerName);
			entitySchemaQuery.Filters.Add(filterByWorkspace);

			return entitySchemaQuery;
		}

		private void SetQueryLocalization(EntitySchemaQuery query)
		{
			CultureInfo cultureInfo = GeneralResourceStorage.CurrentCulture;
			Dictionary<Guid, string> cultures = Configuration.SysCulture.GetSysCultures(_userConnection);
			var currentCultureName = cultureInfo.Name;
			// The current resource culture is matched by name, such as "en-US", against the
			// registered system cultures, and its id is applied only when the found key is not
			// empty.
			KeyValuePair<Guid, string> currentCulture = cultures.Find(
				culture => culture.Value == currentCultureName);

			var currentCultureId = currentCulture.Key;
			if (currentCultureId.IsNotEmpty()) {
				query.SetLocalizationCultureId(currentCultureId);
			}
		}

		private List<string> GetExistingSchemaNames(string managerName, Guid workspaceId)
		{
			var schemaNames = new List<string>();
			// Applies the same two filters as the caption query, but on raw tables: SysSchema is
			// joined to SysPackage by SysPackageId, and the manager name and workspace id are
			// passed as parameters.
			var select = new Select()
				.Column("SysSchema", "Name")
				.From("SysSchema")
				.InnerJoin("SysPackage")
					.On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
				.Where("SysSchema", "ManagerName").IsEqual(Column.Parameter(managerName))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(workspaceId)) as Select;

			_queryExecutor.ExecuteReader(select,
				reader => schemaNames.AddRange(reader.GetAllColumnValues<string>("Name")));

			return schemaNames;
		}

		private static string GetRandomString()
		{
			// Takes the first seven characters of the default Guid text, which are hex digits, for
			// example "3f2a9c1".
			return Guid.NewGuid().ToString().Substring(0, 7);
		}

		public string CreateCaption(string prefix, string managerName, Guid workspaceId)
		{
			// Captions separate the prefix and the number with a space, so prefix "Page" gives
			// "Page 1", then "Page 2" and so on.
			return CreateUniqueItem(prefix, managerName, workspaceId, GetExistingSchemaCaptions, "{0} {1}", false);
		}

		public string CreateName(string prefix, string managerName, Guid workspaceId)
		{
			// A random suffix is joined with an underscore ("Usr_3f2a9c1"), while a counter is
			// appended directly ("Usr1").
			string format = UseNameRandomGenerator ? "{0}_{1}" : "{0}{1}";
			return CreateUniqueItem(prefix, managerName, workspaceId, GetExistingSchemaNames,
				format, UseNameRandomGenerator);
		}
	}
}
