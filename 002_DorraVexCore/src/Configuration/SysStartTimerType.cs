/*
 * Lookup entity bound to the SysStartTimerType schema: the connection constructor sets the schema
 * name, and Clone returns a copy built by the copy constructor.
 */
namespace DorraVex.Core.Configuration {
	public class SysStartTimerType : SysCodeLookup {
		
		#region Constructors: Public 
		
		public SysStartTimerType(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysStartTimerType";
		}
		
		public SysStartTimerType(SysStartTimerType source) : base(source) {
		}
		
		#endregion
		
		#region Methods: Public
		
		public override object Clone() {
			return new SysStartTimerType(this);
		}
		
		#endregion
			
	}
}
