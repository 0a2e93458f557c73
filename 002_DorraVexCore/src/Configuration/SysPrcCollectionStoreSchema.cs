/*
 * Defines the SysPrcCollectionStore entity schema: a Guid primary key Id, Guid columns ProcessId,
 * ParameterId and ContextId, a non-Unicode long-text ParameterPath, an Integer Index and a Binary
 * Value. The schema also declares one clustered unique index over every column except Id and
 * Value. Each protected override calls its base version first, then sets properties, adds columns
 * or adds the index. The private Create methods each build one column or the index, and all of
 * them stamp the same schema UId and base package id. The index builder finds columns by name, so
 * those columns must already be in Columns when it runs.
 */
namespace DorraVex.Core.Configuration
{
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using System;
	
	#region Class: SysPrcCollectionStoreSchema

	/// <exclude/>
	internal class SysPrcCollectionStoreSchema : DorraVex.Core.Entities.EntitySchema
	{

		#region Constructors: Public

		public SysPrcCollectionStoreSchema(DorraVex.Core.Entities.EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPrcCollectionStoreSchema(SysPrcCollectionStoreSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		public SysPrcCollectionStoreSchema(SysPrcCollectionStoreSchema source)
			: base(source) {
		}

		#endregion

		#region Constants: Public
		
		public const string SysPrcCollectionStoreSchemaName = "SysPrcCollectionStore";

		#endregion

		#region Properties: Public

		/// <summary>
		/// This value is shared by the schema's UId and RealUId and by the CreatedInSchemaUId and
		/// ModifiedInSchemaUId of every column, the index and its index columns.
		/// </summary>
		public static Guid SysPrcCollectionStoreSchemaUId
		{
			get;
		} = new Guid("4c4ecd73-ebd8-4a06-a3e5-f5b01e603095");

		#endregion

		#region Methods: Private

		private DorraVex.Core.Entities.EntitySchemaColumn CreateIdColumn()
		{
			// Unlike the other columns, Id is built through the constructor that takes the schema
			// and the data type. Its default value comes from the system value named AutoGuid, and
			// it is marked Advanced usage.
			DorraVex.Core.Entities.EntitySchemaColumn schemaColumn = new DorraVex.Core.Entities.EntitySchemaColumn(this, this.DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("{AE0E45CA-C495-4FE7-A39D-3AB7278E1617}"),
				Name = "Id",
				UsageType = DorraVex.Core.Entities.EntitySchemaColumnUsageType.Advanced,
				CreatedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				ModifiedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId,
				DefValue = new DorraVex.Core.Entities.EntitySchemaColumnDef {
					Source = DorraVex.Core.Entities.EntitySchemaColumnDefSource.SystemValue,
					ValueSource = this.SystemValueManager.GetInstanceByName("AutoGuid"),
				},
			};
			return schemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaColumn CreateProcessIdColumn()
		{
			// ProcessId is a plain Guid column with no default value, and it is the leading column
			// of the unique index.
			DorraVex.Core.Entities.EntitySchemaColumn schemaColumn = new DorraVex.Core.Entities.EntitySchemaColumn {
				UId = new Guid("107e3797-0f73-48f1-82a0-dc23d982bd86"),
				Name = "ProcessId",
				DataValueType = this.DataValueTypeManager.GetInstanceByName("Guid"),
				CreatedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				ModifiedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId,
			};
			return schemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaColumn CreateParameterPathColumn()
		{
			// The long-text type is created here and IsUnicode is set to false on it before it is
			// attached to the column.
			TextDataValueType textDataValueType = new LongTextDataValueType(this.DataValueTypeManager);
			textDataValueType.IsUnicode = false;
			DorraVex.Core.Entities.EntitySchemaColumn schemaColumn = new DorraVex.Core.Entities.EntitySchemaColumn {
				UId = new Guid("bd760ee5-c2d9-4f2a-9ba7-d3f4420a0e1e"),
				Name = "ParameterPath",
				DataValueType = textDataValueType,
				CreatedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				ModifiedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId,
			};
			return schemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaColumn CreateParameterIdColumn()
		{
			DorraVex.Core.Entities.EntitySchemaColumn schemaColumn = new DorraVex.Core.Entities.EntitySchemaColumn {
				UId = new Guid("5b993fbb-5ed5-4d8d-bc4e-a568a6e9bc99"),
				Name = "ParameterId",
				DataValueType = this.DataValueTypeManager.GetInstanceByName("Guid"),
				CreatedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				ModifiedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId,
			};
			return schemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaColumn CreateContextIdColumn()
		{
			DorraVex.Core.Entities.EntitySchemaColumn schemaColumn = new DorraVex.Core.Entities.EntitySchemaColumn {
				UId = new Guid("dff4844f-b1ce-4419-a714-89324cdcea65"),
				Name = "ContextId",
				DataValueType = this.DataValueTypeManager.GetInstanceByName("Guid"),
				CreatedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				ModifiedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId,
			};
			return schemaColumn;
		}

		/// <summary>
		/// Index is the last key column of the unique index. Rows with equal ProcessId, ContextId,
		/// ParameterPath and ParameterId can coexist only if their Index differs. For example,
		/// Index 0 and Index 1 are both allowed, but a second row with Index 0 is not.
		/// </summary>
		private DorraVex.Core.Entities.EntitySchemaColumn CreateIndexColumn()
		{
			DorraVex.Core.Entities.EntitySchemaColumn schemaColumn = new DorraVex.Core.Entities.EntitySchemaColumn {
				UId = new Guid("99032a6a-cfae-4356-a953-7fe44b74e87a"),
				Name = "Index",
				DataValueType = this.DataValueTypeManager.GetInstanceByName("Integer"),
				CreatedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				ModifiedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId,
			};
			return schemaColumn;
		}

		/// <summary>
		/// Value holds binary data and is not part of the index, so it plays no part in uniqueness.
		/// </summary>
		private DorraVex.Core.Entities.EntitySchemaColumn CreateValueColumn()
		{
			DorraVex.Core.Entities.EntitySchemaColumn schemaColumn = new DorraVex.Core.Entities.EntitySchemaColumn {
				UId = new Guid("324f4947-38f8-4596-8dcb-b29f47418a32"),
				Name = "Value",
				DataValueType = this.DataValueTypeManager.GetInstanceByName("Binary"),
				CreatedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				ModifiedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId,
			};
			return schemaColumn;
		}

		private DorraVex.Core.Entities.EntitySchemaIndex CreateCompositeParameterPathIndex()
		{
			// IsAutoName is false, so the index keeps the fixed name given here.
			DorraVex.Core.Entities.EntitySchemaIndex result = new DorraVex.Core.Entities.EntitySchemaIndex {
				UId = new Guid("{e606aa34-1138-4c92-93cf-331cec6d3269}"),
				Name = "ICU_SysPrcCollectionStore",
				IsAutoName = false,
				IsClustered = true,
				IsUnique = true,
				CreatedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				ModifiedInSchemaUId = SysPrcCollectionStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId,
			};
			// The local function captures result and looks up each column's UId by name from the
			// schema's Columns.
			void AddIndexColumn(string name, string stringUId){
				result.Columns.Add(new DorraVex.Core.Entities.EntitySchemaIndexColumn {
					UId = new Guid(stringUId),
					ColumnUId = Columns.GetByName(name).UId,
					CreatedInSchemaUId = SysPrcCollectionStoreSchemaUId,
					ModifiedInSchemaUId = SysPrcCollectionStoreSchemaUId,
					CreatedInPackageId = Constants.BasePackageId,
				});
			}
			// The call order sets the key order: ProcessId, ContextId, ParameterPath, ParameterId,
			// Index. This differs from the order in which the columns are added.
			AddIndexColumn("ProcessId", "{54d5cbfb-f854-45e3-bac4-59aa7f450806}");
			AddIndexColumn("ContextId", "{2bd3733b-7993-4a66-8c4e-762cbe1cab35}");
			AddIndexColumn("ParameterPath", "{549c3e3a-c9b7-40ae-9e01-66d2c8d2f1cb}");
			AddIndexColumn("ParameterId", "{922f3493-09a0-4f1f-bfa1-622f354bea60}");
			AddIndexColumn("Index", "{d1b1f1a8-5913-46e6-873a-5c8796c25127}");
			return result;
		}

		#endregion


		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// UId and RealUId are both set to the same static value.
			UId = SysPrcCollectionStoreSchemaUId;
			RealUId = SysPrcCollectionStoreSchemaUId;
			Name = SysPrcCollectionStoreSchemaName;
			// The parent is the base entity schema, and ExtendParent is false.
			ParentSchemaUId = Constants.SysBaseEntitySchemaUId;
			ExtendParent = false;
			IsDBView = false;
			UseDenyRecordRights = false;
		}

		protected override void InitializeColumns(){
			base.InitializeColumns();
			// Id is assigned as PrimaryColumn and added to Columns first. All later columns are
			// appended in the order shown.
			PrimaryColumn = CreateIdColumn( );
			Columns.Add(PrimaryColumn);
			Columns.Add(CreateProcessIdColumn( ));
			Columns.Add(CreateParameterPathColumn( ));
			Columns.Add(CreateParameterIdColumn( ));
			Columns.Add(CreateContextIdColumn( ));
			Columns.Add(CreateIndexColumn( ));
			Columns.Add(CreateValueColumn( ));
		}

		protected override void InitializeIndexes() {
			base.InitializeIndexes();
			Indexes.Add(CreateCompositeParameterPathIndex());
		}

		#endregion

	}

	#endregion

}
