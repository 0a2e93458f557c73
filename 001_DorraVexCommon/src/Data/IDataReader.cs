namespace DorraVex.Common.Data
{
	using System;

	#region Interface: IDataReader

	/// <summary>
	/// Читает структурированные данные по именованным значениям.
	/// </summary>
	public interface IDataReader : IDisposable
	{

		/// <summary>
		/// Имя текущего значения.
		/// </summary>
		string CurrentName { get; }

		/// <summary>
		/// Текущее значение.
		/// </summary>
		object CurrentValue { get; }

		/// <summary>
		/// Переходит к следующему значению.
		/// </summary>
		string Read();

		/// <summary>
		/// Входит в текущий объект или коллекцию.
		/// </summary>
		string ReadInto();

		/// <summary>
		/// Выходит из текущего объекта или коллекции.
		/// </summary>
		string ReadOut();

		/// <summary>
		/// Переходит к следующему элементу коллекции.
		/// </summary>
		bool ReadNextCollectionItem();

		/// <summary>
		/// Признак наличия значения.
		/// </summary>
		bool HasValue();

		/// <summary>
		/// Возвращает текущее значение как строку.
		/// </summary>
		string GetStringValue();

		/// <summary>
		/// Возвращает текущее значение как уникальный идентификатор.
		/// </summary>
		Guid GetGuidValue();

		/// <summary>
		/// Возвращает текущее значение как целое число.
		/// </summary>
		int GetIntValue();

		/// <summary>
		/// Возвращает текущее значение как логическое значение.
		/// </summary>
		bool GetBoolValue();

		/// <summary>
		/// Возвращает текущее значение как дату и время.
		/// </summary>
		DateTime GetDateTimeValue();

		/// <summary>
		/// Возвращает текущее значение заданного типа.
		/// </summary>
		object GetValue(Type valueType);

		/// <summary>
		/// Возвращает текущее значение заданного типа.
		/// </summary>
		TValue GetValue<TValue>();

		/// <summary>
		/// Закрывает источник данных.
		/// </summary>
		void Close();

	}

	#endregion

}
