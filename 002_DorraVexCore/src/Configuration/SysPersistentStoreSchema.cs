/*
 * Defines the entity schema named SysPersistentStore with three columns of its own: indexed
 * MediumText GroupKey and Key, and a binary Value. Its name and UId are also public static members
 * readable without an instance. The columns use the static UId property as their creating and
 * modifying schema, so that identifier is written in one place. CreateEntity returns
 * SysPersistentStore objects.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPersistentStoreSchema

	/// <exclude/>
	public class SysPersistentStoreSchema : SysBaseEntitySchema
	{

		#region Constants: Public

		/// <summary>
		/// Holds the same string that InitializeProperties assigns to Name through its own literal,
		/// so the two must be kept equal.
		/// </summary>
		public const string SysPersistentStoreSchemaName = "SysPersistentStore";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the SysPersistentStore schema.
		/// </summary>
		public static Guid SysPersistentStoreSchemaUId { get; } = new Guid("4a7c04c5-be8a-4aee-b06b-0cbf89a40d06");

		#endregion

		#region Constructors: Public

		public SysPersistentStoreSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPersistentStoreSchema(SysPersistentStoreSchema source)
			: base(source) {
		}

		public SysPersistentStoreSchema(SysPersistentStoreSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// The static property returns the single value set by its initializer, the same value
			// the columns below record.
			UId = SysPersistentStoreSchemaUId;
			Name = "SysPersistentStore";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		/// <summary>
		/// Three columns follow the base columns.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateGroupKeyColumn());
			Columns.Add(CreateKeyColumn());
			Columns.Add(CreateValueColumn());
		}

		/// <summary>
		/// GroupKey and Key are both MediumText and both marked IsIndexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateGroupKeyColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("a24b82ab-ba2a-5a26-903d-c20315a035dc"),
				Name = "GroupKey",
				IsIndexed = true,
				CreatedInSchemaUId = SysPersistentStoreSchemaUId,
				ModifiedInSchemaUId = SysPersistentStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateKeyColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("860f4bfb-4eaf-5340-b825-aaaae3b35169"),
				Name = "Key",
				IsIndexed = true,
				CreatedInSchemaUId = SysPersistentStoreSchemaUId,
				ModifiedInSchemaUId = SysPersistentStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Value is Binary and, unlike the two key columns, not indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("5580c327-8021-59c5-85e0-c8eaa521bed4"),
				Name = "Value",
				CreatedInSchemaUId = SysPersistentStoreSchemaUId,
				ModifiedInSchemaUId = SysPersistentStoreSchemaUId,
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Records of this schema are built as SysPersistentStore objects.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysPersistentStore(userConnection);
		}

		public override object Clone() {
			// Returns the concrete type through the copy constructor.
			return new SysPersistentStoreSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Passes true so the base takes the shallow clone path.
			return new SysPersistentStoreSchema(this, true);
		}

		#endregion

	}

	#endregion

}
