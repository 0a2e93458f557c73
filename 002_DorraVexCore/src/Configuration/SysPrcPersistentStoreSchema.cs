/*
 * Defines the SysPrcPersistentStore schema on top of the generic persistent store schema. Its name
 * is exposed as a constant and its identifier as a static property, so both can be read without an
 * instance. The schema declares no extra columns, and CreateEntity returns the typed
 * SysPrcPersistentStore entity instead of a plain Entity.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPrcPersistentStoreSchema

	/// <exclude/>
	public class SysPrcPersistentStoreSchema : SysPersistentStoreSchema
	{

		#region Constants: Public

		public const string SysPrcPersistentStoreSchemaName = "SysPrcPersistentStore";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the SysPrcPersistentStore schema.
		/// </summary>
		public static Guid SysPrcPersistentStoreSchemaUId { get; } = new Guid("4e6740df-dce7-4d77-a596-4b5dc138ad4f");

		#endregion

		#region Constructors: Public

		public SysPrcPersistentStoreSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPrcPersistentStoreSchema(SysPrcPersistentStoreSchema source)
			: base(source) {
		}

		public SysPrcPersistentStoreSchema(SysPrcPersistentStoreSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// The UId comes from the static property, so an instance's identifier and
			// SysPrcPersistentStoreSchemaUId always hold the same value.
			UId = SysPrcPersistentStoreSchemaUId;
			Name = "SysPrcPersistentStore";
			ParentSchemaUId = new Guid("4a7c04c5-be8a-4aee-b06b-0cbf89a40d06");
		}

		protected override void InitializeColumns() {
			// Only the inherited columns are set up here, because this override adds none of its
			// own.
			base.InitializeColumns();
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysPrcPersistentStore(userConnection);
		}

		public override object Clone() {
			return new SysPrcPersistentStoreSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysPrcPersistentStoreSchema(this, true);
		}

		#endregion

	}

	#endregion

}
