/*
 * Reads and writes schema metadata and schema content rows for one workspace through the
 * connection given to the constructor. GetMetadataConfigs and GetContentConfigs each open an
 * executor and run one select that reaches the workspace through SysPackage. They read every row
 * into config objects before returning. UpdateMetadata and CreateContent go the other way: each
 * turns a config's string into a stream and passes it as a query parameter.
 */
namespace DorraVex.Core.Metadata
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.DesignMode;

	/// <summary>
	/// Represents manager of metadata schema data.
	/// </summary>
	internal class DBSchemaDataManager : ISchemaDataProvider, ISchemaDataSaver
	{
		/// <summary>
		/// Together with the next constant, these are the only SysSchema.ManagerName values
		/// GetMetadataConfigs returns; schemas under any other manager are filtered out in SQL.
		/// </summary>
		internal const string ClientUnitSchemaManagerName = "ClientUnitSchemaManager";
		internal const string SourceCodeSchemaManagerName = "SourceCodeSchemaManager";

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="T:DBSchemaDataManager"/> class.
		/// </summary>
		/// <param name="userConnection">Database connection.</param>
		/// <exception cref="ArgumentNullException">Throws when <paramref name="userConnection"/> is null.</exception>
		public DBSchemaDataManager(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
		}
		
		#endregion

		#region Methods: Public
		
		/// <summary>
		/// Gets available list of metadata fields.
		/// </summary>
		/// <param name="workspaceId">Workspace identifier.</param>
		public IEnumerable<SchemaMetadataConfig> GetMetadataConfigs(Guid workspaceId) {
			var result = new Collection<SchemaMetadataConfig>();

			// A schema belongs to a workspace only through its package, hence the inner join; a
			// schema whose package has another workspace id, or that has no matching package row,
			// is not returned.
			var selectSchemaQuery = new Select(_userConnection)
				.Column("SysSchema", "Id")
				.Column("SysSchema", "Name")
				.Column("SysSchema", "ManagerName")
				.Column("SysSchema", "MetaData")
				.From("SysSchema")
					.InnerJoin("SysPackage").On("SysSchema", "SysPackageId").IsEqual("SysPackage", "Id")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(workspaceId))
				.And("SysSchema", "ManagerName").In(Column.Parameter(SourceCodeSchemaManagerName), Column.Parameter(ClientUnitSchemaManagerName)) as Select;

			// The reader and executor are disposed when these using blocks end, so the collection
			// is filled here and not returned lazily.
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = selectSchemaQuery.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						Stream metadata = reader.GetStreamValue("MetaData");
						// Rows whose MetaData column yields no stream are skipped, so three
						// matching schemas with one empty MetaData give two configs.
						if (metadata != null) {
							var metadataConfig = new SchemaMetadataConfig {
								SchemaId = reader.GetColumnValue<Guid>("Id"),
								SchemaName = reader.GetColumnValue<string>("Name"),
								SchemaManagerName = reader.GetColumnValue<string>("ManagerName"),
								Metadata = metadata.GetContent()
							};
							result.Add(metadataConfig);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets available list of metadata fields.
		/// </summary>
		/// <param name="workspaceId">Workspace identifier.</param>
		public IDictionary<Guid, IList<SchemaContentConfig>> GetContentConfigs(Guid workspaceId) {
			var result = new Dictionary<Guid, IList<SchemaContentConfig>>();

			// Aliased to SchemaId; a schema with several content rows, such as one per content
			// type, appears once per row.
			var selectSchemaQuery = new Select(_userConnection)
				.Column("SysSchemaContent", "SysSchemaId").As("SchemaId")
				.Column("SysSchemaContent", "Content")
				.Column("SysSchemaContent", "ContentType")
				.From("SysSchemaContent")
					.InnerJoin("SysSchema").On("SysSchemaContent", "SysSchemaId").IsEqual("SysSchema", "Id")
					.InnerJoin("SysPackage").On("SysSchema", "SysPackageId").IsEqual("SysPackage", "Id")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(workspaceId)) as Select;

			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using(IDataReader reader = selectSchemaQuery.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						var schemaId = reader.GetColumnValue<Guid>("SchemaId");
						var content = reader.GetStreamValue("Content");
						var contentType = reader.GetColumnValue<SchemaContentType>("ContentType");
						// A null Content column becomes an empty string, so each returned config
						// has non-null Content.
						var contentString = (content != null) ? content.GetContent() : string.Empty;
						var contentConfig = new SchemaContentConfig {
							SchemaId = schemaId,
							Content = contentString,
							ContentType = contentType
						};
						IList<SchemaContentConfig> configsList;
						// Groups rows by schema: the first row for an id creates its list and
						// later rows append to it, so two rows for schema A and one for B give two
						// keys holding 2 and 1 items.
						if (!result.TryGetValue(schemaId, out configsList)) {
							configsList = new List<SchemaContentConfig>();
							result.Add(schemaId, configsList);
						}
						configsList.Add(contentConfig);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Updates existing metadata field.
		/// </summary>
		/// <param name="metadataConfig">Schema metadata field configurations.</param>
		/// <exception cref="ArgumentNullException">Throws when <paramref name="metadataConfig"/> is null.</exception>
		/// <exception cref="ArgumentEmptyException">Throws when <see cref="SchemaMetadataConfig.SchemaId"/> is empty.</exception>
		public void UpdateMetadata(SchemaMetadataConfig metadataConfig) {
			ValidateUtilities.CheckArgumentNull(metadataConfig, "metadataConfig");
			ValidateUtilities.CheckArgumentEmpty(metadataConfig.SchemaId, "metadataConfig.SchemaId");
			var schemaId = metadataConfig.SchemaId;
			// The stream is disposed at the end of this block, so the update must execute inside
			// it while the parameter can still read from it.
			using (var metadataStream = metadataConfig.Metadata.ToStream()) {
				var updateSchemaQuery = new Update(_userConnection, "SysSchema")
					.Set("MetaData", Column.Parameter(metadataStream))
					.Where("Id").IsEqual(Column.Parameter(schemaId)) as Update;
				updateSchemaQuery.Execute();
			}
		}

		/// <summary>
		/// Creates new content.
		/// </summary>
		/// <param name="contentConfig">Schema content configuration.</param>
		/// <exception cref="ArgumentNullException">Throws when <paramref name="contentConfig"/> is null.</exception>
		/// <exception cref="ArgumentEmptyException">Throws when <see cref="SchemaContentConfig.SchemaId"/> is empty.</exception>
		public void CreateContent(SchemaContentConfig contentConfig) {
			ValidateUtilities.CheckArgumentNull(contentConfig, "contentConfig");
			ValidateUtilities.CheckArgumentEmpty(contentConfig.SchemaId, "contentConfig.SchemaId");
			using (var contentStream = contentConfig.Content.ToStream()) {
				var schemaId = contentConfig.SchemaId;
				var contentType = (int)contentConfig.ContentType;
				// Each call inserts a new row under a fresh Guid and never updates an existing
				// one, so two calls for the same schema and type leave two rows.
				new Insert(_userConnection)
					.Set(@"Id", Column.Parameter(Guid.NewGuid()))
					.Set(@"SysSchemaId", Column.Parameter(schemaId))
					.Set(@"ContentType", Column.Parameter(contentType))
					.Set("Content", Column.Parameter(contentStream))
				.Into("SysSchemaContent")
				.Execute();
			}
		}

		#endregion
	}
}
