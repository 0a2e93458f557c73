/*
 * Lookup entity for the SysEntityOperation schema, built on the code lookup base with no columns
 * of its own.
 */
namespace DorraVex.Core.Configuration {
    #region Class: SysEntityOperation


    using DorraVex.Core;
    using DorraVex.Core.DB;
    using DorraVex.Core.Entities;
    using DorraVex.Core.Entities.Extensions;

    /// <summary>
    /// Class SysEntityOperation represent lookup SysEntityOperation.
    /// </summary>
    public class SysEntityOperation : SysCodeLookup {
		
	    #region Constructors: Public

		public SysEntityOperation(UserConnection userConnection) : base(userConnection) {
			SchemaName = "SysEntityOperation";
		}

		public SysEntityOperation(SysEntityOperation source) : base(source) {
			SchemaName = "SysEntityOperation";
			// The copy constructor sets the schema name again, then copies lookup properties from
			// the source through an entity extension method.
			this.CopyEntityLookupProperties(source);
		}

		#endregion
    }

	#endregion

}
