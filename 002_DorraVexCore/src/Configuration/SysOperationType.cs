namespace DorraVex.Core.Configuration
{
    using System.CodeDom.Compiler;
    using DorraVex.Common;
    using DorraVex.Core.Entities;
    using DorraVex.Core.Entities.Events;
    using DorraVex.Core.Factories;
    using DorraVex.Core.DB;
    using DorraVex.Core;

    #region Class: SysOperationType

    /// <exclude/>
	[GeneratedCode("DorraVex.CodeAnalyzer", "1.4.37.0")]
    public class SysOperationType : SysCodeLookup
    {
		#region Constructors: Public
		/// <exclude/>
        public SysOperationType(UserConnection userConnection) : base(userConnection) {
			SchemaName = "SysOperationType";
		}
		
		/// <exclude/>
		public SysOperationType(SysOperationType source) : base(source) { 
		}
		#endregion
		
		#region Methods: Public

		/// <exclude/>
		public override object Clone() {
			return new SysOperationType(this);
		}

		#endregion
		
	}
	
	#endregion
}
