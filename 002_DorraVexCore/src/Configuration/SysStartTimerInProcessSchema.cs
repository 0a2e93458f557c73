/*
 * Builds the SysStartTimerInProcess schema: a process UId, an integer expression type and a
 * process element UId, all stored without lookup references. Setup calls the base first and then
 * sets this schema's own identity. Its three columns come from overridable factory methods, and
 * CreateEntity and the clone methods serve rows and copies.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysStartTimerInProcessSchema

	/// <summary>
	/// Schema of the start timers of processes (SysStartTimerInProcess table).
	/// </summary>
	public class SysStartTimerInProcessSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysStartTimerInProcessSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysStartTimerInProcessSchema(SysStartTimerInProcessSchema source)
			: base(source) {
		}

		public SysStartTimerInProcessSchema(SysStartTimerInProcessSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			// The base call runs first, so the UId, Name and ParentSchemaUId assigned below
			// replace whatever the base set.
			base.InitializeProperties();
			UId = new Guid("1aa43bbf-3a27-4c04-a7a3-ec66532e5e77");
			Name = "SysStartTimerInProcess";
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// These columns are appended after the inherited ones in this order. Each comes from a
			// virtual factory, so a subclass can replace one column without rewriting the list.
			Columns.Add(CreateProcessUIdColumn());
			Columns.Add(CreateExpressionTypeColumn());
			Columns.Add(CreateProcessElementUIdColumn());
		}

		protected virtual EntitySchemaColumn CreateProcessUIdColumn() {
			// Only ProcessUId is indexed, so only searches by process are backed by an index from
			// this schema; ExpressionType and ProcessElementUId are not indexed.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("1cf45561-fd9d-5eb9-bb27-3bd8afcffc84"),
				Name = "ProcessUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("1aa43bbf-3a27-4c04-a7a3-ec66532e5e77"),
				ModifiedInSchemaUId = new Guid("1aa43bbf-3a27-4c04-a7a3-ec66532e5e77"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateExpressionTypeColumn() {
			// ExpressionType is a bare integer with no lookup reference, so this schema does not
			// restrict which values it can hold.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("6fa8272a-877e-56ab-aa75-671e40329a67"),
				Name = "ExpressionType",
				CreatedInSchemaUId = new Guid("1aa43bbf-3a27-4c04-a7a3-ec66532e5e77"),
				ModifiedInSchemaUId = new Guid("1aa43bbf-3a27-4c04-a7a3-ec66532e5e77"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateProcessElementUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("6b803c6b-a4ee-5882-9892-2774e0107bf4"),
				Name = "ProcessElementUId",
				CreatedInSchemaUId = new Guid("1aa43bbf-3a27-4c04-a7a3-ec66532e5e77"),
				ModifiedInSchemaUId = new Guid("1aa43bbf-3a27-4c04-a7a3-ec66532e5e77"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysStartTimerInProcessSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysStartTimerInProcessSchema(this, true);
		}

		#endregion

	}

	#endregion

}
