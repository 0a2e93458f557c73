/*
 * Builds a schema with a single column, a Guid Id that is also the primary column, and no parent
 * schema. InitializePrimaryColumn creates the Id column, and InitializeColumns then adds that same
 * instance to Columns. The two steps must run in that order.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEmptySchema

	/// <summary>
	/// Schema of the table without rows that a query reads in place of a schema it may not read (SysEmpty table).
	/// </summary>
	public class SysEmptySchema : EntitySchema
	{

		#region Constructors: Public

		public SysEmptySchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEmptySchema(SysEmptySchema source)
			: base(source) {
		}

		public SysEmptySchema(SysEmptySchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("22703FC3-94E5-4bea-A7E2-6EFAA337FEBD");
			Name = "SysEmpty";
			// Guid.Empty names no parent; unlike the other schemas here, this class derives from
			// EntitySchema directly.
			ParentSchemaUId = Guid.Empty;
		}

		protected override void InitializePrimaryColumn() {
			base.InitializePrimaryColumn();
			PrimaryColumn = CreateIdColumn();
		}

		/// <summary>
		/// Adds the primary column object itself rather than building a second Id column, so
		/// PrimaryColumn and Columns share one Id entry.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(PrimaryColumn);
		}

		/// <summary>
		/// Plain Guid with no index or default. Its created and modified UIds equal this schema's
		/// own UId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("1c45a7f0-8bf9-5299-b069-72e919411a6b"),
				Name = "Id",
				CreatedInSchemaUId = new Guid("22703FC3-94E5-4bea-A7E2-6EFAA337FEBD"),
				ModifiedInSchemaUId = new Guid("22703FC3-94E5-4bea-A7E2-6EFAA337FEBD"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysEmpty(userConnection);
		}

		public override object Clone() {
			return new SysEmptySchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysEmptySchema(this, true);
		}

		#endregion

	}

	#endregion

}
