namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.Generic;

	#region Class: EntitySchemaIndexCollection

	/// <summary>
	/// Collection of the indexes of an entity schema.
	/// </summary>
	public class EntitySchemaIndexCollection : FactoryMetaItemCollection<EntitySchemaIndex>, ICloneable
	{

		#region Constructors: Public

		public EntitySchemaIndexCollection() {
		}

		public EntitySchemaIndexCollection(EntitySchemaIndexCollection source) : base(source) {
		}

		/// <summary>
		/// Copies the indexes of the parent schema. They are cloned whether the schema replaces its
		/// parent (<paramref name="extendParent"/>) or not; a child schema renames them itself.
		/// </summary>
		public EntitySchemaIndexCollection(EntitySchemaIndexCollection source, bool extendParent) : base(source) {
		}

		#endregion

		#region Methods: Internal

		internal void GetMetaItems(ICollection<IMetaItem> metaItems) {
			foreach (EntitySchemaIndex index in this) {
				metaItems.Add(index);
			}
		}

		#endregion

		#region Methods: Public

		public object Clone() {
			return new EntitySchemaIndexCollection(this);
		}

		#endregion

	}

	#endregion

}
