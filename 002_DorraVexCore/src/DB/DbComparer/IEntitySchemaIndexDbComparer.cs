namespace DorraVex.Core.DB.DbComparer
{
	using DorraVex.Core.Entities;

	#region Interface: IEntitySchemaIndexDbComparer

	/// <summary>
	/// Comparer of the indexes of an entity schema with the database structure.
	/// </summary>
	public interface IEntitySchemaIndexDbComparer
	{

		/// <summary>
		/// Shows whether the database structure of the indexes matches the entity schema.
		/// </summary>
		bool EqualsToDbStructure(EntitySchema schema);

	}

	#endregion

}
