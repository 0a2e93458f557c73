/*
 * An internal entity bound to the schema named by TotpSetupTokenSchema.TotpSetupTokenSchemaName,
 * whose typed properties read and write the TokenValue, SecretValue and SysAdminUnitId columns.
 */
namespace DorraVex.Core.Configuration
{
    using DorraVex.Core.Entities;
    using DorraVex.Core.Entities.Extensions;
    using System;

    internal class TotpSetupToken : SysBaseEntity {

        #region  Constructors: Public

        /// <summary>
        /// Initializes a new instance of the <see cref="TotpSetupToken"/> class.
        /// </summary>
        /// <param name="userConnection"><see cref="UserConnection"/> instance.</param>
        public TotpSetupToken(UserConnection userConnection) : base(userConnection) {
            SchemaName = TotpSetupTokenSchema.TotpSetupTokenSchemaName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TotpSetupToken"/> class.
        /// </summary>
        /// <param name="source">Source instance.</param>
        public TotpSetupToken(TotpSetupToken source) : base(source) {
            // The schema name is set again on the copy, and the lookup properties are copied from
            // the source after the base copy constructor runs.
            SchemaName = TotpSetupTokenSchema.TotpSetupTokenSchemaName;
            this.CopyEntityLookupProperties(source);
        }

        #endregion

        #region  Properties: Public

        public string TokenValue {
            get { return this.GetTypedColumnValue<string>("TokenValue"); }
            set { SetColumnValue("TokenValue", value); }
        }
        public string SecretValue {
            get { return this.GetTypedColumnValue<string>("SecretValue"); }
            set { SetColumnValue("SecretValue", value); }
        }

        public Guid SysAdminUnitId {
            get { return this.GetTypedColumnValue<Guid>("SysAdminUnitId"); }
            set { SetColumnValue("SysAdminUnitId", value); }
        }
        #endregion
    }
}
