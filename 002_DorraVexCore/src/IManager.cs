namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Предоставляет доступ к функциям управления элементами метаданных.
	/// </summary>
	public interface IManager
	{

		#region Properties: Public

		/// <summary>
		/// Имя.
		/// </summary>
		string Name {
			// Name and Provider can be set, while the count is read-only.
			get; set;
		}

		/// <summary>
		/// Поставщик.
		/// </summary>
		ManagerProvider Provider {
			get; set;
		}

		/// <summary>
		/// Количество элементов в менеджере.
		/// </summary>
		int ItemCount {
			// Counts the items held by the manager.
			get;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Инициализирует менеджер для указанного поставщика.
		/// </summary>
		/// <param name="provider">Поставщик.</param>
		/// <param name="configuration">Конфигурация поставщика.</param>
		void Initialize(ManagerProvider provider, ManagerProviderConfigurationElement configuration);

		/// <summary>
		/// Возвращает элемент метаданных указанного типа по <paramref name="uid"/>.
		/// </summary>
		/// <param name="uid">Идентификатор.</param>
		/// <returns>Элемент метаданных.</returns>
		IManagerItem FindItemByUId(Guid uid);

		/// <summary>
		/// Возвращает элемент метаданных указанного типа по <paramref name="uid"/> или создает новый и возвращает его.
		/// </summary>
		/// <param name="uid">Идентификатор.</param>
		/// <returns>Элемент метаданных.</returns>
		IManagerItem GetItemByUId(Guid uid);

		/// <summary>
		/// Возвращает элемент метаданных указанного типа по <paramref name="itemUId"/> или создает новый и возвращает его.
		/// </summary>
		/// <param name="itemUId">Идентификатор.</param>
		/// <returns>Элемент метаданных.</returns>
		IManagerItem GetItemByRealUId(Guid itemUId);

		/// <summary>
		/// Возвращает элемент метаданных указанного типа по <paramref name="name"/>.
		/// </summary>
		/// <param name="name">Имя.</param>
		/// <returns>Элемент метаданных.</returns>
		IManagerItem FindItemByName(string name);

		/// <summary>
		/// Возвращает элемент метаданных указанного типа по <paramref name="name"/> или создает новый и возвращает его.
		/// </summary>
		/// <param name="name">Имя.</param>
		/// <returns>Элемент метаданных.</returns>
		IManagerItem GetItemByName(string name);

		/// <summary>
		/// Возвращает instance объекта метаданных указанного типа по <paramref name="uid"/>.
		/// </summary>
		/// <param name="uid">Идентификатор.</param>
		/// <returns>Instance объекта метаданных.</returns>
		object FindInstanceByUId(Guid uid);

		/// <summary>
		/// Возвращает instance объекта метаданных указанного типа по <paramref name="uid"/> или создает новый и возвращает его.
		/// </summary>
		/// <param name="uid">Идентификатор.</param>
		/// <returns>Instance объекта метаданных.</returns>
		object GetInstanceByUId(Guid uid);

		/// <summary>
		/// Возвращает instance объекта метаданных указанного типа по <paramref name="name"/>.
		/// </summary>
		/// <param name="name">Имя.</param>
		/// <returns>Instance объекта метаданных.</returns>
		object FindInstanceByName(string name);

		/// <summary>
		/// Возвращает instance объекта метаданных указанного типа по <paramref name="name"/> или создает новый и возвращает его.
		/// </summary>
		/// <param name="name">Имя.</param>
		/// <returns>Instance объекта метаданных.</returns>
		object GetInstanceByName(string name);

		/// <summary>
		/// Возвращает все элеметы упорядоченные по ID, загруженные к текущий момент.
		/// </summary>
		/// <returns>Перечисление элементов.</returns>
		IEnumerable<IManagerItem> GetItems();

		/// <summary>
		/// Возвращает все элеметы упорядоченные по ID, удовлетворяющие указанному условию.
		/// </summary>
		/// <param name="match">Условие выборки.</param>
		/// <returns>Перечисление элементов.</returns>
		IEnumerable<IManagerItem> GetItems(Predicate<IManagerItem> match);

		/// <summary>
		/// Очищает кэш экземпляров.
		/// </summary>
		void Clear();

		#endregion

	}
}
