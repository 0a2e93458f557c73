/*
 * Defines the SysProcessDisabled schema as a lookup schema and adds one SysSchema column that
 * points at a process schema record. InitializeProperties sets its identity under a parent schema
 * that differs from the one used by the entity schemas around it. CreateEntity yields plain Entity
 * objects bound to this schema, and the clone methods use the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProcessDisabledSchema

	/// <summary>
	/// Schema of the processes excluded from execution (SysProcessDisabled table).
	/// </summary>
	public class SysProcessDisabledSchema : SysBaseLookupSchema
	{

		#region Constructors: Public

		public SysProcessDisabledSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProcessDisabledSchema(SysProcessDisabledSchema source)
			: base(source) {
		}

		public SysProcessDisabledSchema(SysProcessDisabledSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("c27393c6-3bb9-47aa-a492-30d76109031f");
			Name = "SysProcessDisabled";
			ParentSchemaUId = new Guid("11ab4bcb-9b23-4b6d-9c86-520fae925d75");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// base.InitializeColumns runs first, so whatever columns the base lookup schema
			// declares come before SysSchema.
			Columns.Add(CreateSysSchemaColumn());
		}

		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			// This column has the same reference schema UId as the SysSchema column in
			// SysProcessDataSchema. It is indexed like that column, but unlike it, this one is
			// also marked IsWeakReference.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("22ae3848-b431-5bdd-b097-d0f2ac435961"),
				Name = "SysSchema",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("c27393c6-3bb9-47aa-a492-30d76109031f"),
				ModifiedInSchemaUId = new Guid("c27393c6-3bb9-47aa-a492-30d76109031f"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysProcessDisabledSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProcessDisabledSchema(this, true);
		}

		#endregion

	}

	#endregion

}
