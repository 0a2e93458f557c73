namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Interface: IEntitySchemaComparer

	/// <summary>
	/// Comparer of an entity schema with its database structure.
	/// </summary>
	internal interface IEntitySchemaComparer
	{

		/// <summary>
		/// Shows whether the database structure matches the entity schema.
		/// </summary>
		bool IsEqualToDbStructure(EntitySchema schema);

	}

	#endregion

}
