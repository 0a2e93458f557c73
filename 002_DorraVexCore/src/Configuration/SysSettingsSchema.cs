/*
 * Defines the SysSettings table on top of the code lookup base schema. It adds six columns: the
 * value type name, a folder lookup, three boolean flags and a reference schema UId. Its UId is the
 * target of the SysSettings lookups in the grantor, reference schema and value tables, which ties
 * those tables to it. CreateEntity returns the SysSettings entity type.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSettingsSchema

	/// <exclude/>
	public class SysSettingsSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysSettingsSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSettingsSchema(SysSettingsSchema source)
			: base(source) {
		}

		public SysSettingsSchema(SysSettingsSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// The grantor, reference schema and value schemas reference this exact UId, and every
			// column below records it as its creating and modifying schema. Change them together.
			UId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902");
			Name = "SysSettings";
			// This parent differs from the one shared by the grantor, reference schema, rights and
			// value schemas.
			ParentSchemaUId = new Guid("55728900-40F3-4d1b-B2E9-BD4728B5FAB6");
		}

		protected override void InitializeColumns() {
			// Base code lookup columns are added before these six, and the order here is the order
			// in which they are added to Columns.
			base.InitializeColumns();
			Columns.Add(CreateValueTypeNameColumn());
			Columns.Add(CreateSysFolderColumn());
			Columns.Add(CreateIsPersonalColumn());
			Columns.Add(CreateIsCacheableColumn());
			Columns.Add(CreateReferenceSchemaUIdColumn());
			Columns.Add(CreateIsSSPAvailableColumn());
		}

		/// <summary>
		/// Holds the value type name as MediumText. The per-type value columns live in the
		/// SysSettingsValue table, not here.
		/// </summary>
		protected virtual EntitySchemaColumn CreateValueTypeNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("fea54c5b-2fa7-58af-8391-31c13bc60231"),
				Name = "ValueTypeName",
				CreatedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				ModifiedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// References the SysSettingsFolderSchema UId, resolved through SystemEntitySchemaManager,
		/// and is not marked indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysFolderColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("81996156-45E6-40DE-931E-6DDC6F75CD7E"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("25cbbeb7-fe17-5da2-8c01-a0238f5ba7ab"),
				Name = "SysFolder",
				CreatedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				ModifiedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// IsPersonal, IsCacheable and IsSSPAvailable are plain Boolean columns with no settings
		/// beyond their identity and origin.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIsPersonalColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("108a1a9e-70f3-5935-af7a-f239744da83e"),
				Name = "IsPersonal",
				CreatedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				ModifiedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIsCacheableColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("0ab8e9e9-9fbc-50b5-bef0-68ac16870bbd"),
				Name = "IsCacheable",
				CreatedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				ModifiedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// A plain Guid, not a lookup, so it can name any entity schema by UId. Rows in
		/// SysSettingsReferenceSchema can also list schemas for a setting.
		/// </summary>
		protected virtual EntitySchemaColumn CreateReferenceSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("7e2ed4ce-4de9-56c9-b78e-6078e244ec49"),
				Name = "ReferenceSchemaUId",
				CreatedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				ModifiedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIsSSPAvailableColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("f6cea547-3f8e-5be3-8263-07396fac6f05"),
				Name = "IsSSPAvailable",
				CreatedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				ModifiedInSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysSettings entity rather than a generic Entity.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysSettings(userConnection);
		}

		public override object Clone() {
			return new SysSettingsSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSettingsSchema(this, true);
		}

		#endregion

	}

	#endregion

}
