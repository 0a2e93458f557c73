namespace DorraVex.Core.DB.DbComparer
{
	using DorraVex.Core.Entities;

	#region Interface: IEntitySchemaDbComparer

	/// <summary>
	/// Comparer of the table of an entity schema with the database structure.
	/// </summary>
	public interface IEntitySchemaDbComparer
	{

		/// <summary>
		/// Shows whether the database structure of the table matches the entity schema.
		/// </summary>
		bool EqualsToDbStructure(EntitySchema schema);

	}

	#endregion

}
