/*
 * Defines the entity schema named SysPrcElMIHistoryLog, which sets its identity and parent but
 * adds no columns beyond those of the base. There is no typed entity class for it: CreateEntity
 * returns a plain Entity whose Schema is this instance.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPrcElMIHistoryLogSchema

	/// <summary>
	/// Schema of the history log records of the instances of multi-instance process elements (SysPrcElMIHistoryLog table).
	/// </summary>
	public class SysPrcElMIHistoryLogSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysPrcElMIHistoryLogSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPrcElMIHistoryLogSchema(SysPrcElMIHistoryLogSchema source)
			: base(source) {
		}

		public SysPrcElMIHistoryLogSchema(SysPrcElMIHistoryLogSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("fc2b2d79-b1bb-4c83-9fbb-ff9650b42e4a");
			Name = "SysPrcElMIHistoryLog";
			// Same parent as SysPackageSchema, written in lower case, which Guid parsing ignores.
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Setting Schema to this binds the generic entity to this exact instance, which is a
			// clone when called on one.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysPrcElMIHistoryLogSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysPrcElMIHistoryLogSchema(this, true);
		}

		#endregion

	}

	#endregion

}
