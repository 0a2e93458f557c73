/*
 * Defines four virtual entity schemas that other schemas can build on. SysBaseEntitySchema
 * overrides the base initialization hooks to build five system columns (Id, CreatedOn, CreatedBy,
 * ModifiedOn, ModifiedBy) through overridable factory methods, then adds them to Columns.
 * SysBaseLookupSchema and SysBasePackageDescriptorSchema inherit that set and append their own
 * columns, while SysBaseFolderSchema builds on SysHierarchicalLookupSchema instead. Each schema
 * overrides CreateEntity, Clone and CloneShallow to return its own type, with the copy
 * constructors doing the copying.
 */
using System;
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.Entities;
using DorraVex.Core.DB;

namespace DorraVex.Core.Configuration
{
	#region Class: SysBaseEntitySchema

	/// <exclude/>
	[IsVirtual]
	public class SysBaseEntitySchema : EntitySchema
	{

		#region Constructors: Public

		public SysBaseEntitySchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager)
		{
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Used by CloneShallow, which passes true for isShallowClone.
		/// </summary>
		public SysBaseEntitySchema(EntitySchema source, bool isShallowClone)
			: base(source, isShallowClone)
		{
		}

		/// <summary>
		/// Used by Clone for a full copy.
		/// </summary>
		public SysBaseEntitySchema(SysBaseEntitySchema source)
			: base(source)
		{
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base call runs first, so the four assignments below replace whatever it set.
		/// Subclasses that call this method and then overwrite only some of these properties keep
		/// the rest.
		/// </summary>
		protected override void InitializeProperties()
		{
			base.InitializeProperties();
			UId = Constants.SysBaseEntitySchemaUId;
			Name = Constants.SysBaseEntitySchemaName;
			ParentSchemaUId = EntitySchema.BaseSchemaUId;
			CreatedInPackageId = Constants.BasePackageId;
		}

		/// <summary>
		/// The column comes from the overridable CreateIdColumn, so a subclass can change the Id
		/// column without touching this hook. The same pattern holds for the four audit-column
		/// hooks below.
		/// </summary>
		protected override void InitializePrimaryColumn()
		{
			base.InitializePrimaryColumn();
			PrimaryColumn = CreateIdColumn();
		}

		protected override void InitializeCreatedOnColumn()
		{
			base.InitializeCreatedOnColumn();
			CreatedOnColumn = CreateCreatedOnColumn();
		}

		protected override void InitializeCreatedByColumn()
		{
			base.InitializeCreatedByColumn();
			CreatedByColumn = CreateCreatedByColumn();
		}

		protected override void InitializeModifiedOnColumn()
		{
			base.InitializeModifiedOnColumn();
			ModifiedOnColumn = CreateModifiedOnColumn();
		}

		protected override void InitializeModifiedByColumn()
		{
			base.InitializeModifiedByColumn();
			ModifiedByColumn = CreateModifiedByColumn();
		}

		/// <summary>
		/// Adds the properties set by the five column hooks, so those hooks are expected to have
		/// run before this one. The order of the Add calls fixes Id as the first column, followed
		/// by the four audit columns.
		/// </summary>
		protected override void InitializeColumns()
		{
			base.InitializeColumns();
			Columns.Add(this.PrimaryColumn);
			Columns.Add(this.CreatedOnColumn);
			Columns.Add(this.CreatedByColumn);
			Columns.Add(this.ModifiedOnColumn);
			Columns.Add(this.ModifiedByColumn);
		}

		protected virtual EntitySchemaColumn CreateIdColumn()
		{
			// The default comes from the AutoGuid system value, so a new row gets an Id without
			// the caller supplying one. The column UId is fixed, so every schema derived from this
			// one shares the same Id column identity.
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
						UId = new System.Guid("{AE0E45CA-C495-4FE7-A39D-3AB7278E1617}"),
						Name = "Id",
						UsageType = EntitySchemaColumnUsageType.Advanced,
						CreatedInSchemaUId = Constants.SysBaseEntitySchemaUId,
						ModifiedInSchemaUId = Constants.SysBaseEntitySchemaUId,
						CreatedInPackageId = Constants.BasePackageId,
						DefValue = new EntitySchemaColumnDef {
							Source = EntitySchemaColumnDefSource.SystemValue,
							ValueSource = SystemValueManager.GetInstanceByName("AutoGuid")
						}
					};
			return entitySchemaColumn;
		}

		protected virtual EntitySchemaColumn CreateCreatedOnColumn()
		{
			// CreatedOn and ModifiedOn both default to the CurrentDateTime system value. They
			// differ only in UId and Name.
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
						UId = new System.Guid("{e80190a5-03b2-4095-90f7-a193a960adee}"),
						Name = "CreatedOn",
						UsageType = EntitySchemaColumnUsageType.Advanced,
						CreatedInSchemaUId = Constants.SysBaseEntitySchemaUId,
						ModifiedInSchemaUId = Constants.SysBaseEntitySchemaUId,
						CreatedInPackageId = Constants.BasePackageId,
						DefValue = new EntitySchemaColumnDef {
							Source = EntitySchemaColumnDefSource.SystemValue,
							ValueSource = SystemValueManager.GetInstanceByName("CurrentDateTime")
						}
					};
			return entitySchemaColumn;
		}

