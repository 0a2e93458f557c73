#region Usings

using System;

#endregion

namespace DorraVex.Core.Configuration
{
    /// <summary>
    /// Represents operations, assigned to system administrator's.
    /// </summary>
    public class SysAdminOperationGrantee : SysBaseEntity
    {

        /// <summary>
        /// Lazy caches where null means not yet loaded. A lookup that yields nothing of the
        /// expected type leaves them null, so the next read tries again.
        /// </summary>
        private SysAdminOperation _sysAdminOperation;
        private SysAdminUnit _sysAdminUnit;

        #region Constructors: Public

        public SysAdminOperationGrantee(UserConnection userConnection)
            : base(userConnection) {
            SchemaName = "SysAdminOperationGrantee";
        }

        public SysAdminOperationGrantee(SysAdminOperationGrantee source)
            : base(source) { }

        #endregion

        #region Properties: Public

        /// <summary>
        /// System administration operation identifier.
        /// </summary>
        public Guid SysAdminOperationId {
            get => GetTypedColumnValue<Guid>("SysAdminOperationId");
            set {
                SetColumnValue("SysAdminOperationId", value);
                // Drops the cached operation so the next read of SysAdminOperation loads the one
                // matching the new identifier instead of returning the previous one.
                _sysAdminOperation = null;
            }
        }

        /// <summary>
        /// System administration operation assigned to role or user name.
        /// </summary>
        public string SysAdminOperationName {
            get => GetTypedColumnValue<string>("SysAdminOperationName");
            set {
                SetColumnValue("SysAdminOperationName", value);
                // Only an operation that is already loaded needs its Name kept in step with this
                // column; an unloaded one is fetched later.
                if (_sysAdminOperation != null) {
                    _sysAdminOperation.Name = value;
                }
            }
        }
        /// <summary>
        /// System administration operation.
        /// </summary>
        public SysAdminOperation SysAdminOperation => _sysAdminOperation ?? (_sysAdminOperation =
	        LookupColumnEntities.GetEntity("SysAdminOperation") as SysAdminOperation);

        /// <summary>
        /// Identifier of user or role which system administration operation can be assigned to.
        /// </summary>
        public Guid SysAdminUnitId {
            get => GetTypedColumnValue<Guid>("SysAdminUnitId");
            set {
                SetColumnValue("SysAdminUnitId", value);
                // The cached user or role is dropped so it is reloaded for the new identifier.
                _sysAdminUnit = null;
            }
        }

        /// <summary>
        /// Name of user or role which system administration operation can be assigned to.
        /// </summary>
        public string SysAdminUnitName {
            get => GetTypedColumnValue<string>("SysAdminUnitName");
            set {
                SetColumnValue("SysAdminUnitName", value);
                // Keeps a loaded user or role's Name in step; nothing is loaded here.
                if (_sysAdminUnit != null) {
                    _sysAdminUnit.Name = value;
                }
            }
        }

        /// <summary>
        /// Role or user which system administration operation can be assigned to.
        /// </summary>
        public SysAdminUnit SysAdminUnit => _sysAdminUnit ?? (_sysAdminUnit =
	        LookupColumnEntities.GetEntity("SysAdminUnit") as SysAdminUnit);

        /// <summary>
        /// Sign of action execution on operation execution.
        /// </summary>
        public bool CanExecute {
            get => GetTypedColumnValue<bool>("CanExecute");
            set => SetColumnValue("CanExecute", value);
        }

        /// <summary>
        /// Assignment order.
        /// </summary>
        public int Position {
            get => GetTypedColumnValue<int>("Position");
            set => SetColumnValue("Position", value);
        }

        #endregion
    }
}
