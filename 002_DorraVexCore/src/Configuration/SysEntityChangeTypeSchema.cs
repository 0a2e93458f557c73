/*
 * Declares the SysEntityChangeType code lookup, which keeps the inherited text Code column and
 * adds an Integer EnumCode column. CreateEntity supplies the typed SysEntityChangeType entity.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntityChangeTypeSchema

	/// <exclude/>
	public class SysEntityChangeTypeSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysEntityChangeTypeSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntityChangeTypeSchema(SysEntityChangeTypeSchema source)
			: base(source) {
		}

		public SysEntityChangeTypeSchema(SysEntityChangeTypeSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("ad89be25-db7b-4d61-a4d4-672d29a9be7b");
			Name = "SysEntityChangeType";
			ParentSchemaUId = new Guid("55728900-40F3-4d1b-B2E9-BD4728B5FAB6");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateEnumCodeColumn());
		}

		/// <summary>
		/// EnumCode is an Integer next to the inherited MediumText Code, so each record can carry
		/// both a text code and a numeric one. Unlike Code, it is not indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateEnumCodeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("486b40d4-093a-52bf-9aed-40aaa527af24"),
				Name = "EnumCode",
				CreatedInSchemaUId = new Guid("ad89be25-db7b-4d61-a4d4-672d29a9be7b"),
				ModifiedInSchemaUId = new Guid("ad89be25-db7b-4d61-a4d4-672d29a9be7b"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Overrides the SysCodeLookup returned by SysCodeLookupSchema with SysEntityChangeType.
		/// The clone methods keep this type so copies do the same.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysEntityChangeType(userConnection);
		}

		public override object Clone() {
			return new SysEntityChangeTypeSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysEntityChangeTypeSchema(this, true);
		}

		#endregion

	}

	#endregion

}