		protected virtual EntitySchemaColumn CreateCreatedByColumn()
		{
			// Lookup to the schema whose UId is 16BE3651-…, resolved through
			// SystemEntitySchemaManager, the same target as ModifiedBy. The column is indexed, is
			// a weak reference, is not value-cloneable, and defaults to the CurrentUserContact
			// system value.
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
						ReferenceSchemaUId = new System.Guid("{16BE3651-8FE2-4159-8DD0-A803D4683DD3}"),
						EntitySchemaManagerName = "SystemEntitySchemaManager",
						UId = new System.Guid("{EBF6BB93-8AA6-4A01-900D-C6EA67AFFE21}"),
						Name = "CreatedBy",
						IsValueCloneable = false,
						IsWeakReference = true,
						UsageType = EntitySchemaColumnUsageType.Advanced,
						CreatedInSchemaUId = Constants.SysBaseEntitySchemaUId,
						ModifiedInSchemaUId = Constants.SysBaseEntitySchemaUId,
						CreatedInPackageId = Constants.BasePackageId,
						IsIndexed = true,
						DefValue = new EntitySchemaColumnDef {
							Source = EntitySchemaColumnDefSource.SystemValue,
							ValueSource = SystemValueManager.GetInstanceByName("CurrentUserContact")
						}
					};
			return entitySchemaColumn;
		}

		protected virtual EntitySchemaColumn CreateModifiedOnColumn()
		{
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
						UId = new System.Guid("{9928edec-4272-425a-93bb-48743fee4b04}"),
						Name = "ModifiedOn",
						UsageType = EntitySchemaColumnUsageType.Advanced,
						CreatedInSchemaUId = Constants.SysBaseEntitySchemaUId,
						ModifiedInSchemaUId = Constants.SysBaseEntitySchemaUId,
						CreatedInPackageId = Constants.BasePackageId,
						DefValue = new EntitySchemaColumnDef {
							Source = EntitySchemaColumnDefSource.SystemValue,
							ValueSource = SystemValueManager.GetInstanceByName("CurrentDateTime")
						}
					};
			return entitySchemaColumn;
		}

		protected virtual EntitySchemaColumn CreateModifiedByColumn()
		{
			// Identical to CreatedBy except for UId and Name. A change to the reference target or
			// the default should be made in both methods.
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
						ReferenceSchemaUId = new System.Guid("{16BE3651-8FE2-4159-8DD0-A803D4683DD3}"),
						EntitySchemaManagerName = "SystemEntitySchemaManager",
						UId = new System.Guid("{3015559E-CBC6-406A-88AF-07F7930BE832}"),
						Name = "ModifiedBy",
						IsValueCloneable = false,
						IsWeakReference = true,
						UsageType = EntitySchemaColumnUsageType.Advanced,
						CreatedInSchemaUId = Constants.SysBaseEntitySchemaUId,
						ModifiedInSchemaUId = Constants.SysBaseEntitySchemaUId,
						CreatedInPackageId = Constants.BasePackageId,
						IsIndexed = true,
						DefValue = new EntitySchemaColumnDef {
							Source = EntitySchemaColumnDefSource.SystemValue,
							ValueSource = SystemValueManager.GetInstanceByName("CurrentUserContact")
						}
					};
			return entitySchemaColumn;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns a SysBaseEntity bound to the given connection. Subclasses override this to
		/// return their own entity types.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection)
		{
			return new SysBaseEntity(userConnection);
		}

		public override object Clone()
		{
			return new SysBaseEntitySchema(this);
		}

		public override EntitySchema CloneShallow()
		{
			return new SysBaseEntitySchema(this, true);
		}

		#endregion

	}

	#endregion

	#region Class: SysBaseFolderSchema

	/// <exclude/>
	[IsVirtual]
	public class SysBaseFolderSchema : SysHierarchicalLookupSchema
	{

		#region Constructors: Public

		/// <summary>
		/// Derives from SysHierarchicalLookupSchema rather than SysBaseEntitySchema, so its other
		/// columns come from that base chain and not from the hooks above.
		/// </summary>
		public SysBaseFolderSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager)
		{
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Unlike SysBaseEntitySchema, the shallow-clone constructor here accepts only a
		/// SysBaseFolderSchema source.
		/// </summary>
		public SysBaseFolderSchema(SysBaseFolderSchema source, bool isShallowClone)
			: base(source, isShallowClone)
		{
		}

		public SysBaseFolderSchema(SysBaseFolderSchema source)
			: base(source)
		{
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// UId, Name and parent are literals, not Constants members. CreatedInPackageId is left at
		/// whatever the base chain assigns.
		/// </summary>
		protected override void InitializeProperties()
		{
			base.InitializeProperties();
			UId = new System.Guid("d602bf96-d029-4b07-9755-63c8f5cb5ed5");
			Name = "SysBaseFolder";
			ParentSchemaUId = new System.Guid("3554AEAC-8CFE-4bd3-B349-019B58126D48");
		}

		/// <summary>
		/// SearchData is appended after all columns added by the base chain, so it comes last.
		/// </summary>
		protected override void InitializeColumns()
		{
			base.InitializeColumns();
			Columns.Add(CreateSearchDataColumn());
		}

		protected virtual EntitySchemaColumn CreateSearchDataColumn()
		{
			// A Binary column with no default value. CreatedInSchemaUId and ModifiedInSchemaUId
			// repeat the literal UId set in InitializeProperties, so both must be changed
			// together.
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
						UId = new System.Guid("4d5be702-fa8a-4b6b-97d0-f666b99f108e"),
						Name = "SearchData",
						CreatedInSchemaUId = new System.Guid("d602bf96-d029-4b07-9755-63c8f5cb5ed5"),
						ModifiedInSchemaUId = new System.Guid("d602bf96-d029-4b07-9755-63c8f5cb5ed5"),
						CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6")
					};
			return entitySchemaColumn;
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection)
		{
			// Returns a SysBaseFolder bound to the given connection.
			return new SysBaseFolder(userConnection);
		}

		public override object Clone()
		{
			return new SysBaseFolderSchema(this);
		}

		public override EntitySchema CloneShallow()
		{
			return new SysBaseFolderSchema(this, true);
		}

		#endregion

	}

	#endregion

	#region Class: SysBaseLookupSchema

	/// <exclude/>
	[IsVirtual]
	public class SysBaseLookupSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		/// <summary>
		/// Inherits the five system columns from SysBaseEntitySchema, and its InitializeColumns
		/// adds Name and Description after them.
		/// </summary>
		public SysBaseLookupSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager)
		{
		}

		public SysBaseLookupSchema(SysBaseLookupSchema source)
			: base(source)
		{
		}

		#endregion

		#region Constructors: Protected

		public SysBaseLookupSchema(SysBaseLookupSchema source, bool isShallowClone)
			: base(source, isShallowClone)
		{
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Trace: the base call sets UId, Name, ParentSchemaUId and CreatedInPackageId =
		/// Constants.BasePackageId, then this method overwrites the first three. CreatedInPackageId
		/// therefore stays Constants.BasePackageId. The parent is the 1BAB9DCF-… schema, the same
		/// one SysBasePackageDescriptorSchema uses.
		/// </summary>
		protected override void InitializeProperties()
		{
			base.InitializeProperties();
			UId = Constants.SysBaseLookupSchemaUId;
			Name = Constants.SysBaseLookupSchemaName;
			ParentSchemaUId = new System.Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}");
		}

		/// <summary>
		/// PrimaryDisplayColumn is produced by CreateNameColumn, and InitializeColumns adds that
		/// same instance. Overriding CreateNameColumn therefore changes both the display column and
		/// the column list.
		/// </summary>
		protected override void InitializePrimaryDisplayColumn()
		{
			base.InitializePrimaryDisplayColumn();
			PrimaryDisplayColumn = CreateNameColumn();
		}

		/// <summary>
		/// The resulting order is Id, CreatedOn, CreatedBy, ModifiedOn, ModifiedBy, Name,
		/// Description.
		/// </summary>
		protected override void InitializeColumns()
		{
			base.InitializeColumns();
			Columns.Add(PrimaryDisplayColumn);
			Columns.Add(CreateDescriptionColumn());
		}

		protected virtual EntitySchemaColumn CreateNameColumn()
		{
			// Name is required at application level and has no default value.
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Text")) {
						UId = new System.Guid("{CB3ED167-1496-4803-86F0-B257647133B4}"),
						Name = "Name",
						RequirementType = EntitySchemaColumnRequirementType.ApplicationLevel,
						CreatedInSchemaUId = Constants.SysBaseLookupSchemaUId,
						ModifiedInSchemaUId = Constants.SysBaseLookupSchemaUId,
						CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6")
					};
			return entitySchemaColumn;
		}

		protected virtual EntitySchemaColumn CreateDescriptionColumn()
		{
			// Description uses MediumText, is not marked required and has no default value.
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
						UId = new System.Guid("{3A555FB8-A1F8-4a73-8C06-BADA64713466}"),
						Name = "Description",
						CreatedInSchemaUId = Constants.SysBaseLookupSchemaUId,
						ModifiedInSchemaUId = Constants.SysBaseLookupSchemaUId,
						CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6")
					};
			return entitySchemaColumn;
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection)
		{
			// Returns a SysBaseLookup bound to the given connection.
			return new SysBaseLookup(userConnection);
		}

		public override object Clone()
		{
			return new SysBaseLookupSchema(this);
		}

		public override EntitySchema CloneShallow()
		{
			return new SysBaseLookupSchema(this, true);
		}

		#endregion

	}

	#endregion

	#region Class: SysBasePackageDescriptorSchema

	/// <exclude/>
	[IsVirtual]
	public class SysBasePackageDescriptorSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		/// <summary>
		/// Inherits the five system columns from SysBaseEntitySchema and appends UId, Name and
		/// SysPackage after them.
		/// </summary>
		public SysBasePackageDescriptorSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager)
		{
		}

		#endregion

		#region Constructors: Protected

		public SysBasePackageDescriptorSchema(SysBasePackageDescriptorSchema source, bool isShallowClone)
			: base(source, isShallowClone)
		{
		}

		public SysBasePackageDescriptorSchema(SysBasePackageDescriptorSchema source)
			: base(source)
		{
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Unlike SysBaseLookupSchema, this override sets CreatedInPackageId itself. That replaces
		/// the Constants.BasePackageId value assigned by the base call.
		/// </summary>
		protected override void InitializeProperties()
		{
			base.InitializeProperties();
			UId = new System.Guid("{A44C4103-0BEE-438A-BFB4-04C1D7228E83}");
			Name = "SysBasePackageDescriptor";
			ParentSchemaUId = new System.Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}");
			CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
		}

		protected override void InitializePrimaryDisplayColumn()
		{
			base.InitializePrimaryDisplayColumn();
			PrimaryDisplayColumn = CreateNameColumn();
		}

		/// <summary>
		/// CreateUIdColumn is added before the display column, so the order after the five system
		/// columns is UId, Name, SysPackage.
		/// </summary>
		protected override void InitializeColumns()
		{
			base.InitializeColumns();
			Columns.Add(CreateUIdColumn());
			Columns.Add(PrimaryDisplayColumn);
			Columns.Add(CreateSysPackageColumn());
		}

		protected virtual EntitySchemaColumn CreateUIdColumn()
		{
			// A second Guid column, separate from Id, named by the inherited UIdPropertyName. It
			// is indexed and defaults to the SequentialGuid system value rather than AutoGuid.
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
						UId = new System.Guid("157ecbc3-e80a-4d2e-b6bb-a0ff0fd5724f"),
						Name = UIdPropertyName,
						IsIndexed = true,
						CreatedInSchemaUId = new System.Guid("{A44C4103-0BEE-438A-BFB4-04C1D7228E83}"),
						ModifiedInSchemaUId = new System.Guid("{A44C4103-0BEE-438A-BFB4-04C1D7228E83}"),
						CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6"),
						DefValue = new EntitySchemaColumnDef {
							Source = EntitySchemaColumnDefSource.SystemValue,
							ValueSource = SystemValueManager.GetInstanceByName("SequentialGuid")
						}
					};
			return entitySchemaColumn;
		}

		protected virtual EntitySchemaColumn CreateNameColumn()
		{
			// Indexed, with both ColumnValueName and DisplayColumnValueName set to Name. Unlike
			// the lookup schema's Name column, it carries no requirement type.
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Text")) {
						UId = new System.Guid("2360bf98-dcab-41e1-95ac-714a1d623b1a"),
						Name = "Name",
						IsIndexed = true,
						CreatedInSchemaUId = new System.Guid("{A44C4103-0BEE-438A-BFB4-04C1D7228E83}"),
						ModifiedInSchemaUId = new System.Guid("{A44C4103-0BEE-438A-BFB4-04C1D7228E83}"),
						CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6"),
						ColumnValueName = "Name",
						DisplayColumnValueName = "Name"
					};
			return entitySchemaColumn;
		}

		protected virtual EntitySchemaColumn CreateSysPackageColumn()
		{
			// Lookup to the CA400A85-… schema through SystemEntitySchemaManager, marked indexed
			// and cascading. Its value and display names are SysPackageId and SysPackageName, and
			// it has no default value.
			EntitySchemaColumn entitySchemaColumn = new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
						EntitySchemaManagerName = "SystemEntitySchemaManager",
						UId = new System.Guid("A69A40F5-DC79-400F-AE6B-7B6AFDED773A"),
						Name = "SysPackage",
						ReferenceSchemaUId = new System.Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
						IsIndexed = true,
						IsCascade = true,
						CreatedInSchemaUId = new System.Guid("{A44C4103-0BEE-438A-BFB4-04C1D7228E83}"),
						ModifiedInSchemaUId = new System.Guid("{A44C4103-0BEE-438A-BFB4-04C1D7228E83}"),
						CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6"),
						ColumnValueName = "SysPackageId",
						DisplayColumnValueName = "SysPackageName"
					};
			return entitySchemaColumn;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Unlike the other CreateEntity overrides in this file, it also assigns Schema = this. The
		/// entity is therefore tied to the exact schema instance it was created from, including a
		/// clone or a subclass instance.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection)
		{
			return new SysBasePackageDescriptor(userConnection){
						Schema = this
					};
		}

		public override object Clone()
		{
			return new SysBasePackageDescriptorSchema(this);
		}

		/// <summary>
		/// Passes true for isShallowClone, whereas Clone uses the one-argument copy constructor.
		/// </summary>
		public override EntitySchema CloneShallow()
		{
			return new SysBasePackageDescriptorSchema(this, true);
		}

		#endregion

	}

	#endregion

}
