/*
 * Defines the SysPackageReferenceAssembly schema on top of SysBasePackageElementSchema. After the
 * inherited columns it adds an assembly's full name, its binary data and a .NET Standard flag.
 * Each column comes from an overridable factory stamped with this schema's UId as its creating and
 * modifying schema. CreateEntity returns a typed SysPackageReferenceAssembly, whose FullName, Data
 * and IsNetStandard properties read these same column names.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPackageReferenceAssemblySchema

	/// <exclude/>
	public class SysPackageReferenceAssemblySchema : SysBasePackageElementSchema
	{

		#region Constructors: Public

		public SysPackageReferenceAssemblySchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPackageReferenceAssemblySchema(SysPackageReferenceAssemblySchema source)
			: base(source) {
		}

		public SysPackageReferenceAssemblySchema(SysPackageReferenceAssemblySchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("5ace0879-2978-4c92-9589-3feccd2ec9f8");
			Name = "SysPackageReferenceAssembly";
			ParentSchemaUId = new Guid("BF346BE1-475D-4330-84FD-BEA156AC7783");
		}

		/// <summary>
		/// Column order follows the Add calls. None of the three columns added here is a lookup or
		/// indexed.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateFullNameColumn());
			Columns.Add(CreateDataColumn());
			Columns.Add(CreateIsNetStandardColumn());
		}

		/// <summary>
		/// FullName uses MaxSizeText rather than the MediumText type used for text columns
		/// elsewhere in these schemas.
		/// </summary>
		protected virtual EntitySchemaColumn CreateFullNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("891ac192-b54d-54ea-b311-f3d111becc72"),
				Name = "FullName",
				CreatedInSchemaUId = new Guid("5ace0879-2978-4c92-9589-3feccd2ec9f8"),
				ModifiedInSchemaUId = new Guid("5ace0879-2978-4c92-9589-3feccd2ec9f8"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// A binary column that the entity exposes as a Stream through GetStreamValue and
		/// SetStreamValue.
		/// </summary>
		protected virtual EntitySchemaColumn CreateDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("f3f37678-1746-58f6-9d95-28e520940659"),
				Name = "Data",
				CreatedInSchemaUId = new Guid("5ace0879-2978-4c92-9589-3feccd2ec9f8"),
				ModifiedInSchemaUId = new Guid("5ace0879-2978-4c92-9589-3feccd2ec9f8"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The Boolean column behind the entity's IsNetStandard property. No default is set here.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIsNetStandardColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("d62412c6-95bc-583c-b89d-85e32ea2c4eb"),
				Name = "IsNetStandard",
				CreatedInSchemaUId = new Guid("5ace0879-2978-4c92-9589-3feccd2ec9f8"),
				ModifiedInSchemaUId = new Guid("5ace0879-2978-4c92-9589-3feccd2ec9f8"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysPackageReferenceAssembly(userConnection);
		}

		public override object Clone() {
			return new SysPackageReferenceAssemblySchema(this);
		}

		/// <summary>
		/// The shallow variant of Clone, which passes true to the copy constructor.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysPackageReferenceAssemblySchema(this, true);
		}

		#endregion

	}

	#endregion

}
