namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
    using DorraVex.Core.Packages.FileStorage;

    /// <summary>
    /// Represents instance of the <see cref="IFileStorageTransaction"/> interface that provides functionality
    /// to change workspace module storage.
    /// </summary>
    [Obsolete("7.19.0 | Class is not in use and will be removed in upcoming releases")]
	public class WorkspaceModuleStorageTransaction : IFileStorageTransaction
	{
		#region Fields: Private 

		/// <summary>
		/// Unless stated otherwise, queries run through the connection's own executor and not
		/// inside the transaction started in the constructor.
		/// </summary>
		private UserConnection _userConnection;
		private DBExecutor _dbExecutor;
		private Guid _workspaceId;

		private QueryParameter _workspaceIdParameter;
		private QueryParameter _nameParameter;

		private Select _keysSelect;
		private Delete _keyDelete;

		/// <summary>
		/// Serializes database access between threads sharing this instance.
		/// </summary>
		private readonly object _dbAccessLock = new object();

		#endregion

		#region Constructors: Internal 

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkspaceModuleStorageTransaction"/> class using
		/// the specified worksapce identifier.
		/// </summary>
		/// <param name="userConnection">User database connection.</param>
		/// <param name="workspaceId">Workspace identifier.</param>
		internal WorkspaceModuleStorageTransaction(UserConnection userConnection, Guid workspaceId)
		{
			_userConnection = userConnection;
			_dbExecutor = _userConnection.EnsureDBConnection();
			// The transaction starts immediately and stays open until Commit, Rollback or Dispose.
			_dbExecutor.StartTransaction();
			_workspaceId = workspaceId;
		}

		#endregion

		#region Constructors: Public 

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkspaceModuleStorageTransaction"/> class using
		/// the specified user connection.
		/// </summary>
		/// <param name="userConnection">User database connection.</param>
		public WorkspaceModuleStorageTransaction(UserConnection userConnection)
		{
			_userConnection = userConnection;
			_dbExecutor = _userConnection.EnsureDBConnection();
			_dbExecutor.StartTransaction();
		}

		#endregion

		#region Properties: Private 

		private Guid WorkspaceId {
			get {
				// An empty id means none was supplied; the id is then taken from the connection's
				// current workspace and cached.
				if (!_workspaceId.IsEmpty()) {
					return _workspaceId;
				}
				return _workspaceId = _userConnection.Workspace.Id;
			}
		}

		private QueryParameter WorkspaceIdParameter => _workspaceIdParameter ?? (_workspaceIdParameter = new QueryParameter());

		private QueryParameter NameParameter => _nameParameter ?? (_nameParameter = new QueryParameter());

		private Select KeysSelect {
			get {
				if (_keysSelect == null) {
					// Built once and reused; only the parameter values change between calls.
					_keysSelect = new Select(_userConnection)
						.Column("Name").From("SysPackageModule").Where("SysWorkspaceId").IsEqual(WorkspaceIdParameter) as Select;
				}
				return _keysSelect;
			}
		}

		private Delete KeyDelete {
			get {
				if (_keyDelete == null) {
					_keyDelete = new Delete(_userConnection)
						.From("SysPackageModule").Where("SysWorkspaceId").IsEqual(WorkspaceIdParameter)
						.And("Name").IsEqual(NameParameter) as Delete;
				}
				return _keyDelete;
			}
		}

		#endregion

		#region Methods: Public 

		/// <summary>
		/// Gets the keys of all assemblies of the current workspace.
		/// </summary>
		/// <returns>Assembly keys.</returns>
		public IList<string> GetKeys()
		{
			var keys = new List<string>();
			lock (_dbAccessLock) {
				// The shared parameter is set inside the lock, so concurrent calls cannot
				// overwrite each other's values.
				WorkspaceIdParameter.Value = WorkspaceId;
				// A separate executor is opened and disposed here for the read.
				using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
					using (IDataReader dataReader = KeysSelect.ExecuteReader(dbExecutor)) {
						while (dataReader.Read()) {
							keys.Add((string)dataReader["Name"]);
						}
					}
				}
			}
			return keys;
		}

		/// <summary>
		/// Adds assembly <paramref name="data"/> with specifies <paramref name="key"/>.
		/// </summary>
		/// <param name="key">Assembly key.</param>
		/// <param name="data">Assembly data.</param>
		public void Add(string key, byte[] data)
		{
			// A null key is not checked here.
			ValidateUtilities.CheckArgumentNull(data, nameof(data));
			var src = new DorraVex.Core.Configuration.SysPackageModule(_userConnection);
			var conditions = new Dictionary<string, object>() {
				{ "Name", key },
				{ "SysWorkspace", WorkspaceId }
			};
			var hasRow = false;
			lock (_dbAccessLock) {
				// An existing row for this name and workspace is updated; otherwise a new row is
				// created with a fresh id.
				hasRow = src.FetchFromDB(conditions, true);
			}
			if (!hasRow) {
				src.SetColumnValue("Id", Guid.NewGuid());
				src.SetColumnValue("Name", key);
				src.SetColumnValue("SysWorkspaceId", WorkspaceId);
			}
			src.SetBytesValue("Data", data);
			lock (_dbAccessLock) {
				src.Save(true, true);
			}
		}

		/// <summary>
		/// Adds assembly data form <paramref name="filePath"/> by <paramref name="key"/>.
		/// </summary>
		/// <param name="key">Assembly key.</param>
		/// <param name="filePath">Path to the assembly file.</param>
		public void Add(string key, string filePath)
		{
			Add(key, File.ReadAllBytes(filePath));
		}

		/// <summary>
		/// Adds workspace assembly data from specified <paramref name="filePath"/>.
		/// </summary>
		/// <param name="filePath">Path to the assembly file.</param>
		public void Add(string filePath)
		{
			// The file is streamed as the parameter value, so it must stay open until the query
			// has executed.
			using (var fileStream = new FileStream(filePath, FileMode.Open)) {
				var query = new Update(_userConnection, "SysWorkspace")
					.Set("AssemblyData", new QueryParameter("assembly", fileStream))
					.Set("Version", Column.SourceColumn("Version") + Column.Const(1))
					.Set("ModifiedOn", new QueryParameter("modifiedOn", DateTime.UtcNow))
					.Where("Id").IsEqual(new QueryParameter(WorkspaceId));
				lock (_dbAccessLock) {
					query.Execute();
				}
			}
		}

		/// <summary>
		/// Adds workspace assembly from current storage to the database by specified <paramref name="defaultFilePath"/>.
		/// If the file is not in the current storage, it will be taken from the database.
		/// </summary>
		/// <param name="defaultFilePath">The default file path, in case the assembly filre does not exist in current storage.</param>
		public void AddFromCurrentStorage(string defaultFilePath)
		{
			// Always uploads the given path; nothing is read from the current storage first.
			Add(defaultFilePath);
		}

		/// <summary>
		/// Gets assembly data stored by the specified <paramref name="key"/>.
		/// </summary>
		/// <param name="key">Assembly key.</param>
		/// <returns>Assembly data.</returns>
		/// <exception cref="ItemNotFoundException">When assembly storaged by <paramref name="key"/> doesn't exit.</exception>
		public byte[] Get(string key)
		{
			var src = new DorraVex.Core.Configuration.SysPackageModule(_userConnection);
			var conditions = new Dictionary<string, object>() {
				{ "Name", key },
				{ "SysWorkspace", WorkspaceId }
			};
			lock (_dbAccessLock) {
				if (!src.FetchFromDB(conditions, true)) {
					throw new ItemNotFoundException(
						new LocalizableString("DorraVex.Core", "WorkspaceModuleStorageTransaction.Exception.ModuleByKeyForWorkspaceNotFound"),
						key, _userConnection.Workspace.Name);
				}
				return src.GetBytesValue("Data");
			}
		}

		/// <summary>
		/// Gets all assemblies of current storage.
		/// </summary>
		/// <returns>Storage assemblies.</returns>
		public IDictionary<string, byte[]> Get()
		{
			var values = new Dictionary<string, byte[]>();
			var select = new Select(_userConnection)
				.Column("Name").Column("Data")
				.From("SysPackageModule").Where("SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId)) as Select;
			lock (_dbAccessLock) {
				select.ExecuteReader(dataReader => {
					string key = dataReader.GetColumnValue<string>("Name");
					byte[] value = dataReader.GetColumnValue<byte[]>("Data");
					// A duplicate name within the workspace would make Dictionary.Add throw.
					values.Add(key, value);
				});
			}
			return values;
		}

		/// <summary>
		/// Gets module file from storage and writes it to the <paramref name="filePath"/> file. If file exists
		/// then it does nothing.
		/// </summary>
		/// <param name="key">Assembly key.</param>
		/// <param name="filePath">Path to the assembly file.</param>
		public void Get(string key, string filePath)
		{
			// An existing file is never overwritten, even if its contents differ from the stored
			// module.
			if (!File.Exists(filePath)) {
				File.WriteAllBytes(filePath, Get(key));
			}
		}

		/// <summary>
		/// Removes assembly by <paramref name="key"/>.
		/// </summary>
		/// <param name="key">Assembly key.</param>
		public void Remove(string key)
		{
			lock (_dbAccessLock) {
				WorkspaceIdParameter.Value = WorkspaceId;
				NameParameter.Value = key;
				KeyDelete.Execute();
			}
		}
		
		/// <summary>
		/// Clears the assembly data of the current workspace.
		/// </summary>
		public void ClearWorkspaceAssembly()
		{
			// Module rows are deleted before the assembly is cleared, both through the same
			// executor.
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				var src = new Delete(_userConnection)
				.From("SysPackageModule").Where("SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId)) as Delete;

				lock (_dbAccessLock) {
					src.Execute(dbExecutor);
				}

				var query = new Update(_userConnection, "SysWorkspace")
				.Set("AssemblyData", Column.Const(null))
				.Where("SysWorkspace", "Id").IsEqual(Column.Parameter(WorkspaceId));

				lock (_dbAccessLock) {
					query.Execute(dbExecutor);
				}
			}
		}

		
		/// <summary>
		/// Commits the transaction.
		/// </summary>
		public void Commit()
		{
			_dbExecutor.CommitTransaction();
		}

		/// <summary>
		/// Rollbacks the transaction.
		/// </summary>
		public void Rollback()
		{
			_dbExecutor.RollbackTransaction();
		}

		/// <summary>
		/// Releases the transaction.
		/// </summary>
		public void Dispose()
		{
			// Dispose always rolls back, so work that was not committed first is discarded.
			Rollback();
			_dbExecutor.Dispose();
		}

		#endregion

	}
}
