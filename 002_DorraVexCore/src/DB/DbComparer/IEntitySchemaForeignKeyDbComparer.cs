namespace DorraVex.Core.DB.DbComparer
{
	using DorraVex.Core.Entities;

	#region Interface: IEntitySchemaForeignKeyDbComparer

	/// <summary>
	/// Comparer of the foreign keys of an entity schema with the database structure.
	/// </summary>
	public interface IEntitySchemaForeignKeyDbComparer
	{

		/// <summary>
		/// Shows whether the database structure of the foreign keys matches the entity schema.
		/// </summary>
		bool EqualsToDbStructure(EntitySchema schema);

	}

	#endregion

}
