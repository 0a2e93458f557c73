namespace DorraVex.Core.Entities
{

	#region Interface: IEntityQuery

	/// <summary>
	/// Root of a query over entities.
	/// </summary>
	public interface IEntityQuery
	{

		#region Methods: Public

		/// <summary>
		/// Creates an entity schema query over the root schema, with no columns added.
		/// </summary>
		EntitySchemaQuery CreateEmptyEntitySchemaQuery();

		#endregion

	}

	#endregion

}
