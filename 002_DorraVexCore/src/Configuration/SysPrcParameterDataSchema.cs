namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Entities.Events;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;


	#region Class: SysPrcParameterDataSchema

	/// <exclude/>
	[NoRuntime()]
	[NoRuntimeTag()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("DorraVex.Core.Entities.MetaModelSchemaGenerator", "1.1.0.0")]
	internal class SysPrcParameterDataSchema : EntitySchema
	{
		
		#region Constructor: Public

		public SysPrcParameterDataSchema(DorraVex.Core.Entities.EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager)
		{
		}
		

		public SysPrcParameterDataSchema(SysPrcParameterDataSchema source, bool isShallowClone)
			: base(source, isShallowClone)
		{
		}

		public SysPrcParameterDataSchema(SysPrcParameterDataSchema source) : base(source)
		{
		}
		
		#endregion
		
		#region Methods: Private

		private DorraVex.Core.Entities.EntitySchemaColumn CreateIdColumn()
		{
			DorraVex.Core.DataValueType instance = DataValueTypeManager.GetInstanceByName("Guid");
			DorraVex.Core.SystemValue systemInstance = SystemValueManager.GetInstanceByName("AutoGuid");
			DorraVex.Core.Entities.EntitySchemaColumn entitySchemaColumn =
				new DorraVex.Core.Entities.EntitySchemaColumn(this, instance) {
					UId = new System.Guid("{5df22810-3728-43c4-b306-0d349c14f893}"),Name = @"Id",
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

		private DorraVex.Core.Entities.EntitySchemaColumn CreateProcessIdColumn() {
			DorraVex.Core.DataValueType instance = DataValueTypeManager.GetInstanceByName("Guid");
			DorraVex.Core.Entities.EntitySchemaColumn entitySchemaColumn =
				new DorraVex.Core.Entities.EntitySchemaColumn {
					UId = new System.Guid("{5334a007-371c-4bb4-9154-8e65df4c7b96}"),Name = @"ProcessId",
					DataValueType = instance,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId};
			return entitySchemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaColumn CreateParameterIdColumn() {
			DorraVex.Core.DataValueType instance = DataValueTypeManager.GetInstanceByName("Guid");
			DorraVex.Core.Entities.EntitySchemaColumn entitySchemaColumn =
				new DorraVex.Core.Entities.EntitySchemaColumn {
					UId = new System.Guid("{a3207f55-d5b5-4d6a-9376-31e5038ea6b3}"),
					Name = @"ParameterId",
					DataValueType = instance,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId};
			return entitySchemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaColumn CreateValueTypeColumn() {
			DorraVex.Core.DataValueType instance = DataValueTypeManager.GetInstanceByName("Integer");
			DorraVex.Core.Entities.EntitySchemaColumn entitySchemaColumn =
				new DorraVex.Core.Entities.EntitySchemaColumn {
					UId = new System.Guid("{40d8e4b7-d3c0-4cce-9b54-457033a0136e}"),Name = @"ValueType",
					DataValueType = instance,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId};
			return entitySchemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaColumn CreateValueColumn() {
			DorraVex.Core.DataValueType instance = DataValueTypeManager.GetInstanceByName("Binary");
			DorraVex.Core.Entities.EntitySchemaColumn entitySchemaColumn =
				new DorraVex.Core.Entities.EntitySchemaColumn {
					UId = new System.Guid("{ea47e082-0229-4da4-a35a-f742dd2a5c31}"),Name = @"Value",
					DataValueType = instance,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId};
			return entitySchemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaColumn CreateMapInfoColumn() {
			DorraVex.Core.DataValueType instance = DataValueTypeManager.GetInstanceByName("Binary");
			DorraVex.Core.Entities.EntitySchemaColumn entitySchemaColumn =
				new DorraVex.Core.Entities.EntitySchemaColumn {
					UId = new System.Guid("{0bb9233d-7b13-4cd8-99ef-05781107be0c}"),Name = @"MapInfo",
					DataValueType = instance,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId};
			return entitySchemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaIndex CreateProcessIdParameterIdIndex() {
			DorraVex.Core.Entities.EntitySchemaIndex entitySchemaIndex =
				new DorraVex.Core.Entities.EntitySchemaIndex {
					UId = new System.Guid("{e3adbbd2-6d0f-4750-bb4d-3eaa2f1da256}"),
					Name = @"IX_ProcessIdParameterId", IsAutoName = false, IsClustered = true,
					IsUnique = true,
					CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
					CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId};
			void addIndexColumn0(DorraVex.Core.Entities.EntitySchemaIndex index,
					string columnName, string stringUId) {
				DorraVex.Core.Entities.EntitySchemaIndexColumn indexColumn = 
					new DorraVex.Core.Entities.EntitySchemaIndexColumn {  
						UId = new System.Guid(stringUId) , 
						ColumnUId = this.Columns.GetByName(columnName).UId,
						CreatedInSchemaUId = SchemaUId, ModifiedInSchemaUId = SchemaUId,
						CreatedInPackageId = DorraVex.Core.Configuration.Constants.BasePackageId
					};
				index.Columns.Add(indexColumn);
			}
			// Index column: ProcessId.
			addIndexColumn0(entitySchemaIndex, @"ProcessId", 
			"{100b723c-e076-4e7d-9682-8834b0f26fcf}");
			// Index column: ParameterId.
			addIndexColumn0(entitySchemaIndex, @"ParameterId", 
			"{049561af-a370-4939-ad2d-e9f6f95d3bcd}");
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
			Columns.Add(CreateProcessIdColumn());
			Columns.Add(CreateParameterIdColumn());
			Columns.Add(CreateValueTypeColumn());
			Columns.Add(CreateValueColumn());
			Columns.Add(CreateMapInfoColumn());
		}

		protected override void InitializeIndexes() {
			base.InitializeIndexes();
			Indexes.Add(CreateProcessIdParameterIdIndex());
		}

		#endregion
		
		#region Properties: Public

		/// <exclude/>
		public static System.Guid SchemaUId {
			get {
				return new System.Guid("{ee1596a1-b0e1-40de-9014-ad6f9dee8ee5}");
			}
		}

		public const string SchemaName = "SysPrcParameterData";
		
		#endregion
		
	}

	#endregion
	
}
