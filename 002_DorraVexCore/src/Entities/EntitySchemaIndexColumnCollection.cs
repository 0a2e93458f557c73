namespace DorraVex.Core.Entities
{
	using System;

	#region Class: EntitySchemaIndexColumnCollection

	/// <summary>
	/// Collection of the columns of an index of an entity schema.
	/// </summary>
	public class EntitySchemaIndexColumnCollection : FactoryMetaItemCollection<EntitySchemaIndexColumn>, ICloneable
	{

		#region Constructors: Public

		public EntitySchemaIndexColumnCollection() {
		}

		public EntitySchemaIndexColumnCollection(EntitySchemaIndexColumnCollection source) : base(source) {
		}

		#endregion

		#region Methods: Public

		public object Clone() {
			return new EntitySchemaIndexColumnCollection(this);
		}

		#endregion

	}

	#endregion

}
