namespace DorraVex.Core.Configuration
{
    using System.CodeDom.Compiler;
    using DorraVex.Common;
    using DorraVex.Core.Entities;
    using DorraVex.Core.Entities.Events;
    using DorraVex.Core.Factories;
    using DorraVex.Core.DB;
    using DorraVex.Core;
    #region Class: SysOperationResultSchema
    
    /// <exclude/>
	[SchemaModelClass]
	[GeneratedCode("DorraVex.CodeAnalyzer", "1.4.37.0")]
    public partial class SysOperationResultSchema : SysCodeLookupSchema
    {
		
        #region Constructors: Public
		
		/// <summary>
		/// Initialize a new instance of the SysOperationResult schema
		/// </summary>
		/// <param name="entitySchemaManager">Entity schema manger</param>
		public SysOperationResultSchema(EntitySchemaManager entitySchemaManager) : base (entitySchemaManager) {
		}
		
		/// <summary>
		/// Initializes a new copy instance of the SysOperationResult schema
		/// </summary>
		/// <param name="source">Source schema</param>
		public SysOperationResultSchema(SysOperationResultSchema source) : base(source)  {
		}
		
		#endregion

		#region Methods: Protected

        /// <summary>
		/// Initializes schem instanse object properties.
		/// </summary>
        protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new System.Guid("d13590dc-314e-4edc-a2c2-7db0e82e672e");
			Name = "SysOperationResult";
            ParentSchemaUId = new System.Guid("55728900-40f3-4d1b-b2e9-bd4728b5fab6");
        }
		
		#endregion
		
		#region Methods: Public

        /// <summary>
		/// Creates a new instance of the SysOperationResult entity.
		/// </summary>
		/// <param name="userConnection">Current user connection.</param>
		/// <returns>New instance of the SysOperationResult entity</returns>
        public override Entity CreateEntity(UserConnection userConnection) {
			return new SysOperationResult(userConnection);
        }
		
		/// <summary>
		/// Creates a clone of object instance.
		/// </summary>
		/// <returns>New instance of the SysOperationResult schema</returns>
		override public object Clone() {
			return new SysOperationResultSchema(this);
		}
		
		#endregion
		
	}
	
	#endregion


    #region Class: SysOperationResult

    /// <exclude/>
	[GeneratedCode("DorraVex.CodeAnalyzer", "1.4.37.0")]
    public class SysOperationResult : SysCodeLookup
    {
		#region Constructors: Public
		/// <exclude/>
        public SysOperationResult(UserConnection userConnection) : base(userConnection) {
			SchemaName = "SysOperationResult";
		}
		
		/// <exclude/>
		public SysOperationResult(SysOperationResult source) : base(source) { 
		}
		#endregion
		
		#region Methods: Public

		/// <exclude/>
		public override object Clone() {
			return new SysOperationResult(this);
		}

		#endregion
		
	}

	#endregion
}
