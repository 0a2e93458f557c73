/*
 * Represents a schema record as an entity, with each property reading or writing a named column
 * through the base class's typed getters and setters, and with MetaData and Descriptor held as
 * stream columns. The locking admin unit and the parent schema are fetched lazily and cached in
 * private fields. Setting LockedById or ParentId clears the matching cache. Internal flags compare
 * old and current column values to detect a rename or a package move.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;
	using System.ComponentModel;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;

	public class SysSchema : SysBasePackageElement
	{
		#region Columns: ...

		private SysAdminUnit _lockedBy;
		#endregion

		#region Fields: ...

		private SysSchema _parent;

		#endregion

		#region Constructors: ...

		public SysSchema(UserConnection userConnection)
			: base(userConnection) {
			// Only this constructor sets SchemaName; the copy constructor leaves the state to the
			// base copy.
			SchemaName = "SysSchema";
		}

		public SysSchema(SysSchema source)
			: base(source) {
		}

		#endregion

		#region Private members: ...

		internal bool IsRenamed {
			get {
				var oldName = this.GetTypedOldColumnValue<string>("Name");
				var newName = this.GetTypedColumnValue<string>("Name");
				// A rename needs a non-empty old name that differs from the new one: old "A" and
				// new "B" give true, while an empty old name, as on a new record, gives false.
				return !String.IsNullOrEmpty(oldName) && !newName.Equals(oldName);
			}
		}

		internal bool IsMoved {
			get {
				var oldParentId = this.GetTypedOldColumnValue<Guid>("SysPackageId");
				var newParentId = this.GetTypedColumnValue<Guid>("SysPackageId");
				// An empty old package id counts as not moved, so assigning a package for the
				// first time is not a move.
				return GuidUtilities.IsNotEmpty(oldParentId) && !newParentId.Equals(oldParentId);
			}
		}
		internal bool IsNetStandard {
			get {
				return this.GetTypedColumnValue<bool>("IsNetStandard");
			}
			set {
				SetColumnValue("IsNetStandard", value);
			}
		}
		#endregion

		#region Properties: ...

		public string ManagerName {
			get {
				return this.GetTypedColumnValue<string>("ManagerName");
			}
			set {
				SetColumnValue("ManagerName", value);
			}
		}

		public Guid LockedById {
			get {
				return this.GetTypedColumnValue<Guid>("LockedById");
			}
			set {
				SetColumnValue("LockedById", value);
				// Dropping the cached admin unit makes the next LockedBy read look up the new id
				// instead of returning the previous unit.
				_lockedBy = null;
			}
		}

		public string LockedByName {
			get {
				return this.GetTypedColumnValue<string>("LockedByName");
			}
			set {
				SetColumnValue("LockedByName", value);
				// The name is copied onto the cached unit only when it is already loaded, so the
				// two stay in step without forcing a lookup.
				if (_lockedBy != null) {
					_lockedBy.Name = value;
				}
			}
		}

		public SysAdminUnit LockedBy {
			get {
				// The first read fetches and caches the unit. If the lookup returns nothing or a
				// non-SysAdminUnit, the cast yields null, nothing is cached, and the next read
				// tries again.
				return _lockedBy ?? (_lockedBy = this.LookupColumnEntities.GetEntity("LockedBy") as SysAdminUnit);
			}
		}

		public string Caption {
			get {
				return this.GetTypedColumnValue<string>("Caption");
			}
			set {
				SetColumnValue("Caption", value);
			}
		}

		public Guid ParentId {
			get {
				return this.GetTypedColumnValue<Guid>("ParentId");
			}
			set {
				SetColumnValue("ParentId", value);
				// This has the same reason as LockedById: Parent must reload for the new id.
				_parent = null;
			}
		}

		public SysSchema Parent {
			get {
				return _parent ?? (_parent = this.LookupColumnEntities.GetEntity("Parent") as SysSchema);
			}
		}

		public Stream MetaData {
			get {
				return GetStreamValue("MetaData");
			}
			set {
				SetStreamValue("MetaData", value);
			}
		}

		public DateTime MetaDataModifiedOn {
			get {
				return this.GetTypedColumnValue<DateTime>("MetaDataModifiedOn");
			}
			set {
				SetColumnValue("MetaDataModifiedOn", value);
			}
		}

		public Boolean ExtendParent {
			get {
				return this.GetTypedColumnValue<Boolean>("ExtendParent");
			}
			set {
				SetColumnValue("ExtendParent", value);
			}
		}


		public String Description {
			get {
				return this.GetTypedColumnValue<String>("Description");
			}
			set {
				SetColumnValue("Description", value);
			}
		}

		public DateTime ClientContentModifiedOn {
			get {
				return this.GetTypedColumnValue<DateTime>("ClientContentModifiedOn");
			}
			set {
				SetColumnValue("ClientContentModifiedOn", value);
			}
		}

		public DateTime StructureModifiedOn {
			get {
				return this.GetTypedColumnValue<DateTime>("StructureModifiedOn");
			}
			set {
				SetColumnValue("StructureModifiedOn", value);
			}
		}

		public string LastError {
			get {
				return this.GetTypedColumnValue<string>("LastError");
			}
			set {
				SetColumnValue("LastError", value);
			}
		}

		public Stream Descriptor {
			get {
				return GetStreamValue("Descriptor");
			}
			set {
				SetStreamValue("Descriptor", value);
			}
		}


		public Boolean DenyExtending {
			get {
				return this.GetTypedColumnValue<Boolean>("DenyExtending");
			}
			set {
				SetColumnValue("DenyExtending", value);
			}
		}
		
		/// <summary>
		/// Контрольная сумма
		/// </summary>
		public String Checksum {
			get {
				return this.GetTypedColumnValue<String>("Checksum");
			}
			set {
				SetColumnValue("Checksum", value);
			}
		}

        #endregion

        #region Methods: Public

        /// <summary>
        /// The copy starts with both lookup caches empty, so its LockedBy and Parent are fetched
        /// afresh on first read.
        /// </summary>
        public override object Clone() {
			return new SysSchema(this);
		}

		#endregion
    }
}
