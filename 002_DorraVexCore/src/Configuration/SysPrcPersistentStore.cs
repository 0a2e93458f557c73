/*
 * Entity class for the process engine's persistent store, bound by name to the
 * SysPrcPersistentStore schema; SysPrcPersistentStoreSchema.CreateEntity returns instances of this
 * class.
 */
namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysPrcPersistentStore

	/// <summary>
	/// Persistent store of the process engine.
	/// </summary>
	public class SysPrcPersistentStore : SysPersistentStore
	{

		#region Constructors: Public

		public SysPrcPersistentStore(UserConnection userConnection)
			: base(userConnection) {
			// This string equals SysPrcPersistentStoreSchema.SysPrcPersistentStoreSchemaName, and
			// that shared name is what ties this entity to its schema.
			SchemaName = "SysPrcPersistentStore";
		}

		public SysPrcPersistentStore(SysPrcPersistentStore source)
			: base(source) {
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysPrcPersistentStore(this);
		}

		#endregion

	}

	#endregion

}
