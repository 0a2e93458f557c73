/*
 * Typed entity over the SysSyncMetaData schema, holding one row of sync data: a schema name, a
 * remote item name and id, a local id, store ids for creation and last change, deleted flags on
 * both sides, integer states, an order, a version time and extra parameters. Each property reads
 * and writes the column of the same name through the base entity's column accessors. No value is
 * cached in this class, so the base entity's column values are the only state. Clone returns a
 * copy built by the copy constructor.
 */
namespace DorraVex.Core.Configuration {
	using System;
	using System.Data.SqlTypes;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Entities.Events;
	using DorraVex.Core.DB;
	
	public class SysSyncMetaData : SysBaseEntity {
		
		#region Constructors: Public 
		public SysSyncMetaData(UserConnection userConnection)	: base(userConnection) {
			// Only this constructor sets SchemaName; the copy constructor passes the source to the
			// base and sets nothing here.
			SchemaName = "SysSyncMetaData";
		}
		
		public SysSyncMetaData(SysSyncMetaData source) : base(source) {
		}
		#endregion
		
		#region Properties: Public
		
		public string SyncSchemaName {
			get {
				return this.GetTypedColumnValue<string>("SyncSchemaName");
			}
			set {
				SetColumnValue("SyncSchemaName", value);
			}
		}
		
		public string RemoteItemName {
			get {
				return this.GetTypedColumnValue<string>("RemoteItemName");
			}
			set {
				SetColumnValue("RemoteItemName", value);
			}
		}
		
		public string RemoteId {
			get {
				return this.GetTypedColumnValue<string>("RemoteId");
			}
			set {
				SetColumnValue("RemoteId", value);
			}
		}
		
		/// <summary>
		/// The Guid columns are read as non-nullable Guid values, so a caller gets a Guid and never
		/// null from these getters.
		/// </summary>
		public System.Guid LocalId {
			get {
				return this.GetTypedColumnValue<System.Guid>("LocalId");
			}
			set {
				SetColumnValue("LocalId", value);
			}
		}
		
		public System.Guid RemoteStoreId {
			get {
				return this.GetTypedColumnValue<System.Guid>("RemoteStoreId");
			}
			set {
				SetColumnValue("RemoteStoreId", value);
			}
		}
		
		public bool IsLocalDeleted {
			get {
				return this.GetTypedColumnValue<bool>("IsLocalDeleted");
			}
			set {
				SetColumnValue("IsLocalDeleted", value);
			}
		}
		
		public bool IsRemoteDeleted {
			get {
				return this.GetTypedColumnValue<bool>("IsRemoteDeleted");
			}
			set {
				SetColumnValue("IsRemoteDeleted", value);
			}
		}
		
		public System.Guid ModifiedInStoreId {
			get {
				return this.GetTypedColumnValue<System.Guid>("ModifiedInStoreId");
			}
			set {
				SetColumnValue("ModifiedInStoreId", value);
			}
		}
		
		/// <summary>
		/// Version is stored as a DateTime column, not as a counter.
		/// </summary>
		public System.DateTime Version {
			get {
				return this.GetTypedColumnValue<System.DateTime>("Version");
			}
			set {
				SetColumnValue("Version", value);
			}
		}
		
		public System.Guid CreatedInStoreId {
			get {
				return this.GetTypedColumnValue<System.Guid>("CreatedInStoreId");
			}
			set {
				SetColumnValue("CreatedInStoreId", value);
			}
		}
		
		public string ExtraParameters {
			get {
				return this.GetTypedColumnValue<string>("ExtraParameters");
			}
			set {
				SetColumnValue("ExtraParameters", value);
			}
		}
		
		public int SchemaOrder {
			get {
				return this.GetTypedColumnValue<int>("SchemaOrder");
			}
			set {
				SetColumnValue("SchemaOrder", value);
			}
		}
		
		/// <summary>
		/// LocalState and RemoteState are plain int codes, and no enum is mapped onto them here.
		/// </summary>
		public int LocalState {
			get {
				return this.GetTypedColumnValue<int>("LocalState");
			}
			set {
				SetColumnValue("LocalState", value);
			}
		}
		
		public int RemoteState {
			get {
				return this.GetTypedColumnValue<int>("RemoteState");
			}
			set {
				SetColumnValue("RemoteState", value);
			}
		}
		#endregion
		
		#region Methods: Protected
		
		/// <summary>
		/// Adds no event handlers of its own and only runs the base setup.
		/// </summary>
		protected override void InitializeThrowEvents() {
			base.InitializeThrowEvents();
		}
		#endregion
		
		#region Methods: Public
		
		/// <summary>
		/// Copying through the copy constructor makes the clone a SysSyncMetaData and not just a
		/// base entity.
		/// </summary>
		public override object Clone() {
			return new SysSyncMetaData(this);
		}
		#endregion
	}
}
