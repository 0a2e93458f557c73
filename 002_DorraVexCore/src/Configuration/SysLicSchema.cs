/*
 * Builds the SysLic entity schema from fixed identifiers. InitializeProperties sets its UId, name
 * and parent, and InitializeColumns appends nine columns after the inherited ones, each made by
 * its own virtual factory so a subclass can replace one column without touching the rest. Every
 * column records this schema's UId as the schema it was created and modified in, and the base
 * package as where it was created. CreateEntity returns a typed SysLic, and Clone and CloneShallow
 * go through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysLicSchema

	/// <exclude/>
	public class SysLicSchema : SysBaseLookupSchema
	{

		#region Constructors: Public

		/// <summary>
		/// Does no work of its own; the manager is passed straight to the base constructor.
		/// </summary>
		public SysLicSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		/// <summary>
		/// Copy constructors reached from Clone and CloneShallow below; the second one passes the
		/// shallow-clone flag on to the base.
		/// </summary>
		public SysLicSchema(SysLicSchema source)
			: base(source) {
		}

		public SysLicSchema(SysLicSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			// The base runs first, so the UId, Name and ParentSchemaUId set below replace anything
			// the base assigned.
			base.InitializeProperties();
			// Each column factory repeats this literal for CreatedInSchemaUId and
			// ModifiedInSchemaUId, so changing it here alone leaves the columns naming the old
			// UId.
			UId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC");
			Name = "SysLic";
			ParentSchemaUId = new Guid("DD293514-679A-43a5-B682-34F087AF1178");
		}

		protected override void InitializeColumns() {
			// Inherited columns are added first; the nine below follow them in the order of these
			// calls.
			base.InitializeColumns();
			Columns.Add(CreateSysLicPackageColumn());
			Columns.Add(CreateLicVersionColumn());
			Columns.Add(CreateCountColumn());
			Columns.Add(CreateStartDateColumn());
			Columns.Add(CreateDueDateColumn());
			Columns.Add(CreateKeyColumn());
			Columns.Add(CreateLicTypeColumn());
			Columns.Add(CreateSSPSchemaCountColumn());
			Columns.Add(CreateSSPAdministratedSchemaCountColumn());
		}

		protected virtual EntitySchemaColumn CreateSysLicPackageColumn() {
			// Indexed lookup. SysLicUserSchema points its SysLicPackage column at the same
			// reference schema UId and the same manager name.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("55e74763-d664-5621-aeb3-b2ad5239ac13"),
				Name = "SysLicPackage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				ModifiedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateLicVersionColumn() {
			// Medium-length text, while Key below uses the unlimited text type.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("316703f7-304b-5416-81df-514569d8f489"),
				Name = "LicVersion",
				CreatedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				ModifiedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateCountColumn() {
			// Plain integer count. No range is set here, so any limit has to be enforced outside
			// the schema.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("c039cea7-9fcf-5ff0-bd2b-b0671d0bb180"),
				Name = "Count",
				CreatedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				ModifiedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateStartDateColumn() {
			// StartDate and DueDate use the date-only type, not DateTime.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Date")) {
				UId = new Guid("2b1ed871-c7fb-5c17-93ff-57672b304508"),
				Name = "StartDate",
				CreatedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				ModifiedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDueDateColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Date")) {
				UId = new Guid("3d56808c-998a-5ecc-b282-8eeb0a27c4ed"),
				Name = "DueDate",
				CreatedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				ModifiedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateKeyColumn() {
			// Uses MaxSizeText, the unbounded text type, so long key strings are not cut to a
			// medium length.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("80c71eb5-7a58-5c58-8bb2-0654157f03f6"),
				Name = "Key",
				CreatedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				ModifiedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateLicTypeColumn() {
			// Stored as an integer. The SysLicType enum and SysLicTypeSchema value list use 0 for
			// Personal, 1 for Competitive and 2 for Server.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("ac908d2c-be02-5f93-b33e-5a74192e66b7"),
				Name = "LicType",
				CreatedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				ModifiedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSSPSchemaCountColumn() {
			// This count and SSPAdministratedSchemaCount below are separate integer columns with
			// no link between them in the schema.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("8bdd0a17-f4d6-5038-9c88-1b4e5bf81932"),
				Name = "SSPSchemaCount",
				CreatedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				ModifiedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSSPAdministratedSchemaCountColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("991daaba-7cd2-5158-8e98-555fef17c2dc"),
				Name = "SSPAdministratedSchemaCount",
				CreatedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				ModifiedInSchemaUId = new Guid("304B4026-1343-4F34-B937-F65DA9E50BFC"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysLic, not a plain Entity as the lookup and audit schemas do.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysLic(userConnection);
		}

		public override object Clone() {
			return new SysLicSchema(this);
		}

		/// <summary>
		/// The true flag selects the base's shallow copy; Clone above uses the full copy
		/// constructor.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysLicSchema(this, true);
		}

		#endregion

	}

	#endregion

}
