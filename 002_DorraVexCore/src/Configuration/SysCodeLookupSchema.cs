/*
 * Adds an indexed MediumText Code column to the base lookup schema and supplies SysCodeLookup as
 * its typed entity. Several schemas in this folder derive from it: they inherit the Code column
 * and replace the identity in their own InitializeProperties.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysCodeLookupSchema

	/// <exclude/>
	[IsVirtual]
	public class SysCodeLookupSchema : SysBaseLookupSchema
	{

		#region Constructors: Public

		public SysCodeLookupSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysCodeLookupSchema(SysCodeLookupSchema source)
			: base(source) {
		}

		#endregion

		#region Constructors: Protected

		public SysCodeLookupSchema(SysCodeLookupSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Constants.SysCodeLookupSchemaUId also serves as the Code column's created and modified
		/// schema UId, so the two stay in step.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = Constants.SysCodeLookupSchemaUId;
			Name = "SysCodeLookup";
			ParentSchemaUId = Constants.SysBaseLookupSchemaUId;
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateCodeColumn());
		}

		/// <summary>
		/// Creates the Code column, indexed, by which records of a code list are found.
		/// </summary>
		protected virtual EntitySchemaColumn CreateCodeColumn() {
			// Besides the UId, created and modified schema UIds come from the same constant as the
			// schema's identity, not from literal Guids.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("ba30c4eb-3254-485b-8ffb-e779ea2206ba"),
				Name = "Code",
				IsIndexed = true,
				CreatedInSchemaUId = Constants.SysCodeLookupSchemaUId,
				ModifiedInSchemaUId = Constants.SysCodeLookupSchemaUId,
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed entity whose SchemaName is "SysCodeLookup", matching the Name above.
		/// The subclasses in this folder override this method.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysCodeLookup(userConnection);
		}

		/// <summary>
		/// Each subclass repeats this override. Without it, cloning a subclass would produce a
		/// plain SysCodeLookupSchema.
		/// </summary>
		public override object Clone() {
			return new SysCodeLookupSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysCodeLookupSchema(this, true);
		}

		#endregion

	}

	#endregion

}
