namespace DorraVex.Common
{

	#region Interface: ISerializableObject

	/// <summary>
	/// Объект, который сам записывает и читает свои данные.
	/// </summary>
	public interface ISerializableObject
	{

		/// <summary>
		/// Записывает данные объекта.
		/// </summary>
		/// <param name="dataWriter">Объект записи данных.</param>
		void Serialize(DataWriter dataWriter);

		/// <summary>
		/// Читает данные объекта, начиная с текущего значения.
		/// </summary>
		/// <param name="dataReader">Объект чтения данных.</param>
		void Deserialize(DataReader dataReader);

	}

	#endregion

}
