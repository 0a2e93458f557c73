/*
 * Schema definition for SysSchema rows, which the content, property and source schemas in this
 * folder reference through their SysSchema lookups. It derives from SysBasePackageElementSchema
 * and uses a parent UId different from the other schemas here. It appends fifteen columns after
 * the inherited ones: text for naming and description, a self-referencing Parent lookup, extension
 * flags, a LockedBy lookup, binary metadata and descriptor, three modification timestamps, error
 * text, a checksum and an IsNetStandard flag. CreateEntity builds typed SysSchema entities.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSchemaSchema

	/// <exclude/>
	public class SysSchemaSchema : SysBasePackageElementSchema
	{

		#region Constructors: Public

		public SysSchemaSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSchemaSchema(SysSchemaSchema source)
			: base(source) {
		}

		public SysSchemaSchema(SysSchemaSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// The SysSchema lookup columns in SysSchemaContentSchema, SysSchemaPropertySchema and
			// SysSchemaSourceSchema reference this UId. Changing it here would leave those
			// references pointing at the old value.
			UId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15");
			Name = "SysSchema";
			// This parent UId differs from the 1BAB9DCF parent used by the other schemas in this
			// folder.
			ParentSchemaUId = new Guid("BF346BE1-475D-4330-84FD-BEA156AC7783");
		}

		protected override void InitializeColumns() {
			// Base columns come first. The fifteen below are appended in exactly this order, each
			// from an overridable factory.
			base.InitializeColumns();
			Columns.Add(CreateManagerNameColumn());
			Columns.Add(CreateCaptionColumn());
			Columns.Add(CreateDescriptionColumn());
			Columns.Add(CreateParentColumn());
			Columns.Add(CreateExtendParentColumn());
			Columns.Add(CreateDenyExtendingColumn());
			Columns.Add(CreateLockedByColumn());
			Columns.Add(CreateMetaDataColumn());
			Columns.Add(CreateMetaDataModifiedOnColumn());
			Columns.Add(CreateClientContentModifiedOnColumn());
			Columns.Add(CreateStructureModifiedOnColumn());
			Columns.Add(CreateDescriptorColumn());
			Columns.Add(CreateLastErrorColumn());
			Columns.Add(CreateChecksumColumn());
			Columns.Add(CreateIsNetStandardColumn());
		}

		protected virtual EntitySchemaColumn CreateManagerNameColumn() {
			// ManagerName is indexed, one of only two indexed columns added here; Parent is the
			// other.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("3c5edd13-67a2-5c7b-b345-32185fbb97b3"),
				Name = "ManagerName",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateCaptionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("12d2544b-9c5b-501a-845c-3ddc05eca29e"),
				Name = "Caption",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDescriptionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("ea6a4157-d020-55f9-8720-6d19b32dfc45"),
				Name = "Description",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateParentColumn() {
			// This is a self reference: ReferenceSchemaUId equals this schema's own UId, so Parent
			// points to another SysSchema row and rows can chain to their parents.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("198f7d8e-f2ed-571f-adf7-54d405299944"),
				Name = "Parent",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateExtendParentColumn() {
			// ExtendParent and DenyExtending are plain Boolean columns. The schema defines no rule
			// linking them to each other or to Parent.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("aca43746-3e6d-566d-bcba-3ea7673bd2c2"),
				Name = "ExtendParent",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDenyExtendingColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("dd56dafe-8e37-5ade-9a50-da1d139f9a6d"),
				Name = "DenyExtending",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateLockedByColumn() {
			// References the same schema UId as the SysAdminUnit column of
			// SysRepositoryUserSchema. Unlike Parent, it is not indexed.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("625caa50-5e02-5614-896c-f8b7141302c8"),
				Name = "LockedBy",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateMetaDataColumn() {
			// MetaData and Descriptor are both Binary columns, and the schema says nothing about
			// what their bytes contain.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("5a116787-d726-56da-bee7-0dee9f768223"),
				Name = "MetaData",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateMetaDataModifiedOnColumn() {
			// Three separate DateTime columns cover metadata, client content and structure
			// changes. This class only declares them and sets none of their values.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("ee8c4845-d9c5-5210-b763-23244272dd23"),
				Name = "MetaDataModifiedOn",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateClientContentModifiedOnColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("b5d96d74-aa16-5918-835f-433bbf430227"),
				Name = "ClientContentModifiedOn",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateStructureModifiedOnColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("bc542229-1a25-5fa3-9e0c-724e3e8d638d"),
				Name = "StructureModifiedOn",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDescriptorColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("9ae9d574-3c96-5e0b-ac54-ff349a943856"),
				Name = "Descriptor",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateLastErrorColumn() {
			// LastError uses MaxSizeText like Description, while Checksum below uses MediumText.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("13f9088b-d229-51f4-ad1d-fb537009804b"),
				Name = "LastError",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateChecksumColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("273b1dd4-f893-57f6-9ff9-2bf35a0ee913"),
				Name = "Checksum",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIsNetStandardColumn() {
			// IsNetStandard is the last column appended. Any column added after it in
			// InitializeColumns would follow it in order.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("2266586b-27b2-5f92-8a88-b8e439669624"),
				Name = "IsNetStandard",
				CreatedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				ModifiedInSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Returns the typed SysSchema entity rather than a generic Entity bound to this
			// schema.
			return new SysSchema(userConnection);
		}

		public override object Clone() {
			return new SysSchemaSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Passes true for isShallowClone, while Clone above uses the single-argument copy
			// constructor.
			return new SysSchemaSchema(this, true);
		}

		#endregion

	}

	#endregion

}
