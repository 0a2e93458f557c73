/*
 * Declares the SysProcessStatus lookup schema. It sets only the UId, name and parent and adds no
 * columns, so all its columns come from SysBaseLookupSchema. Rows are plain Entity objects bound
 * to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProcessStatusSchema

	/// <summary>
	/// Schema of the statuses of process runs and of their elements (SysProcessStatus table).
	/// </summary>
	public class SysProcessStatusSchema : SysBaseLookupSchema
	{

		#region Constructors: Public

		public SysProcessStatusSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProcessStatusSchema(SysProcessStatusSchema source)
			: base(source) {
		}

		public SysProcessStatusSchema(SysProcessStatusSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// The Status column of SysProcessLogSchema references this exact UId, so changing it
			// breaks that link.
			UId = new Guid("dc1e2217-9af0-4216-935b-ace805adc929");
			Name = "SysProcessStatus";
			// This parent differs from the one used by the SysBaseEntitySchema descendants here.
			ParentSchemaUId = new Guid("DD293514-679A-43a5-B682-34F087AF1178");
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysProcessStatusSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProcessStatusSchema(this, true);
		}

		#endregion

	}

	#endregion

}
