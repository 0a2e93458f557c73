/*
 * Defines the SysPrcElementTraceLog entity schema: a lookup to the process element log plus a
 * MaxSizeText Data column. InitializeColumns runs the base column setup and then appends the two
 * columns, each built by a virtual factory method that a subclass can override to alter that one
 * column. Entities are plain Entity objects bound to this schema, and Clone and CloneShallow
 * rebuild it through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPrcElementTraceLogSchema

	/// <summary>
	/// Schema of the traced data of process element runs (SysPrcElementTraceLog table).
	/// </summary>
	public class SysPrcElementTraceLogSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysPrcElementTraceLogSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPrcElementTraceLogSchema(SysPrcElementTraceLogSchema source)
			: base(source) {
		}

		public SysPrcElementTraceLogSchema(SysPrcElementTraceLogSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("330bb874-aa5d-4449-887d-fe649f89f9e5");
			Name = "SysPrcElementTraceLog";
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// base.InitializeColumns runs first, so any columns it adds come before the lookup and
			// Data columns added here, in that order.
			Columns.Add(CreateSysProcessElementLogColumn());
			Columns.Add(CreateDataColumn());
		}

		protected virtual EntitySchemaColumn CreateSysProcessElementLogColumn() {
			// The reference UId equals the UId that SysProcessElementLogSchema assigns to itself,
			// so this column links a trace row to a SysProcessElementLog record; it is weak and
			// indexed.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("a5e15f25-5e03-520a-a166-b2a4d0e69950"),
				Name = "SysProcessElementLog",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("330bb874-aa5d-4449-887d-fe649f89f9e5"),
				ModifiedInSchemaUId = new Guid("330bb874-aa5d-4449-887d-fe649f89f9e5"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDataColumn() {
			// Both CreatedInSchemaUId and ModifiedInSchemaUId repeat the UId set in
			// InitializeProperties, as they do for the lookup column above.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("494481fe-045f-5b86-91e6-f9b40f614275"),
				Name = "Data",
				CreatedInSchemaUId = new Guid("330bb874-aa5d-4449-887d-fe649f89f9e5"),
				ModifiedInSchemaUId = new Guid("330bb874-aa5d-4449-887d-fe649f89f9e5"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysPrcElementTraceLogSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysPrcElementTraceLogSchema(this, true);
		}

		#endregion

	}

	#endregion

}
