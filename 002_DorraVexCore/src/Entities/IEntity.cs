namespace DorraVex.Core.Entities
{

	#region Interface: IEntity

	/// <summary>
	/// Entity: a record of an entity schema.
	/// </summary>
	public interface IEntity
	{

		#region Methods: Public

		/// <summary>
		/// Returns the value of the column, cast to <typeparamref name="TResult"/>.
		/// </summary>
		TResult GetTypedColumnValue<TResult>(string valueName);

		/// <summary>
		/// Sets the value of the column.
		/// </summary>
		bool SetColumnValue(string valueName, object value);

		/// <summary>
		/// Loads the entity with the primary column value from the database.
		/// </summary>
		bool FetchFromDB(object keyValue, bool useDisplayValues = true);

		/// <summary>
		/// Saves the entity to the database.
		/// </summary>
		bool Save(bool validateRequired = true, bool setColumnDefValue = true);

		/// <summary>
		/// Deletes the record with the primary column value from the database.
		/// </summary>
		bool Delete(object keyValue);

		#endregion

	}

	#endregion

}
