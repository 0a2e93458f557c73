namespace DorraVex.Common.Data
{
	using System;
	using System.IO;

	#region Interface: IDataWriter

	/// <summary>
	/// Записывает структурированные данные именованными значениями.
	/// </summary>
	public interface IDataWriter : IDisposable
	{

		/// <summary>
		/// Записывает строковое значение.
		/// </summary>
		void WriteValue(string name, string value, string defValue);

		/// <summary>
		/// Записывает уникальный идентификатор.
		/// </summary>
		void WriteValue(string name, Guid value, Guid defValue);

		/// <summary>
		/// Записывает целое число.
		/// </summary>
		void WriteValue(string name, int value, int defValue);

		/// <summary>
		/// Записывает десятичное число.
		/// </summary>
		void WriteValue(string name, decimal value, decimal defValue);

		/// <summary>
		/// Записывает число с плавающей точкой.
		/// </summary>
		void WriteValue(string name, double value, double defValue);

		/// <summary>
		/// Записывает значение перечисления.
		/// </summary>
		void WriteValue(string name, Enum value, Enum defValue);

		/// <summary>
		/// Записывает дату и время.
		/// </summary>
		void WriteValue(string name, DateTime value, DateTime defValue);

		/// <summary>
		/// Записывает логическое значение.
		/// </summary>
		void WriteValue(string name, bool value, bool defValue);

		/// <summary>
		/// Записывает локализуемую строку.
		/// </summary>
		void WriteValue(string name, LocalizableString value, LocalizableString defValue);

		/// <summary>
		/// Записывает значение заданного типа.
		/// </summary>
		void WriteValue(string name, Type valueType, object value, object defaultValue);

		/// <summary>
		/// Записывает содержимое потока.
		/// </summary>
		void WriteValue(string name, Stream value);

		/// <summary>
		/// Записывает значения как элементы текущей коллекции.
		/// </summary>
		void WriteValue(params object[] values);

		/// <summary>
		/// Записывает сериализуемый объект.
		/// </summary>
		void WriteSerializableObjectValue(string name, object value, object defValue);

		/// <summary>
		/// Начинает элемент коллекции.
		/// </summary>
		void WriteStartObject();

		/// <summary>
		/// Начинает именованный объект.
		/// </summary>
		void WriteStartObject(string name);

		/// <summary>
		/// Завершает объект.
		/// </summary>
		void WriteFinishObject();

		/// <summary>
		/// Начинает именованную коллекцию.
		/// </summary>
		void WriteStartCollection(string name);

		/// <summary>
		/// Завершает коллекцию.
		/// </summary>
		void WriteFinishCollection();

		/// <summary>
		/// Закрывает приемник данных.
		/// </summary>
		void Close();

	}

	#endregion

}
