namespace DorraVex.Core.DB
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	#region Class: PageableSelectCondition

	/// <summary>
	/// {Б}условие для получения части набора данных в методе <see cref="EntitySchemaManager.GetInstanceIdsPage"/>{/Б}
	/// </summary>	
	public class PageableSelectCondition
	{
		#region Constructors

		public PageableSelectCondition() {
		}
		
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PageableSelectCondition"/>.
		/// </summary>
		/// <param name="source">Исходный экземпляр условия для получения части или всего набора данных, на основе
		/// которого следует создать новый экземпляр.</param>
		public PageableSelectCondition(PageableSelectCondition source) {
			// Each part is copied only when set, so null parts of the source stay null in the
			// copy.
			if (source.LeftExpression != null) {
				LeftExpression = new QueryColumnExpression(source.LeftExpression);
			}
			if (source.OrderByItem != null) {
				OrderByItem = new OrderByItem(source.OrderByItem);
			}
			if (source.LastValueParameter != null) {
				LastValueParameter = new QueryParameter(source.LastValueParameter);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// {Б}Выражение в левой части условия{/Б}
		/// </summary>
		public QueryColumnExpression LeftExpression {
			get;
			set;
		}
		
		/// <summary>
		/// {Б}Определяет по какому выражению и в каком порядке следует упорядочить выборку по условию{/Б}
		/// </summary>
		public OrderByItem OrderByItem {
			get;
			set;
		}
		
		/// <summary>
		/// {Б}Значение правой части условия. Является параметром выборки{/Б}
		/// </summary>
		public QueryParameter LastValueParameter {
			get;
			set;
		}

		#endregion
	}

	#endregion
	
	#region Class: PageableSelectOptions

	/// <summary>
	/// {Б}Опции для получения части набора данных в методе <see cref="EntitySchemaManager.GetInstanceIdsPage"/>{/Б}
	/// </summary>
	public class PageableSelectOptions
	{

		#region Fields: Private

		/// <summary>
		/// Created on first read of PrimaryCondition. Until then HasPrimaryCondition is false.
		/// </summary>
		private PageableSelectCondition _primaryCondition;
		/// <summary>
		/// Created on first read of OrderByItemsConditions. Until then HasOrderByItemsConditions is
		/// false.
		/// </summary>
		private Collection<PageableSelectCondition> _orderByItemsConditions;

		#endregion

		#region Constructors

		public PageableSelectOptions() {
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/></param>
		/// <param name="direction">{Б}Порядок отбора записи{/Б} <see cref="PageableSelectDirection"/></param>
		public PageableSelectOptions(int rowCount, PageableSelectDirection direction) {
			RowCount = rowCount;
			Direction = direction;
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionColumnName">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		/// <param name="direction">{Б}Порядок отбора записи{/Б} <see cref="PageableSelectDirection"/></param>
		public PageableSelectOptions(string primaryConditionColumnName, string primaryConditionLastValueParameterName,
				object primaryConditionLastValueParameterValue, int rowCount, PageableSelectDirection direction) {
			// The alias equals the column name, so the column keeps its name in the result.
			var leftExpression = new QueryColumnExpression(primaryConditionColumnName);
			leftExpression.Alias = primaryConditionColumnName;
			PrimaryCondition.LeftExpression = leftExpression;
			// The ordering uses a separate expression for the same column, with no alias, so
			// changes to LeftExpression do not reach it.
			PrimaryCondition.OrderByItem = new OrderByItem(new QueryColumnExpression(primaryConditionColumnName));
			PrimaryCondition.LastValueParameter =
				new QueryParameter(primaryConditionLastValueParameterName, primaryConditionLastValueParameterValue);
			RowCount = rowCount;
			Direction = direction;
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionColumnName">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValueType">{Б}Тип параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		/// <param name="direction">{Б}Порядок отбора записи{/Б} <see cref="PageableSelectDirection"/></param>
		public PageableSelectOptions(string primaryConditionColumnName, string primaryConditionLastValueParameterName,
				object primaryConditionLastValueParameterValue, DataValueType primaryConditionLastValueParameterValueType,
				int rowCount, PageableSelectDirection direction) {
			// Same as the untyped overload, except that the parameter gets an explicit
			// DataValueType.
			var leftExpression = new QueryColumnExpression(primaryConditionColumnName);
			leftExpression.Alias = primaryConditionColumnName;
			PrimaryCondition.LeftExpression = leftExpression;
			PrimaryCondition.OrderByItem = new OrderByItem(new QueryColumnExpression(primaryConditionColumnName));
			PrimaryCondition.LastValueParameter = new QueryParameter(primaryConditionLastValueParameterName,
				primaryConditionLastValueParameterValue, primaryConditionLastValueParameterValueType);
			RowCount = rowCount;
			Direction = direction;
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionColumnName">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValueTypeName">{Б}Имя типа данных параметра запроса в
		/// правой части первичного условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		/// <param name="direction">{Б}Порядок отбора записи{/Б} <see cref="PageableSelectDirection"/></param>
		public PageableSelectOptions(string primaryConditionColumnName, string primaryConditionLastValueParameterName,
				object primaryConditionLastValueParameterValue, string primaryConditionLastValueParameterValueTypeName,
				int rowCount, PageableSelectDirection direction) {
			// Same as the untyped overload, except that the parameter type is given by name.
			var leftExpression = new QueryColumnExpression(primaryConditionColumnName);
			leftExpression.Alias = primaryConditionColumnName;
			PrimaryCondition.LeftExpression = leftExpression;
			PrimaryCondition.OrderByItem = new OrderByItem(new QueryColumnExpression(primaryConditionColumnName));
			PrimaryCondition.LastValueParameter = new QueryParameter(primaryConditionLastValueParameterName,
				primaryConditionLastValueParameterValue, primaryConditionLastValueParameterValueTypeName);
			RowCount = rowCount;
			Direction = direction;
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionColumnName">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		public PageableSelectOptions(string primaryConditionColumnName, string primaryConditionLastValueParameterName,
			object primaryConditionLastValueParameterValue, int rowCount) :
			this(primaryConditionColumnName, primaryConditionLastValueParameterName,
				primaryConditionLastValueParameterValue, rowCount, PageableSelectDirection.Next) {
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionColumnName">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValueType">{Б}Тип параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		public PageableSelectOptions(string primaryConditionColumnName, string primaryConditionLastValueParameterName,
				object primaryConditionLastValueParameterValue, DataValueType primaryConditionLastValueParameterValueType,
				int rowCount) :
			this(primaryConditionColumnName, primaryConditionLastValueParameterName,
				primaryConditionLastValueParameterValue, primaryConditionLastValueParameterValueType, rowCount,
				PageableSelectDirection.Next) {
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionColumnName">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValueTypeName">{Б}Имя типа данных параметра запроса в
		/// правой части первичного условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		public PageableSelectOptions(string primaryConditionColumnName, string primaryConditionLastValueParameterName,
				object primaryConditionLastValueParameterValue, string primaryConditionLastValueParameterValueTypeName,
				int rowCount) :
			this(primaryConditionColumnName, primaryConditionLastValueParameterName,
				primaryConditionLastValueParameterValue, primaryConditionLastValueParameterValueTypeName, rowCount,
				PageableSelectDirection.Next) {
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionSourceExpression">{Б}Выражение в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		/// <param name="direction">{Б}Порядок отбора записи{/Б} <see cref="PageableSelectDirection"/></param>
		public PageableSelectOptions(QueryColumnExpression primaryConditionSourceExpression, string primaryConditionLastValueParameterName,
				object primaryConditionLastValueParameterValue, int rowCount, PageableSelectDirection direction) {
			// The same expression object serves as both the condition's left side and its order
			// item. It is shared, not copied, including with the caller.
			PrimaryCondition.LeftExpression = primaryConditionSourceExpression;
			PrimaryCondition.OrderByItem = new OrderByItem(primaryConditionSourceExpression);
			PrimaryCondition.LastValueParameter =
				new QueryParameter(primaryConditionLastValueParameterName, primaryConditionLastValueParameterValue);
			RowCount = rowCount;
			Direction = direction;
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionSourceExpression">{Б}Выражение в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValueType">{Б}Тип параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		/// <param name="direction">{Б}Порядок отбора записи{/Б} <see cref="PageableSelectDirection"/></param>
		public PageableSelectOptions(QueryColumnExpression primaryConditionSourceExpression,
				string primaryConditionLastValueParameterName, object primaryConditionLastValueParameterValue,
				DataValueType primaryConditionLastValueParameterValueType, int rowCount,
				PageableSelectDirection direction) {
			// Shares the caller's expression, as in the untyped expression overload.
			PrimaryCondition.LeftExpression = primaryConditionSourceExpression;
			PrimaryCondition.OrderByItem = new OrderByItem(primaryConditionSourceExpression);
			PrimaryCondition.LastValueParameter = new QueryParameter(primaryConditionLastValueParameterName,
				primaryConditionLastValueParameterValue, primaryConditionLastValueParameterValueType);
			RowCount = rowCount;
			Direction = direction;
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionSourceExpression">{Б}Выражение в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValueTypeName">{Б}Имя типа данных параметра запроса в
		/// правой части первичного условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		/// <param name="direction">{Б}Порядок отбора записи{/Б} <see cref="PageableSelectDirection"/></param>
		public PageableSelectOptions(QueryColumnExpression primaryConditionSourceExpression,
				string primaryConditionLastValueParameterName, object primaryConditionLastValueParameterValue,
				string primaryConditionLastValueParameterValueTypeName, int rowCount,
				PageableSelectDirection direction) {
			// Shares the caller's expression, as in the untyped expression overload.
			PrimaryCondition.LeftExpression = primaryConditionSourceExpression;
			PrimaryCondition.OrderByItem = new OrderByItem(primaryConditionSourceExpression);
			PrimaryCondition.LastValueParameter = new QueryParameter(
				primaryConditionLastValueParameterName, primaryConditionLastValueParameterValue,
				primaryConditionLastValueParameterValueTypeName);
			RowCount = rowCount;
			Direction = direction;
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionSourceExpression">{Б}Выражение в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		public PageableSelectOptions(QueryColumnExpression primaryConditionSourceExpression,
				string primaryConditionLastValueParameterName, object primaryConditionLastValueParameterValue,
				int rowCount) :
			this(primaryConditionSourceExpression, primaryConditionLastValueParameterName,
				primaryConditionLastValueParameterValue, rowCount, PageableSelectDirection.Next) {
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionSourceExpression">{Б}Выражение в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValueType">{Б}Тип параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		public PageableSelectOptions(QueryColumnExpression primaryConditionSourceExpression,
				string primaryConditionLastValueParameterName, object primaryConditionLastValueParameterValue,
				DataValueType primaryConditionLastValueParameterValueType, int rowCount) :
			this(primaryConditionSourceExpression, primaryConditionLastValueParameterName,
				primaryConditionLastValueParameterValue, primaryConditionLastValueParameterValueType, rowCount,
				PageableSelectDirection.Next) {
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryConditionSourceExpression">{Б}Выражение в левой части первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="primaryConditionLastValueParameterValueTypeName">{Б}Имя типа данных параметра запроса в
		/// правой части первичного условия{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </param>
		public PageableSelectOptions(QueryColumnExpression primaryConditionSourceExpression,
				string primaryConditionLastValueParameterName, object primaryConditionLastValueParameterValue,
				string primaryConditionLastValueParameterValueTypeName, int rowCount) :
			this(primaryConditionSourceExpression, primaryConditionLastValueParameterName,
				primaryConditionLastValueParameterValue, primaryConditionLastValueParameterValueTypeName, rowCount,
				PageableSelectDirection.Next) {
		}

		/// <summary>
		/// {Б}Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>{/Б}
		/// </summary>
		/// <param name="primaryCondition">{Б}Первичное условие отбора записей{/Б}</param>
		/// <param name="rowCount">{Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/></param>
		/// <param name="direction">{Б}Порядок отбора записи{/Б} <see cref="PageableSelectDirection"/></param>
		public PageableSelectOptions(PageableSelectCondition primaryCondition, int rowCount, PageableSelectDirection
			direction) {
			// Stored by reference, so later changes to primaryCondition by the caller affect these
			// options. A null value is replaced with an empty condition on first read of
			// PrimaryCondition.
			_primaryCondition = primaryCondition;
			RowCount = rowCount;
			Direction = direction;
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PageableSelectOptions"/>.
		/// </summary>
		/// <param name="source">Исходный экземпляр опций для получения части или всего набора данных, на основе
		/// которого следует создать новый экземпляр.</param>
		public PageableSelectOptions(PageableSelectOptions source) {
			// The primary condition is deep-copied.
			if (source.HasPrimaryCondition) {
				_primaryCondition = new PageableSelectCondition(source._primaryCondition);
			}
			RowCount = source.RowCount;
			RowsOffset = source.RowsOffset;
			Direction = source.Direction;
			// Builds a new list holding the same condition objects; the conditions themselves are
			// not cloned. An empty list is not copied, so the copy gets a fresh one when it is
			// first read.
			if (source.HasOrderByItemsConditions) {
				_orderByItemsConditions = new Collection<PageableSelectCondition>(
					new List<PageableSelectCondition>(source._orderByItemsConditions));
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// {Б}Первичное условие отбора записей{/Б}
		/// </summary>
		public PageableSelectCondition PrimaryCondition =>
			_primaryCondition ?? (_primaryCondition = new PageableSelectCondition());

		/// <summary>
		/// {Б}Наличие первичного условия отбора записей{/Б}
		/// </summary>
		public bool HasPrimaryCondition => _primaryCondition != null;

		/// <summary>
		/// {Б}Максимальное количество записей в блоке, возвращаемом методом{/Б}
		/// <see cref="EntitySchemaManager.GetInstanceIdsPage"/>
		/// </summary>
		public int RowCount {
			get;
			set;
		}

		/// <summary>
		/// {Б}Отступ{/Б}. Сдвигает выборку на указанное количество строк.
		/// </summary>
		public int RowsOffset {
			get;
			set;
		}

		/// <summary>
		/// {Б}Порядок отбора записи{/Б} <see cref="PageableSelectDirection"/>
		/// </summary>
		public PageableSelectDirection Direction {
			get;
			set;
		}

		/// <summary>
		/// {Б}Условия порядка отбора записи{/Б} <see cref="PageableSelectCondition"/>
		/// </summary>
		public Collection<PageableSelectCondition> OrderByItemsConditions {
			get {
				return _orderByItemsConditions ?? (_orderByItemsConditions = new Collection<PageableSelectCondition>());
			}
		}

		/// <summary>
		/// {Б}Наличие условий порядка отбора записей{/Б} <see cref="OrderByItemsConditions"/>
		/// </summary>
		public bool HasOrderByItemsConditions => _orderByItemsConditions != null && _orderByItemsConditions.Count > 0;

		#endregion

		#region Methods: Public

		/// <summary>
		/// {Б}Устанавливает свойства атрибута <see cref="PrimaryCondition"/>{/Б}
		/// </summary>
		/// <param name="leftExpression">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="lastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="lastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		public void SetPrimaryConditionProperties(QueryColumnExpression leftExpression, string lastValueParameterName,
				object lastValueParameterValue) {
			// OrderByItem is left as it was, so it can still order by an earlier expression.
			PrimaryCondition.LeftExpression = leftExpression;
			PrimaryCondition.LastValueParameter = new QueryParameter(lastValueParameterName, lastValueParameterValue);
		}

		/// <summary>
		/// {Б}Устанавливает свойства атрибута <see cref="PrimaryCondition"/>{/Б}
		/// </summary>
		/// <param name="leftExpression">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="lastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="lastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="lastValueParameterValueType">{Б}Тип значения параметра запроса в правой части первичного
		/// условия{/Б}</param>
		public void SetPrimaryConditionProperties(QueryColumnExpression leftExpression, string lastValueParameterName,
				object lastValueParameterValue, DataValueType lastValueParameterValueType) {
			// OrderByItem is left unchanged, as in the untyped overload.
			PrimaryCondition.LeftExpression = leftExpression;
			PrimaryCondition.LastValueParameter = new QueryParameter(lastValueParameterName, lastValueParameterValue,
				lastValueParameterValueType);
		}

		/// <summary>
		/// {Б}Устанавливает свойства атрибута <see cref="PrimaryCondition"/>{/Б}
		/// </summary>
		/// <param name="leftExpression">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="lastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="lastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="lastValueParameterValueTypeName">{Б}Имя типа данных значения параметра запроса в правой части
		/// первичного условия{/Б}</param>
		public void SetPrimaryConditionProperties(QueryColumnExpression leftExpression, string lastValueParameterName,
				object lastValueParameterValue, string lastValueParameterValueTypeName) {
			// OrderByItem is left unchanged, as in the untyped overload.
			PrimaryCondition.LeftExpression = leftExpression;
			PrimaryCondition.LastValueParameter = new QueryParameter(lastValueParameterName, lastValueParameterValue,
				lastValueParameterValueTypeName);
		}

		/// <summary>
		/// {Б}Добавляет условие в свойство <see cref="OrderByItemsConditions"/>{/Б}
		/// </summary>
		/// <param name="leftExpression">{Б}Выражение в левой части условия{/Б}</param>
		/// <param name="orderByItem">{Б}Определяет по какому выражению и в каком порядке следует упорядочить выборку по
		/// условию{/Б}</param>
		/// <param name="lastValueParameter">{Б}Значение параметра запроса в правой части условия{/Б}</param>
		/// <returns>Созданное условие</returns>
		public PageableSelectCondition AddCondition(QueryColumnExpression leftExpression, OrderByItem orderByItem,
				QueryParameter lastValueParameter) {
			// The arguments are stored as given, not copied.
			var condition = new PageableSelectCondition {
				LeftExpression = leftExpression,
				OrderByItem = orderByItem,
				LastValueParameter = lastValueParameter
			};
			OrderByItemsConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// {Б}Добавляет условие в свойство <see cref="OrderByItemsConditions"/>{/Б}
		/// </summary>
		/// <param name="leftExpression">{Б}Выражение в левой части условия{/Б}</param>
		/// <param name="lastValueParameter">{Б}Значение параметра запроса в правой части условия{/Б}</param>
		/// <returns>Созданное условие</returns>
		public PageableSelectCondition AddCondition(QueryColumnExpression leftExpression,
				QueryParameter lastValueParameter) {
			// No order item is set. The condition has only a left side and a parameter.
			var condition = new PageableSelectCondition {
				LeftExpression = leftExpression, LastValueParameter = lastValueParameter
			};
			OrderByItemsConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// {Б}Добавляет условие в свойство <see cref="OrderByItemsConditions"/>{/Б}
		/// </summary>
		/// <param name="columnName">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="lastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="lastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <returns>Созданное условие</returns>
		public PageableSelectCondition AddCondition(string columnName, string lastValueParameterName,
				object lastValueParameterValue) {
			// Builds a column expression aliased to its own name. No order item is set.
			var leftExpression = new QueryColumnExpression(columnName);
			leftExpression.Alias = columnName;
			var condition = new PageableSelectCondition {
				LeftExpression = leftExpression,
				LastValueParameter = new QueryParameter(lastValueParameterName, lastValueParameterValue)
			};
			OrderByItemsConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// {Б}Добавляет условие в свойство <see cref="OrderByItemsConditions"/>{/Б}
		/// </summary>
		/// <param name="columnName">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="lastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="lastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="lastValueParameterValueType">{Б}Тип параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <returns>Созданное условие</returns>
		public PageableSelectCondition AddCondition(string columnName, string lastValueParameterName,
				object lastValueParameterValue, DataValueType lastValueParameterValueType) {
			// Same as the untyped column overload, with an explicit parameter type.
			var leftExpression = new QueryColumnExpression(columnName);
			leftExpression.Alias = columnName;
			var condition = new PageableSelectCondition {
				LeftExpression = leftExpression,
				LastValueParameter = new QueryParameter(lastValueParameterName, lastValueParameterValue,
					lastValueParameterValueType)
			};
			OrderByItemsConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// {Б}Добавляет условие в свойство <see cref="OrderByItemsConditions"/>{/Б}
		/// </summary>
		/// <param name="columnName">{Б}Имя колонки в левой части первичного условия{/Б}</param>
		/// <param name="lastValueParameterName">{Б}Имя параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <param name="lastValueParameterValue">{Б}Значение параметра запроса в правой части
		/// первичного условия{/Б}</param>
		/// <param name="lastValueParameterValueTypeName">{Б}Имя типа данных параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <returns>Созданное условие</returns>
		public PageableSelectCondition AddCondition(string columnName, string lastValueParameterName,
				object lastValueParameterValue, string lastValueParameterValueTypeName) {
			// Same as the untyped column overload, with the parameter type given by name.
			var leftExpression = new QueryColumnExpression(columnName);
			leftExpression.Alias = columnName;
			var condition = new PageableSelectCondition {
				LeftExpression = leftExpression, LastValueParameter = new QueryParameter(lastValueParameterName,
					lastValueParameterValue, lastValueParameterValueTypeName)
			};
			OrderByItemsConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// {Б}Добавляет условие в свойство <see cref="OrderByItemsConditions"/>{/Б}
		/// </summary>
		/// <param name="sourceAlias">{Б}Псевдоним источника данных, по колонке которого следует сформировать условие{/Б}</param>
		/// <param name="sourceColumnName">{Б}Имя колонки источника данных, образцом для которого должна служить левая
		/// часть условия{/Б}</param>
		/// <param name="lastValueParameterName">{Б}Имя параметра запроса в правой части первичного условия{/Б}</param>
		/// <param name="lastValueParameterValue">{Б}Значение параметра запроса в правой части первичного условия{/Б}</param>
		/// <param name="lastValueParameterValueType">{Б}Тип параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <returns>Созданное условие</returns>
		public PageableSelectCondition AddCondition(string sourceAlias, string sourceColumnName,
				string lastValueParameterName, object lastValueParameterValue,
				DataValueType lastValueParameterValueType) {
			// The column is qualified by the source alias, but the alias is only the bare column
			// name, so two sources with the same column name give the same alias.
			QueryColumnExpression leftExpression = Column.SourceColumn(sourceAlias, sourceColumnName);
			leftExpression.Alias = sourceColumnName;
			var condition = new PageableSelectCondition {
				LeftExpression = leftExpression, LastValueParameter = new QueryParameter(lastValueParameterName,
					lastValueParameterValue, lastValueParameterValueType)
			};
			OrderByItemsConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// {Б}Добавляет условие в свойство <see cref="OrderByItemsConditions"/>{/Б}
		/// </summary>
		/// <param name="sourceAlias">{Б}Псевдоним источника данных, по колонке которого следует сформировать условие{/Б}</param>
		/// <param name="sourceColumnName">{Б}Имя колонки источника данных, образцом для которого должна служить левая
		/// часть условия{/Б}</param>
		/// <param name="lastValueParameterName">{Б}Имя параметра запроса в правой части первичного условия{/Б}</param>
		/// <param name="lastValueParameterValue">{Б}Значение параметра запроса в правой части первичного условия{/Б}</param>
		/// <param name="lastValueParameterValueTypeName">{Б}Имя типа данных параметра запроса в правой части первичного
		/// условия{/Б}</param>
		/// <returns>Созданное условие</returns>
		public PageableSelectCondition AddCondition(string sourceAlias, string sourceColumnName,
				string lastValueParameterName, object lastValueParameterValue,
				string lastValueParameterValueTypeName) {
			// Same as the typed source-column overload, with the parameter type given by name.
			QueryColumnExpression leftExpression = Column.SourceColumn(sourceAlias, sourceColumnName);
			leftExpression.Alias = sourceColumnName;
			var condition = new PageableSelectCondition {
				LeftExpression = leftExpression, LastValueParameter = new QueryParameter(lastValueParameterName,
					lastValueParameterValue, lastValueParameterValueTypeName)
			};
			OrderByItemsConditions.Add(condition);
			return condition;
		}

		#endregion

	}

	#endregion
}
