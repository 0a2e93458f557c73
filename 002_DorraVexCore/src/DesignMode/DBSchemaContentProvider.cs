namespace DorraVex.Core.DesignMode
{
	using System;
	using System.Data;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Packages;

	/// <inheritdoc cref="ISchemaContentReader"/>
	/// <inheritdoc cref="ISchemaContentSaver"/>
	/// <inheritdoc cref="ISchemaChanger"/>
	/// <inheritdoc cref="ISchemaTransaction"/>
	internal class DBSchemaContentProvider : ISchemaContentReader, ISchemaContentSaver, ISchemaChanger, ISchemaTransaction
	{
		/// <summary>
		/// Задает соединение с БД для работы с данными.
		/// </summary>
		private readonly UserConnection _userConnection;

		/// <summary>
		/// ID рабочего пространства.
		/// Используется при сохранении и получении контента
		/// для определения правильной версии схемы.
		/// </summary>
		private readonly Guid _workspaceId;

		/// <summary>
		/// Обеспечивает работу с БД.
		/// </summary>
		private DBExecutor _dbExecutor;

		/// <summary>
		/// Определяет, обрабатывать ошибку при сохранении маппинга или нет
		/// </summary>
		internal bool SuppressSysSchemaContentSaveErrors { get; set; } = GlobalAppSettings.SuppressSysSchemaContentSaveErrors;

		/// <summary>
		/// Определяет, сохранять маппинг в транзакции или нет
		/// </summary>
		internal bool SaveSysSchemaContentInTransaction { get; set; } = GlobalAppSettings.SaveSysSchemaContentInTransaction;

		/// <summary>
		/// Initializes a new instance of the <see cref="DBSchemaContentProvider"/> class,
		/// </summary>
		/// <param name="userConnection">Соединение с БД.</param>
		/// <param name="workspaceId">Идентификатор рабочего пространства.</param>
		public DBSchemaContentProvider(UserConnection userConnection, Guid workspaceId) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			ValidateUtilities.CheckArgumentEmpty(workspaceId, nameof(workspaceId));
			_userConnection = userConnection;
			_workspaceId = workspaceId;
		}

		/// <summary>
		/// Getting scheme content stream by scheme UId and content type.
		/// </summary>
		/// <param name="schema">Contents reading scheme description.</param>
		/// <param name="contentType">Schema content type.</param>
		/// <returns>Content stream or null, if content not found.</returns>
		private Stream GetContentStream(ItemDescriptor schema, SchemaContentType contentType) {
			// Resolves the schema row through VwSysSchemaInWorkspace by UId and workspace, so the
			// same UId in another workspace is never read. Only the first matching row is
			// returned.
			Select select = new Select(_userConnection)
				.Column("Content")
				.From("SysSchemaContent")
				.Where("SysSchemaId").IsEqual(
					new Select(_userConnection)
						.Column("Id")
						.From("VwSysSchemaInWorkspace")
						.Where("UId").IsEqual(Column.Parameter(schema.UId))
						.And("SysWorkspaceId").IsEqual(Column.Parameter(_workspaceId)) as Select
				).And("ContentType").IsEqual(Column.Parameter(contentType)) as Select;
			using (DBExecutor executor = _userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(executor)) {
					if (dataReader.Read()) {
						return dataReader.GetStreamValue("Content");
					}
					return null;
				}
			}
		}

		/// <summary>
		/// Deletes any stored content of this type for the schema, then inserts the new stream only
		/// if it is non-empty, so a null or empty stream clears the content. The transaction is
		/// opened only when SaveSysSchemaContentInTransaction is set; otherwise a failed insert
		/// leaves the old content already deleted.
		/// </summary>
		private void SaveContent(Stream content, ItemDescriptor schema, SchemaContentType contentType) {
			using (DBExecutor executor = _userConnection.EnsureDBConnection()) {
				try {
					if (SaveSysSchemaContentInTransaction) {
						executor.StartTransaction();
					}
					Guid schemaId = WorkspaceUtilities.GetSchemaIdByUId(schema.UId, _userConnection, _workspaceId);
					(new Delete(_userConnection)
						.From("SysSchemaContent")
						.Where("SysSchemaId").IsEqual(Column.Parameter(schemaId))
						.And("ContentType").IsEqual(Column.Parameter(contentType))
					as Delete
					).Execute();
					if (!content.IsNullOrEmpty()) {
						var entity = new SysSchemaContent(_userConnection);
						entity.SetDefColumnValues();
						entity.Id = Guid.NewGuid();
						entity.ContentType = (int)contentType;
						entity.SetStreamValue("Content", content);
						entity.SysSchemaId = schemaId;
						entity.Save();
					}
					if (SaveSysSchemaContentInTransaction) {
						executor.CommitTransaction();
					}
				} catch (Exception exception) {
					// The log key ends in a fresh Guid so each failure gets its own entry even for
					// the same schema and content type.
					PackagesLog.Logger.Error($"SaveContent_{schema.Name}_{contentType}_{Guid.NewGuid():N}", exception);
					if (SaveSysSchemaContentInTransaction) {
						executor.RollbackTransaction();
					}
					// With SuppressSysSchemaContentSaveErrors set, the failure is only logged and
					// the caller sees a normal return.
					if (!SuppressSysSchemaContentSaveErrors) {
						throw;
					}
				}
			}
		}

		/// <inheritdoc/>
		public bool ReadDependencies(MetaItem item, ClientUnitSchemaDependencyCollection dependencies) {
			ValidateUtilities.CheckArgumentNull(item, nameof(item));
			ValidateUtilities.CheckArgumentNull(dependencies, nameof(dependencies));
			// Stays false when the schema has no dependency rows, which tells a composite reader
			// that nothing was found here.
			bool isReadSuccess = false;
			Select dependencySelect = new Select(_userConnection)
				.Column("UId")
				.Column("Name")
				.Column("CreatedInSchemaUId")
				.Column("ModifiedInSchemaUId")
				.Column("SchemaUId")
				.Column("ManagerName")
				.From("SysClientUnitSchemaDependency")
				.Where("SysSchemaId").IsEqual(Column.Parameter(item.Id)) as Select;
			// Rows are appended to the caller's collection; existing entries in it are not
			// cleared.
			dependencySelect.ExecuteReader(dr => {
				var dependency = new ClientUnitSchemaDependency {
					UId = dr.GetColumnValue<Guid>("UId"),
					Name = dr.GetColumnValue<string>("Name"),
					CreatedInSchemaUId = dr.GetColumnValue<Guid>("CreatedInSchemaUId"),
					ModifiedInSchemaUId = dr.GetColumnValue<Guid>("ModifiedInSchemaUId"),
					SchemaUId = dr.GetColumnValue<Guid>("SchemaUId"),
					ManagerName = dr.GetColumnValue<string>("ManagerName")
				};
				dependencies.Add(dependency);
				isReadSuccess = true;
			});
			return isReadSuccess;
		}

		/// <inheritdoc/>
		/// <param name="schema">Шаблон схемы.</param>
		/// <param name="content">Поток с контентом для обновления схемы.</param>
		public void SaveJs(ItemDescriptor schema, Stream content) {
			SaveContent(content, schema, SchemaContentType.Js);
		}

		/// <inheritdoc/>
		/// <param name="schema">Шаблон схемы.</param>
		/// <param name="content">Поток с контентом для обновления схемы.</param>
		public void SaveLess(ItemDescriptor schema, Stream content) {
			SaveContent(content, schema, SchemaContentType.Less);
		}

		/// <inheritdoc/>
		/// <param name="schema">Шаблон схемы.</param>
		/// <param name="content">Поток с контентом для обновления схемы.</param>
		public void SaveCs(ItemDescriptor schema, Stream content) {
			SaveContent(content, schema, SchemaContentType.SourceCode);
		}

		/// <inheritdoc/>
		/// <returns>Поток с JavaScript контентом.</returns>
		/// <param name="schema">Схема, контент которой необходимо прочитать.</param>
		/// <inheritdoc cref="ISchemaContentReader.ReadJs"/>
		public Stream ReadJs(ItemDescriptor schema) {
			ValidateUtilities.CheckArgumentEmpty(schema.UId, "schema.UId");
			return GetContentStream(schema, SchemaContentType.Js);
		}

		/// <inheritdoc/>
		/// <returns>Поток с LESS контентом.</returns>
		/// <param name="schema">Схема, контент которой необходимо прочитать.</param>
		/// <inheritdoc cref="ISchemaContentReader.ReadLess"/>
		public Stream ReadLess(ItemDescriptor schema) {
			ValidateUtilities.CheckArgumentEmpty(schema.UId, "schema.UId");
			return GetContentStream(schema, SchemaContentType.Less);
		}

		/// <inheritdoc/>
		/// <returns>Поток с CS контентом.</returns>
		/// <param name="schema">Схема, контент которой необходимо прочитать.</param>
		/// <inheritdoc cref="ISchemaContentReader.ReadCs"/>
		public Stream ReadCs(ItemDescriptor schema) {
			ValidateUtilities.CheckArgumentEmpty(schema.UId, "schema.UId");
			return GetContentStream(schema, SchemaContentType.SourceCode);
		}

		/// <exception cref="ArgumentNullException">
		/// Если item или dependencies == null.
		/// </exception>
		/// <inheritdoc/>
		public void SaveDependencies(IManagerItem item, ClientUnitSchemaDependencyCollection dependencies) {
			ValidateUtilities.CheckArgumentNull(item, nameof(item));
			ValidateUtilities.CheckArgumentNull(dependencies, nameof(dependencies));
			// Replaces the whole dependency set: old rows are deleted and the given collection is
			// inserted in one transaction. An empty collection leaves no rows.
			using (DBExecutor executor = _userConnection.EnsureDBConnection()) {
				try {
					executor.StartTransaction();
					new Delete(_userConnection)
						.From("SysClientUnitSchemaDependency")
						.Where("SysSchemaId").IsEqual(Column.Parameter(item.Id)).Execute(executor);
					foreach (ClientUnitSchemaDependency dependency in dependencies) {
						var dependencyEntity = new SysClientUnitSchemaDependency(_userConnection);
						dependencyEntity.SetDefColumnValues();
						dependencyEntity.Id = Guid.NewGuid();
						dependencyEntity.UId = dependency.UId;
						dependencyEntity.Name = dependency.Name;
						dependencyEntity.CreatedInSchemaUId = dependency.CreatedInSchemaUId;
						dependencyEntity.ModifiedInSchemaUId = dependency.ModifiedInSchemaUId;
						dependencyEntity.SchemaUId = dependency.SchemaUId;
						dependencyEntity.ManagerName = dependency.ManagerName;
						dependencyEntity.SysSchemaId = item.Id;
						dependencyEntity.Save();
					}
					executor.CommitTransaction();
				} catch {
					executor.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// Метод сохраняет поток метаданных в схему.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// metaData или sysSchema равен null.
		/// </exception>
		/// <param name="metaData">Поток метаданных сериализованных из MetaDataModel.</param>
		/// <param name="sysSchema">Системная схема.</param>
		public void SaveMetaData(Stream metaData, SysSchema sysSchema) {
			ValidateUtilities.CheckArgumentNull(metaData, nameof(metaData));
			ValidateUtilities.CheckArgumentNull(sysSchema, nameof(sysSchema));
			sysSchema.SetStreamValue("MetaData", metaData);
			sysSchema.Save();
		}

		/// <exception cref="ArgumentNullException">
		/// При значении параметра item null.
		/// </exception>
		/// <inheritdoc/>
		public void SaveExtraProperties(ISchemaManagerItem item) {
			ValidateUtilities.CheckArgumentNull(item, nameof(item));
			using (DBExecutor executor = _userConnection.EnsureDBConnection()) {
				// The delete and inserts share one transaction; when there are no extra properties
				// the delete alone is committed, clearing them.
				executor.StartTransaction();
				try {
					new Delete(_userConnection).From("SysSchemaProperty")
						.Where("SysSchemaId").IsEqual(Column.Parameter(item.Id)).Execute(executor);
					if (item.ExtraProperties.IsNullOrEmpty()) {
						executor.CommitTransaction();
						return;
					}
					foreach (ExtraProperty extraProperty in item.ExtraProperties) {
						var extraPropertyEntity = new SysSchemaProperty(_userConnection);
						object propertyValue = extraProperty.Value;
						extraPropertyEntity.SetDefColumnValues();
						extraPropertyEntity.Id = Guid.NewGuid();
						extraPropertyEntity.SysSchemaId = item.Id;
						extraPropertyEntity.Name = extraProperty.Name;
						// A null value is stored as an empty string, so null and empty cannot be
						// told apart after reading back.
						extraPropertyEntity.Value = propertyValue == null ? String.Empty : propertyValue.ToString();
						extraPropertyEntity.Save();
					}
					executor.CommitTransaction();
				} catch {
					executor.RollbackTransaction();
					throw;
				}
			}
		}

		/// <inheritdoc cref="ISchemaChanger.SaveItem(SysSchema)"/>
		public void SaveItem(SysSchema schema) {
			ValidateUtilities.CheckArgumentNull(schema, nameof(schema));
			schema.Save();
		}

		/// <inheritdoc/>
		public void Dispose() {
			// Only releases an executor opened by StartTransaction; the per-call executors are
			// disposed in their own using blocks.
			if (_dbExecutor != null) {
				_dbExecutor.Dispose();
				_dbExecutor = null;
			}
		}

		/// <inheritdoc/>
		public void StartTransaction() {
			// The executor is kept in a field so CommitTransaction and RollbackTransaction act on
			// the same connection; both throw if StartTransaction was not called first.
			_dbExecutor = _userConnection.EnsureDBConnection();
			_dbExecutor.StartTransaction();
		}

		/// <inheritdoc/>
		public void CommitTransaction() {
			ValidateUtilities.CheckArgumentNull(_dbExecutor, nameof(DBExecutor));
			_dbExecutor.CommitTransaction();
		}

		/// <inheritdoc/>
		public void RollbackTransaction() {
			ValidateUtilities.CheckArgumentNull(_dbExecutor, nameof(DBExecutor));
			_dbExecutor.RollbackTransaction();
		}
	}
}
