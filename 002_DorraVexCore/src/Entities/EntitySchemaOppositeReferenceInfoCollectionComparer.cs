namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.Generic;

	#region Class: EntitySchemaOppositeReferenceInfoCollectionComparer

	/// <summary>
	/// Orders the schemas that refer to an entity schema or extend it by schema name.
	/// </summary>
	public class EntitySchemaOppositeReferenceInfoCollectionComparer : IComparer<EntitySchemaOppositeReferenceInfo>
	{

		#region Methods: Public

		public int Compare(EntitySchemaOppositeReferenceInfo x, EntitySchemaOppositeReferenceInfo y) {
			return string.Compare(x?.SchemaName, y?.SchemaName, StringComparison.OrdinalIgnoreCase);
		}

		#endregion

	}

	#endregion

}
