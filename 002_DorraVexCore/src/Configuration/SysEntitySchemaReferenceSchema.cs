/*
 * Describes the SysEntitySchemaReference table, which records, for a column of one schema, that
 * column's identifier, name and caption, a usage type and the schema it references.
 * InitializeColumns appends six columns after the inherited ones. CreateEntity returns the typed
 * SysEntitySchemaReference, whose properties read these columns by name. Its two lookup properties
 * cache the looked-up records until the matching Id setter clears them.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntitySchemaReferenceSchema

	/// <exclude/>
	public class SysEntitySchemaReferenceSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysEntitySchemaReferenceSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntitySchemaReferenceSchema(SysEntitySchemaReferenceSchema source)
			: base(source) {
		}

		public SysEntitySchemaReferenceSchema(SysEntitySchemaReferenceSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Every column factory below repeats this UId as its CreatedInSchemaUId and
			// ModifiedInSchemaUId.
			UId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179");
			Name = "SysEntitySchemaReference";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Inherited columns first, then these six in this order.
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateColumnUIdColumn());
			Columns.Add(CreateColumnNameColumn());
			Columns.Add(CreateColumnCaptionColumn());
			Columns.Add(CreateUsageTypeColumn());
			Columns.Add(CreateReferenceSchemaColumn());
		}

		/// <summary>
		/// Indexed lookup through SystemEntitySchemaManager that references the same schema UId as
		/// ReferenceSchema below, so both ends of a reference are rows of one schema. The entity
		/// reads it as SysSchemaId and, for the looked-up record, as SysSchema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("f3bb6bba-e3f8-5c5e-868f-8be92a652c89"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				ModifiedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateColumnUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("8fcf035e-fbe6-5f1f-b03c-cd6b995f7650"),
				Name = "ColumnUId",
				CreatedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				ModifiedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// ColumnName and ColumnCaption are both MediumText and not indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateColumnNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("8d2b2101-8e55-59d3-a464-1a0b9a0bd3ea"),
				Name = "ColumnName",
				CreatedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				ModifiedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateColumnCaptionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("7590d50b-170d-56e8-9aac-50405c2dd2ae"),
				Name = "ColumnCaption",
				CreatedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				ModifiedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Stored as Integer and read by SysEntitySchemaReference.UsageType as the
		/// SysEntitySchemaReferenceUsageType enum: a stored 0 reads as General, 1 as Advanced and 2
		/// as None.
		/// </summary>
		protected virtual EntitySchemaColumn CreateUsageTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("9cdb5514-f985-593c-a4cb-947a58b213f9"),
				Name = "UsageType",
				CreatedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				ModifiedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Indexed lookup to the same schema as SysSchema; the entity exposes it as
		/// ReferenceSchemaId and as the cached ReferenceSchema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateReferenceSchemaColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("ad49f4df-bd9d-5a46-b767-a17db1e0365f"),
				Name = "ReferenceSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				ModifiedInSchemaUId = new Guid("D1CE48DA-3209-4661-B1D0-59361C1C6179"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Typed entity whose constructor sets SchemaName to SysEntitySchemaReference, the same
		/// name InitializeProperties gives this schema.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysEntitySchemaReference(userConnection);
		}

		public override object Clone() {
			return new SysEntitySchemaReferenceSchema(this);
		}

		/// <summary>
		/// Passes true to the base copy constructor, while Clone above makes the full copy.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysEntitySchemaReferenceSchema(this, true);
		}

		#endregion

	}

	#endregion

}
