namespace DorraVex.Core
{
	/// <summary>
	/// Предоставляет способы приведения данных к типам.
	/// </summary>
	internal interface IDataValueTypeConverter
	{
		#region Methods: internal

		/// <summary>
		/// Приводит <paramref name="value"/> к типу значения данных с именем регистрации
		/// <paramref name="dataValueTypeName"/>.
		/// </summary>
		/// <param name="value">Исходное значение.</param>
		/// <param name="dataValueTypeName">Имя регистрации системы типов данных.</param>
		/// <returns>Возвращает значение <paramref name="value"/>, приведенное к типу <paramref name="dataValueTypeName"/>.</returns>
		object ConvertToDataValueType(object value, string dataValueTypeName);

		#endregion
	}
}
