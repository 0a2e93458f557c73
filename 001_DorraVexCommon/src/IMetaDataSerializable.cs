namespace DorraVex.Common
{

	#region Interface: IMetaDataSerializable

	/// <summary>
	/// Объект, который записывает и читает свои метаданные.
	/// </summary>
	public interface IMetaDataSerializable
	{

		/// <summary>
		/// Записывает метаданные.
		/// </summary>
		/// <param name="writer">Объект записи метаданных.</param>
		void WriteMetaData(DataWriter writer);

		/// <summary>
		/// Читает метаданные, начиная с текущего значения.
		/// </summary>
		/// <param name="reader">Объект чтения метаданных.</param>
		void ReadMetaData(DataReader reader);

	}

	#endregion

}
