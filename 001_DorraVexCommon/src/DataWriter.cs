namespace DorraVex.Common
{
	using System;
	using System.IO;
	using DorraVex.Common.Data;

	#region Class: DataWriter

	/// <summary>
	/// Записывает структурированные данные (метаданные) именованными значениями, объектами и коллекциями.
	/// </summary>
	/// <remarks>
	/// Each WriteValue overload takes the default value of the property: with
	/// <see cref="DataWriterSettings.WriteDefValues"/> off a value equal to it is not written, and the
	/// reader then leaves the property at its default.
	/// </remarks>
	public abstract class DataWriter : IDataWriter
	{

		#region Methods: Protected

		/// <summary>
		/// Освобождает ресурсы.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Записывает строковое значение.
		/// </summary>
		public abstract void WriteValue(string name, string value, string defValue);

		/// <summary>
		/// Записывает уникальный идентификатор.
		/// </summary>
		public abstract void WriteValue(string name, Guid value, Guid defValue);

		/// <summary>
		/// Записывает целое число.
		/// </summary>
		public abstract void WriteValue(string name, int value, int defValue);

		/// <summary>
		/// Записывает десятичное число.
		/// </summary>
		public abstract void WriteValue(string name, decimal value, decimal defValue);

		/// <summary>
		/// Записывает число с плавающей точкой.
		/// </summary>
		public abstract void WriteValue(string name, double value, double defValue);

		/// <summary>
		/// Записывает значение перечисления.
		/// </summary>
		public abstract void WriteValue(string name, Enum value, Enum defValue);

		/// <summary>
		/// Записывает дату и время.
		/// </summary>
		public abstract void WriteValue(string name, DateTime value, DateTime defValue);

		/// <summary>
		/// Записывает логическое значение.
		/// </summary>
		public abstract void WriteValue(string name, bool value, bool defValue);

		/// <summary>
		/// Записывает локализуемую строку.
		/// </summary>
		public abstract void WriteValue(string name, LocalizableString value, LocalizableString defValue);

		/// <summary>
		/// Записывает значение заданного типа.
		/// </summary>
		public abstract void WriteValue(string name, Type valueType, object value, object defValue);

		/// <summary>
		/// Записывает содержимое потока.
		/// </summary>
		public abstract void WriteValue(string name, Stream value);

		/// <summary>
		/// Записывает значение с помощью конвертера.
		/// </summary>
		public abstract void WriteValue(string name, DataConverter converter, object value, object defValue);

		/// <summary>
		/// Записывает значения как элементы текущей коллекции.
		/// </summary>
		public abstract void WriteValue(params object[] values);

		/// <summary>
		/// Записывает строковое значение без значения по умолчанию.
		/// </summary>
		public void WriteValue(string name, string value) {
			WriteValue(name, value, null);
		}

		/// <summary>
		/// Записывает уникальный идентификатор без значения по умолчанию.
		/// </summary>
		public void WriteValue(string name, Guid value) {
			WriteValue(name, value, Guid.Empty);
		}

		/// <summary>
		/// Записывает целое число без значения по умолчанию.
		/// </summary>
		public void WriteValue(string name, int value) {
			WriteValue(name, value, 0);
		}

		/// <summary>
		/// Записывает значение заданного типа без значения по умолчанию.
		/// </summary>
		public void WriteValue(string name, Type valueType, object value) {
			WriteValue(name, valueType, value, null);
		}

		/// <summary>
		/// Записывает сериализуемый объект.
		/// </summary>
		public abstract void WriteSerializableObjectValue(string name, object value, object defValue);

		/// <summary>
		/// Записывает сериализуемый объект.
		/// </summary>
		public void WriteSerializableObjectValue(string name, object value) {
			WriteSerializableObjectValue(name, value, null);
		}

		/// <summary>
		/// Начинает элемент коллекции.
		/// </summary>
		public abstract void WriteStartObject();

		/// <summary>
		/// Начинает именованный объект.
		/// </summary>
		public abstract void WriteStartObject(string name);

		/// <summary>
		/// Завершает объект.
		/// </summary>
		public abstract void WriteFinishObject();

		/// <summary>
		/// Начинает именованную коллекцию.
		/// </summary>
		public abstract void WriteStartCollection(string name);

		/// <summary>
		/// Завершает коллекцию.
		/// </summary>
		public abstract void WriteFinishCollection();

		/// <summary>
		/// Сбрасывает записанное в приемник.
		/// </summary>
		public virtual void Flush() {
		}

		/// <summary>
		/// Закрывает приемник данных.
		/// </summary>
		public abstract void Close();

		/// <summary>
		/// Освобождает ресурсы.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

	}

	#endregion

}
