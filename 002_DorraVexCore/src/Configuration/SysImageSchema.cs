/*
 * Describes the SysImage entity schema: a display name, a MIME type, binary image data, a binary
 * preview, a HasRef flag and an upload time. The Name column is built as the primary display
 * column and the Data column as the primary image column, and InitializeColumns then appends those
 * same objects alongside the other four in a fixed order. CreateEntity returns the typed SysImage
 * class, whose properties read and write these six columns under the same names and expose the two
 * binary columns as streams.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysImageSchema

	/// <exclude/>
	public class SysImageSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysImageSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysImageSchema(SysImageSchema source)
			: base(source) {
		}

		public SysImageSchema(SysImageSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// This UId is also the CreatedInSchemaUId of every column below and the
			// ReferenceSchemaUId of the SysImage lookup column in SysInstalledAppSchema, so
			// changing it cuts that reference.
			UId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8");
			Name = "SysImage";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializePrimaryDisplayColumn() {
			base.InitializePrimaryDisplayColumn();
			// Each call builds a new Name column and replaces any display column the base set;
			// InitializeColumns adds whatever this property holds, so this has to have run before
			// it.
			PrimaryDisplayColumn = CreateNameColumn();
		}

		protected override void InitializePrimaryImageColumn() {
			base.InitializePrimaryImageColumn();
			// Same pattern as the display column: Data becomes the primary image column, and
			// InitializeColumns later adds the object held in this property.
			PrimaryImageColumn = CreateDataColumn();
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Resulting order is Name, MimeType, Data, PreviewData, HasRef, UploadedOn; only the
			// two primary columns come from properties rather than fresh Create calls.
			Columns.Add(PrimaryDisplayColumn);
			Columns.Add(CreateMimeTypeColumn());
			Columns.Add(PrimaryImageColumn);
			Columns.Add(CreatePreviewDataColumn());
			Columns.Add(CreateHasRefColumn());
			Columns.Add(CreateUploadedOnColumn());
		}

		protected virtual EntitySchemaColumn CreateNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("163a9469-8642-5e8c-8a3e-b2627549d5ff"),
				Name = "Name",
				CreatedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				ModifiedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateMimeTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("33671d08-592b-593a-9a80-82e690175f28"),
				Name = "MimeType",
				CreatedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				ModifiedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("ddaa94e2-aa6c-59f5-ae56-41009f1dad40"),
				Name = "Data",
				CreatedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				ModifiedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Binary like Data; SysImage exposes both through GetStreamValue and SetStreamValue
		/// instead of typed column values.
		/// </summary>
		protected virtual EntitySchemaColumn CreatePreviewDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("41e385d1-d04e-567c-a0c3-e3a7816eab18"),
				Name = "PreviewData",
				CreatedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				ModifiedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateHasRefColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("f58c7320-9db1-5fe8-ab09-691fac62824f"),
				Name = "HasRef",
				CreatedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				ModifiedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateUploadedOnColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("3b262a23-43d3-5f51-8e1b-5b9b5cc62ada"),
				Name = "UploadedOn",
				CreatedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				ModifiedInSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Returns the typed SysImage, whose constructor sets SchemaName to SysImage, the same
			// Name assigned in InitializeProperties.
			return new SysImage(userConnection);
		}

		public override object Clone() {
			return new SysImageSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysImageSchema(this, true);
		}

		#endregion

	}

	#endregion

}
