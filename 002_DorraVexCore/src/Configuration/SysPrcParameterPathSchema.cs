namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Entities.Events;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;


	#region Class: SysPrcParameterPathSchema

	/// <exclude/>
	[NoRuntime()]
	[NoRuntimeTag()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("DorraVex.Core.Entities.MetaModelSchemaGenerator", "1.1.0.0")]
	internal class SysPrcParameterPathSchema : EntitySchema
	{
		
		#region Constructor: Public

		public SysPrcParameterPathSchema(DorraVex.Core.Entities.EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager)
		{
		}
		

		public SysPrcParameterPathSchema(SysPrcParameterPathSchema source, bool isShallowClone)
			: base(source, isShallowClone)
		{
		}

		public SysPrcParameterPathSchema(SysPrcParameterPathSchema source) : base(source) {
		}
		
		#endregion
		
		#region Methods: Private

		private DorraVex.Core.Entities.EntitySchemaColumn CreateIdColumn()
		{
			DorraVex.Core.DataValueType instance = DataValueTypeManager.GetInstanceByName("Guid");
			DorraVex.Core.SystemValue systemInstance = SystemValueManager.GetInstanceByName("AutoGuid");
			DorraVex.Core.Entities.EntitySchemaColumn entitySchemaColumn =
				new DorraVex.Core.Entities.EntitySchemaColumn(this, instance) {
					UId = new System.Guid("{ae0e45ca-c495-4fe7-a39d-3ab7278e1617}"),Name = @"Id",
					UsageType = DorraVex.Core.Entities.EntitySchemaColumnUsageType.Advanced,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId,
					DefValue = new DorraVex.Core.Entities.EntitySchemaColumnDef() {
						Source = DorraVex.Core.Entities.EntitySchemaColumnDefSource.SystemValue,
						ValueSource = systemInstance
					}
				};
			return entitySchemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaColumn CreateSchemaIdColumn() {
			DorraVex.Core.DataValueType instance = DataValueTypeManager.GetInstanceByName("Guid");
			DorraVex.Core.Entities.EntitySchemaColumn entitySchemaColumn =
				new DorraVex.Core.Entities.EntitySchemaColumn {
					UId = new System.Guid("{7a3f802c-54a6-490d-96a8-84124fd07d38}"),Name = @"SchemaId",
					DataValueType = instance,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId};
			return entitySchemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaColumn CreatePathColumn() {
			DorraVex.Core.TextDataValueType instance = 
				new LongTextDataValueType(DataValueTypeManager);
			instance.IsUnicode = false;
			DorraVex.Core.Entities.EntitySchemaColumn entitySchemaColumn =
				new DorraVex.Core.Entities.EntitySchemaColumn {
					UId = new System.Guid("{50cbf80b-091c-4e86-a524-ade68753877d}"),Name = @"Path",
					DataValueType = instance,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId};
			return entitySchemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaIndex CreateSchemaIdIndex() {
			DorraVex.Core.Entities.EntitySchemaIndex entitySchemaIndex =
				new DorraVex.Core.Entities.EntitySchemaIndex {
					UId = new System.Guid("{f500ac10-a23c-43d9-b605-4ce583d95847}"),
					Name = @"IX_SchemaId", IsAutoName = false, IsClustered = true, IsUnique = true,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId};
			DorraVex.Core.Entities.EntitySchemaIndexColumn entitySchemaIndexSchemaId = 
				new DorraVex.Core.Entities.EntitySchemaIndexColumn {
					UId = new System.Guid("{848c4ef0-a912-42a1-b4c8-94adc131eb0e}"),
					ColumnUId = Columns.GetByName("SchemaId").UId,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId
				};
			entitySchemaIndex.Columns.Add(entitySchemaIndexSchemaId);
			DorraVex.Core.Entities.EntitySchemaIndexColumn entitySchemaIndexId = 
				new DorraVex.Core.Entities.EntitySchemaIndexColumn {
					ColumnUId = Columns.GetByName("Id").UId,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId
				};
			entitySchemaIndex.Columns.Add(entitySchemaIndexId);
			return entitySchemaIndex;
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
			PrimaryColumn = CreateIdColumn();
			Columns.Add(PrimaryColumn);
			Columns.Add(CreateSchemaIdColumn());
			Columns.Add(CreatePathColumn());
		}

		protected override void InitializeIndexes() {
			base.InitializeIndexes();
			Indexes.Add(CreateSchemaIdIndex());
		}

		#endregion
		
		#region Properties: Public

		/// <exclude/>
		public static System.Guid SchemaUId {
			get {
				return new System.Guid("{9a66b600-e2b5-4993-b89e-7d45d7d1e2d1}");
			}
		}

		public const string SchemaName = "SysPrcParameterPath";
		
		#endregion
		
	}

	#endregion
	
}
