namespace DorraVex.Core.Configuration
{
    using DorraVex.Core.Entities;
    using DorraVex.Core.Entities.Extensions;
    using System;

    /// <summary>
    /// Entity for a one-time-password secret stored for a system administration unit.
    /// </summary>
    internal class TotpSecret : SysBaseEntity {

        #region  Constructors: Public

        /// <summary>
        /// Initializes a new instance of the <see cref="TotpSecret"/> class.
        /// </summary>
        /// <param name="userConnection"><see cref="UserConnection"/> instance.</param>
        public TotpSecret(UserConnection userConnection) : base(userConnection) {
            SchemaName = TotpSecretSchema.TotpSecretSchemaName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TotpSecret"/> class.
        /// </summary>
        /// <param name="source">Source instance.</param>
        public TotpSecret(TotpSecret source) : base(source) {
            // Set again here, so a copy is always bound to this schema, along with its copied
            // lookup properties.
            SchemaName = TotpSecretSchema.TotpSecretSchemaName;
            this.CopyEntityLookupProperties(source);
        }
        #endregion

        #region  Properties: Public

        public string SecretValue {
            get { return this.GetTypedColumnValue<string>("SecretValue"); }
            set { SetColumnValue("SecretValue", value); }
        }

        public Guid SysAdminUnitId {
            // Links the secret to its administration unit.
            get { return this.GetTypedColumnValue<Guid>("SysAdminUnitId"); }
            set { SetColumnValue("SysAdminUnitId", value); }
        }
        #endregion
    }
}
