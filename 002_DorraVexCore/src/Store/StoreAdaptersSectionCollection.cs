namespace DorraVex.Core.Store
{
	using System.Configuration;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Коллекция элементов конфигурации хранилищ кэша.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface",
		Justification = "Соответствует спецификации")]
	public class StoreAdaptersSectionCollection : ConfigurationElementCollection
	{
		#region Properties: Protected
		
		/// <summary>
		/// Имя элемента конфигурации.
		/// </summary>
		protected override string ElementName => "storeAdapter";
		
		#endregion
		
		#region Methods: Protected
		
		/// <summary>
		/// Создает новый элемент конфигурации.
		/// </summary>
		/// <returns>Элемент конфигурации хранилища кеша.</returns>
		protected override ConfigurationElement CreateNewElement()
		{
			return new StoreAdaptersSectionElement();
		}

		/// <summary>
		/// Возвращает ключ элемента конфигурации.
		/// </summary>
		/// <param name="element">Элемент конфигурации.</param>
		/// <returns>Имя конфигурации.</returns>
		protected override object GetElementKey(ConfigurationElement element)
		{
			// Elements are keyed by LevelName, so that attribute names an adapter in both name
			// lookups and replacement.
			return (element as StoreAdaptersSectionElement).LevelName;
		}

		#endregion
		
		#region Properties: Public

		/// <summary>
		/// Тип коллекции.
		/// </summary>
		public override ConfigurationElementCollectionType CollectionType 
			=> ConfigurationElementCollectionType.BasicMap;

		/// <summary>
		/// Получает элемент конфигурации по имени.
		/// </summary>
		/// <param name="name">Имя элемента.</param>
		/// <returns>Элемент конфигурации.</returns>
		public new StoreAdaptersSectionElement this[string name] {
			get {
				// Returns null when no storeAdapter element has this name.
				return (StoreAdaptersSectionElement)BaseGet(name);
			}

			set {
				// An existing element with this name is removed first, so assigning by name
				// replaces it instead of adding a second entry.
				ConfigurationElement current = BaseGet(name);

				if (current != null) {
					BaseRemove(current);
				}
					
				BaseAdd(value);
			}
		}

		/// <summary>
		/// Получает элемент конфигурации по индексу.
		/// </summary>
		/// <param name="index">Индекс элемента.</param>
		/// <returns>Элемент конфигурации.</returns>
		public new StoreAdaptersSectionElement this[int index]
		{
			get
			{
				return (StoreAdaptersSectionElement)BaseGet(index);
			}

			set
			{
				// The old element is dropped before inserting at the same index, so later elements
				// keep their positions.
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
					
				BaseAdd(index, value);
			}
		}
		
		#endregion
	}
}
