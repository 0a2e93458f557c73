namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Представляет объект, предоставляющий доступ к коллекции объектов менеджера.
	/// </summary>
	/// <typeparam name="TItem">Type of items.</typeparam>
	public interface IManagerItemCollection<TItem> : System.Collections.IEnumerable
	{

		#region Properties: Public

		/// <summary>
		/// Возвращает количество элементов в коллекции.
		/// </summary>
		int ItemCount {
			// The count of items currently in the collection.
			get;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Загружает элементы.
		/// </summary>
		/// <returns>Загруженные элементы.</returns>
		IEnumerable<TItem> GetItems();

		/// <summary>
		/// Загружает элементы, удовлетворяющие условию выборки.
		/// </summary>
		/// <param name="match">Условие выборки.</param>
		/// <returns>Загруженные элементы.</returns>
		IEnumerable<TItem> GetItems(Predicate<TItem> match);

		/// <summary>
		/// Возвращает объект с заданным уникальным глобальным идентификатором.
		/// </summary>
		/// <param name="uid">Уникальный глобальный идентификатор.</param>
		/// <returns>Объект.</returns>
		TItem FindByUId(Guid uid);

		/// <summary>
		/// Возвращает объект с заданным уникальным глобальным идентификатором, в случае неудачи создает объект и возвращает результат.
		/// </summary>
		/// <param name="uid">Уникальный глобальный идентификатор.</param>
		/// <returns>Объект.</returns>
		TItem GetByUId(Guid uid);

		/// <summary>
		/// Возвращает объект с заданным именем.
		/// </summary>
		/// <param name="name">Имя.</param>
		/// <returns>Объект.</returns>
		TItem FindByName(string name);

		/// <summary>
		/// Возвращает объект с заданным именем, в случае неудачи создает объект и возвращает результат.
		/// </summary>
		/// <param name="name">Имя.</param>
		/// <returns>Объект.</returns>
		TItem GetByName(string name);

		/// <summary>
		/// Удаляет объект с заданным уникальным глобальным идентификатором.
		/// </summary>
		/// <param name="uid">Уникальный глобальный идентификатор.</param>
		void RemoveItemByUId(Guid uid);

		/// <summary>
		/// Удаляет объект с заданным именем.
		/// </summary>
		/// <param name="name">Имя.</param>
		void RemoveItemByName(string name);

		/// <summary>
		/// Удаляет все элементы из коллекции.
		/// </summary>
		void Clear();

		#endregion

	}
}
