namespace DorraVex.Core.DB.DbComparer
{
	using DorraVex.Core.Entities;

	#region Interface: IEntitySchemaColumnDbComparer

	/// <summary>
	/// Comparer of the columns of an entity schema with the database structure.
	/// </summary>
	public interface IEntitySchemaColumnDbComparer
	{

		/// <summary>
		/// Shows whether the database structure of the columns matches the entity schema.
		/// </summary>
		bool EqualsToDbStructure(EntitySchema schema);

	}

	#endregion

}
