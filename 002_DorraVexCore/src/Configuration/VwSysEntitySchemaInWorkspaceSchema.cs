/*
 * Extends the VwSysSchemaInWorkspace view schema with a single Boolean column,
 * NeedUpdateStructure. It derives from VwSysSchemaInWorkspaceSchema, and its ParentSchemaUId
 * equals that class's UId. As a result, base.InitializeColumns brings in all ten inherited columns
 * before the new one is added.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: VwSysEntitySchemaInWorkspaceSchema

	/// <summary>
	/// Schema of the view of the entity schemas of the packages of each workspace (VwSysEntitySchemaInWorkspace view).
	/// </summary>
	[IsDBView]
	public class VwSysEntitySchemaInWorkspaceSchema : VwSysSchemaInWorkspaceSchema
	{

		#region Constructors: Public

		public VwSysEntitySchemaInWorkspaceSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public VwSysEntitySchemaInWorkspaceSchema(VwSysEntitySchemaInWorkspaceSchema source)
			: base(source) {
		}

		public VwSysEntitySchemaInWorkspaceSchema(VwSysEntitySchemaInWorkspaceSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Repeated as a literal in NeedUpdateStructure's created and modified ids, so all
			// three must change together.
			UId = new Guid("2e155463-3ff1-4ccf-8584-4ec8d7233111");
			Name = "VwSysEntitySchemaInWorkspace";
			// Matches the UId set in VwSysSchemaInWorkspaceSchema.InitializeProperties, tying the
			// schema parent to the C# base class.
			ParentSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868");
		}

		/// <summary>
		/// The base must run first, so the ten inherited columns precede NeedUpdateStructure.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateNeedUpdateStructureColumn());
		}

		protected virtual EntitySchemaColumn CreateNeedUpdateStructureColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("5b89bc36-88c1-5abe-8d5d-231c92b9ddbf"),
				Name = "NeedUpdateStructure",
				CreatedInSchemaUId = new Guid("2e155463-3ff1-4ccf-8584-4ec8d7233111"),
				ModifiedInSchemaUId = new Guid("2e155463-3ff1-4ccf-8584-4ec8d7233111"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns a generic Entity bound to this schema, so the extra column is visible through
		/// it.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		/// <summary>
		/// Without this override, the inherited Clone would construct a
		/// VwSysSchemaInWorkspaceSchema and drop this type.
		/// </summary>
		public override object Clone() {
			return new VwSysEntitySchemaInWorkspaceSchema(this);
		}

		/// <summary>
		/// Without this override, the inherited CloneShallow would also return the base view type.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new VwSysEntitySchemaInWorkspaceSchema(this, true);
		}

		#endregion

	}

	#endregion

}
