/*
 * Lookup entity for the SysEntityChangeType schema that adds an integer EnumCode column on top of
 * the code lookup base, with Clone built on the copy constructor.
 */
namespace DorraVex.Core.Configuration {
	#region Class: SysEntityChangeType


	using DorraVex.Core.DB;

	public class SysEntityChangeType : SysCodeLookup {
		
		#region Constructors: Public

		public SysEntityChangeType(UserConnection userConnection) : base(userConnection) {
			// Set here so the base lookup targets this schema.
			SchemaName = "SysEntityChangeType";
		}

		public SysEntityChangeType(SysEntityChangeType source) : base(source) {
		}
		#endregion

		#region Properties: Public

		public int EnumCode {
			get => GetTypedColumnValue<int>("EnumCode");
			set => SetColumnValue("EnumCode", value);
		}
		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysEntityChangeType(this);
		}
		#endregion
	}

	#endregion
}
