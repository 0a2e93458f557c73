namespace DorraVex.Core.Store
{
	using System.Configuration;

	/// <summary>
	/// Коллекция параметров конфигурации прокси кластера.
	/// </summary>
	public class ProxyElementCollection : ConfigurationElementCollection
	{
		#region Properties: Protected
		
		/// <summary>
		/// Имя элемента конфигурации.
		/// </summary>
		protected override string ElementName => "proxy";
		
		#endregion
		
		#region Methods: Protected
		
		/// <summary>
		/// Создает новый элемент конфигурации.
		/// </summary>
		/// <returns>Элемент конфигурации адреса узла кластера.</returns>
		protected override ConfigurationElement CreateNewElement()
		{
			return new ProxyElement();
		}

		/// <summary>
		/// Возвращает ключ элемента конфигурации.
		/// </summary>
		/// <param name="element">Элемент конфигурации.</param>
		/// <returns>Имя элемента конфигурации.</returns>
		protected override object GetElementKey(ConfigurationElement element)
		{
			// Proxies are keyed by Name, and a non-ProxyElement argument fails the cast.
			return ((ProxyElement)element).Name;
		}
		
		#endregion
		
		#region Properties: Public
		
		/// <summary>
		/// Тип коллекции.
		/// </summary>
		public override ConfigurationElementCollectionType CollectionType 
			=> ConfigurationElementCollectionType.BasicMap;

		/// <summary>
		/// Получает элемент конфигурации по индексу.
		/// </summary>
		/// <param name="index">Индекс элемента.</param>
		/// <returns>Элемент конфигурации.</returns>
		public new ProxyElement this[int index]
		{
			get
			{
				return (ProxyElement)BaseGet(index);
			}

			set
			{
				// Checking Count first skips BaseGet past the end, so an index equal to Count
				// appends a new proxy.
				if (Count > index && BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}

				BaseAdd(index, value);
			}
		}
		
		#endregion
	}
}
