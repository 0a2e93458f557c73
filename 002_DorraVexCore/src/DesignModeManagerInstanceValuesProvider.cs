namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;

	#region Class: DesignModeManagerInstanceValuesProvider

	/// <summary>
	/// Поставщик значений из элементов менеджера; фильтры называют менеджер.
	/// </summary>
	public abstract class DesignModeManagerInstanceValuesProvider : WebServiceDesignModeValuesProvider
	{

		#region Constants: Protected

		/// <summary>
		/// Name of the filter that holds the manager name.
		/// </summary>
		protected const string ManagerNameFilterName = "ManagerName";

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Возвращает менеджер, элементы которого - значения свойства.
		/// </summary>
		protected abstract IManager GetValuesManager(UserConnection userConnection, object sourceObject);

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override Dictionary<string, string> GetFilters(UserConnection userConnection, object sourceObject,
				string propertyName, Type valueType, string value) {
			Dictionary<string, string> filters = base.GetFilters(userConnection, sourceObject, propertyName,
				valueType, value);
			IManager manager = GetValuesManager(userConnection, sourceObject);
			if (manager != null) {
				filters[ManagerNameFilterName] = manager.Name;
			}
			return filters;
		}

		#endregion

	}

	#endregion

}
