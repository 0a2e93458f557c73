/*
 * Defines the SysCulture lookup schema, which appends one Boolean Active column to the inherited
 * lookup columns and hands out SysCulture entities. The identity is fixed with literal Guids after
 * the base initialization.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysCultureSchema

	/// <exclude/>
	public class SysCultureSchema : SysBaseLookupSchema
	{

		#region Constructors: Public

		public SysCultureSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysCultureSchema(SysCultureSchema source)
			: base(source) {
		}

		public SysCultureSchema(SysCultureSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("FFC193E1-04BC-472B-BDC0-3333D1DF84E4");
			Name = "SysCulture";
			ParentSchemaUId = new Guid("DD293514-679A-43a5-B682-34F087AF1178");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateActiveColumn());
		}

		/// <summary>
		/// Active is a Boolean column with no index and no default declared here. Its created and
		/// modified UIds equal this schema's own UId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateActiveColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("c74db0f6-d409-5340-8a64-fe55348dd5de"),
				Name = "Active",
				CreatedInSchemaUId = new Guid("FFC193E1-04BC-472B-BDC0-3333D1DF84E4"),
				ModifiedInSchemaUId = new Guid("FFC193E1-04BC-472B-BDC0-3333D1DF84E4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysCulture entity instead of a generic one. Clone and CloneShallow
		/// keep the SysCultureSchema type so copies still create it.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysCulture(userConnection);
		}

		public override object Clone() {
			return new SysCultureSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysCultureSchema(this, true);
		}

		#endregion

	}

	#endregion

}
