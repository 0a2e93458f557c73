/*
 * Defines the SysAdminOperation schema on top of the code-lookup schema. InitializeProperties sets
 * its UId, Name and parent, and InitializeColumns appends a folder lookup and a Boolean flag after
 * the inherited columns. CreateEntity, Clone and CloneShallow then hand out typed records and
 * copies. Each initialize override calls its base version first, so the inherited setup runs
 * before the values here replace or extend it.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysAdminOperationSchema

	/// <exclude/>
	public class SysAdminOperationSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		/// <summary>
		/// Adds nothing to the base constructor; the values specific to this schema come from the
		/// overrides in this class.
		/// </summary>
		public SysAdminOperationSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysAdminOperationSchema(SysAdminOperationSchema source)
			: base(source) {
		}

		public SysAdminOperationSchema(SysAdminOperationSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base runs first, so these three assignments replace whatever it set. The UId here
		/// must match the CreatedInSchemaUId and ModifiedInSchemaUId of both columns this class
		/// creates.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("C8FD2FD0-1F44-48C7-84E4-045250B9A638");
			Name = "SysAdminOperation";
			ParentSchemaUId = new Guid("55728900-40F3-4d1b-B2E9-BD4728B5FAB6");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysFolderColumn());
			Columns.Add(CreateUseSystemOperationRestrictionsColumn());
		}

		/// <summary>
		/// Lookup whose reference schema is resolved through the manager named in
		/// EntitySchemaManagerName. Because the factory is virtual, a subclass can replace this one
		/// column without touching the other.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysFolderColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("A3421CCC-16AB-4EF5-A941-A868BBA1AEFD"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("0605c3d2-2bdd-593d-a56d-6b309447f479"),
				Name = "SysFolder",
				CreatedInSchemaUId = new Guid("C8FD2FD0-1F44-48C7-84E4-045250B9A638"),
				ModifiedInSchemaUId = new Guid("C8FD2FD0-1F44-48C7-84E4-045250B9A638"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateUseSystemOperationRestrictionsColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("6832f2c5-2243-5124-9b9c-48ffd1913888"),
				Name = "UseSystemOperationRestrictions",
				CreatedInSchemaUId = new Guid("C8FD2FD0-1F44-48C7-84E4-045250B9A638"),
				ModifiedInSchemaUId = new Guid("C8FD2FD0-1F44-48C7-84E4-045250B9A638"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysAdminOperation record rather than a plain Entity bound to this
		/// schema.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysAdminOperation(userConnection);
		}

		public override object Clone() {
			return new SysAdminOperationSchema(this);
		}

		/// <summary>
		/// Passes true for isShallowClone, whereas Clone uses the one-argument copy constructor;
		/// how much each copies is decided by the base constructors.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysAdminOperationSchema(this, true);
		}

		#endregion

	}

	#endregion

}
