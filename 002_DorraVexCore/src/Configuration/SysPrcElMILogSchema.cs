/*
 * Defines the SysPrcElMILog entity schema, which declares no columns of its own.
 * InitializeProperties gives it its identifier, name and parent schema. CreateEntity yields plain
 * Entity objects bound to this schema, and the two clone methods copy it through the matching
 * constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPrcElMILogSchema

	/// <summary>
	/// Schema of the log records of the instances of multi-instance process elements (SysPrcElMILog table).
	/// </summary>
	public class SysPrcElMILogSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysPrcElMILogSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPrcElMILogSchema(SysPrcElMILogSchema source)
			: base(source) {
		}

		public SysPrcElMILogSchema(SysPrcElMILogSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			// Base properties are set first, so the identifier, name and parent schema assigned
			// below overwrite the inherited values rather than being overwritten by them.
			base.InitializeProperties();
			UId = new Guid("8e4d4f27-4123-42f1-9afc-d19701ce153a");
			Name = "SysPrcElMILog";
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysPrcElMILogSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysPrcElMILogSchema(this, true);
		}

		#endregion

	}

	#endregion

}
