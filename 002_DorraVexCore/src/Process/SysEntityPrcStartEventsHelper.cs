namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;

	#region Class: SysEntityPrcStartEventsHelper

	/// <summary>
	/// Reads the start events of the process schemas of the workspace (SysEntityPrcStartEvent) once and keeps them
	/// until the cache is cleared.
	/// </summary>
	internal class SysEntityPrcStartEventsHelper : ISysEntityPrcStartEventsHelper
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;
		private readonly object _lockObject = new object();
		private Dictionary<Guid, List<ProcessSchemaListener>> _sysEntityPrcStartEvents;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the helper that reads the start events through the connection.
		/// </summary>
		public SysEntityPrcStartEventsHelper(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Start events by the identifier of the entity schema whose changes start them (empty for the events that
		/// wait for a signal).
		/// </summary>
		public Dictionary<Guid, List<ProcessSchemaListener>> SysEntityPrcStartEvents {
			get {
				lock (_lockObject) {
					return _sysEntityPrcStartEvents ?? (_sysEntityPrcStartEvents = LoadStartEvents());
				}
			}
		}

		#endregion

		#region Methods: Private

		private Dictionary<Guid, List<ProcessSchemaListener>> LoadStartEvents() {
			var result = new Dictionary<Guid, List<ProcessSchemaListener>>();
			Select select = new Select(_userConnection)
				.Column("SysEntityPrcStartEvent", "Id")
				.Column("SysEntityPrcStartEvent", "RecordChangeType")
				.Column("SysEntityPrcStartEvent", "ConditionData")
				.Column("SysEntityPrcStartEvent", "ChangedColumns")
				.Column("SysSchema", "ManagerName")
				.Column("SysEntityPrcStartEvent", "EntitySchemaUId")
				.Column("SysEntityPrcStartEvent", "ProcessSchemaId")
				.Column("SysEntityPrcStartEvent", "ProcessSchemaElementUId")
				.Column("SysEntityPrcStartEvent", "WaitingRandomSignal")
				.Column("SysEntityPrcStartEvent", "Signal")
				.From("SysEntityPrcStartEvent")
				.InnerJoin("VwSysSchemaInWorkspace").As("SysSchema")
					.On("SysSchema", "Id").IsEqual("SysEntityPrcStartEvent", "ProcessSchemaId")
				.Where("SysSchema", "SysWorkspaceId").IsEqual(Column.Parameter(_userConnection.Workspace.Id))
				as Select;
			DBTypeConverter typeConverter = _userConnection.DBTypeConverter;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						var listener = new ProcessSchemaListener();
						listener.Load(reader, typeConverter, "ProcessSchemaManager");
						if (!result.TryGetValue(listener.EntitySchemaUId, out List<ProcessSchemaListener> listeners)) {
							result[listener.EntitySchemaUId] = listeners = new List<ProcessSchemaListener>();
						}
						listeners.Add(listener);
					}
				}
			}
			return result;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Drops the read start events, so that the next read takes them from the database again.
		/// </summary>
		public void ClearCache() {
			lock (_lockObject) {
				_sysEntityPrcStartEvents = null;
			}
		}

		#endregion

	}

	#endregion

}
