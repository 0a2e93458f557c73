namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;

	#region Class: SysPrcPersistentStoreHelper

	/// <summary>
	/// Removes the items of the process engine's persistent store (SysPrcPersistentStore) of a process schema: those
	/// grouped under the schema and under its process instances.
	/// </summary>
	internal class SysPrcPersistentStoreHelper : ISysPrcPersistentStoreHelper
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the helper that deletes through the connection.
		/// </summary>
		public SysPrcPersistentStoreHelper(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void DeleteByProcessSchemaId(Guid processSchemaId) {
			var processIds = new List<Guid>();
			Select select = new Select(_userConnection).Column("Id").From("SysProcessData")
				.Where("SysSchemaId").IsEqual(Column.Parameter(processSchemaId)) as Select;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					processIds.AddRange(reader.GetAllColumnValues<Guid>("Id"));
				}
			}
			var store = new PersistentStoreDBProvider(_userConnection,
				SysPrcPersistentStoreSchema.SysPrcPersistentStoreSchemaName);
			store.RemoveGroup(processSchemaId.ToString().ToUpperInvariant());
			store.Remove(processIds);
		}

		#endregion

	}

	#endregion

}
