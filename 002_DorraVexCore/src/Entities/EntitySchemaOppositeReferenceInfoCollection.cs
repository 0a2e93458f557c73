namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.ObjectModel;

	#region Class: EntitySchemaOppositeReferenceInfoCollection

	/// <summary>
	/// Collection of the schemas that refer to an entity schema or extend it.
	/// </summary>
	public class EntitySchemaOppositeReferenceInfoCollection : Collection<EntitySchemaOppositeReferenceInfo>
	{

		#region Methods: Public

		/// <summary>
		/// Whether an item has the schema unique identifier.
		/// </summary>
		public bool Contains(Guid schemaUId) {
			foreach (EntitySchemaOppositeReferenceInfo item in this) {
				if (item.SchemaUId == schemaUId) {
					return true;
				}
			}
			return false;
		}

		#endregion

	}

	#endregion

}
