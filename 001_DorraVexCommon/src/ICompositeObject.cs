namespace DorraVex.Common
{
	using System;

	#region Interface: ICompositeObject

	/// <summary>
	/// Объект из именованных значений.
	/// </summary>
	public interface ICompositeObject
	{

		/// <summary>
		/// Возвращает значение по имени, приведенное к заданному типу.
		/// </summary>
		/// <param name="key">Имя значения.</param>
		/// <param name="type">Тип значения.</param>
		/// <param name="value">Значение.</param>
		/// <returns><c>true</c>, если значение есть.</returns>
		bool TryGetValue(string key, Type type, out object value);

		/// <summary>
		/// Возвращает значение по имени, приведенное к заданному типу.
		/// </summary>
		/// <param name="key">Имя значения.</param>
		/// <param name="value">Значение.</param>
		/// <returns><c>true</c>, если значение есть.</returns>
		bool TryGetValue<T>(string key, out T value);

	}

	#endregion

}
