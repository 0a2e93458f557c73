namespace DorraVex.Common
{

	#region Class: DataConverter

	/// <summary>
	/// Конвертер значения, которое пишется и читается в особом виде.
	/// </summary>
	public abstract class DataConverter
	{

		#region Methods: Public

		/// <summary>
		/// Читает текущее значение.
		/// </summary>
		/// <param name="reader">Источник.</param>
		public abstract object ReadValue(DataReader reader);

		/// <summary>
		/// Записывает значение.
		/// </summary>
		/// <param name="writer">Приемник.</param>
		/// <param name="name">Имя свойства.</param>
		/// <param name="value">Значение.</param>
		public abstract void WriteValue(DataWriter writer, string name, object value);

		#endregion

	}

	#endregion

}
