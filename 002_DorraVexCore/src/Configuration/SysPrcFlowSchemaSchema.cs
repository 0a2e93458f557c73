namespace DorraVex.Core.Configuration
{

	#region Class: SysPrcFlowSchemaSchema

	/// <exclude/>
	[NoRuntime()]
	[NoRuntimeTag()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("DorraVex.Core.Entities.MetaModelSchemaGenerator", "1.1.0.0")]
	internal class SysPrcFlowSchemaSchema : SysBaseEntitySchema
	{
		
		#region Constructors: Public

		public SysPrcFlowSchemaSchema(DorraVex.Core.Entities.EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}
		

		public SysPrcFlowSchemaSchema(SysPrcFlowSchemaSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		public SysPrcFlowSchemaSchema(SysPrcFlowSchemaSchema source) : base(source) { }


		#endregion
		
		#region Methods: Private

		private DorraVex.Core.Entities.EntitySchemaColumn CreateDataColumn() {
			DorraVex.Core.DataValueType instance = DataValueTypeManager.GetInstanceByName("Binary");
			DorraVex.Core.Entities.EntitySchemaColumn entitySchemaColumn =
				new DorraVex.Core.Entities.EntitySchemaColumn {
					UId = new System.Guid("be301082-e0c3-4129-a487-f87f28350cbf"),Name = @"Data",
					DataValueType = instance,CreatedInSchemaUId = SchemaUId,
					ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId};
			return entitySchemaColumn;
		}

		#endregion
		
		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = SchemaUId;
			RealUId = SchemaUId;
			Name = SchemaName;
			ParentSchemaUId = DorraVex.Core.Configuration.Constants.SysBaseEntitySchemaUId;
			ExtendParent = false;
			IsDBView = false;
			UseDenyRecordRights = false;
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateDataColumn());
		}

		#endregion
		
		#region Properties: Public

		/// <exclude/>
		public static System.Guid SchemaUId {
			get {
				return new System.Guid("339a9685-bdd3-4bdf-8c5d-bdfaaa89b827");
			}
		}

		public const string SchemaName = "SysPrcFlowSchema";
		
		#endregion
		
	}

	#endregion
	
}
