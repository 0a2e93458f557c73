namespace DorraVex.Core.DB {

	using System;
	using System.Collections.ObjectModel;

	#region Class: OrderByItem

	/// <summary>Представляет тип элемента в коллекции типов OrderByItemCollection.</summary>
    public class OrderByItem : ICloneable {
		
		private bool _isUseOrderNullsPositionChanged;
		private bool _useOrderNullsPosition;

		
		/// <summary>Инициализирует экземпляр данного класса.</summary>
		public OrderByItem() {
		}

		/// <summary>Инициализирует экземпляр данного класса с сортировкой по возрастанию.</summary>
		public OrderByItem(QueryColumnExpression expression)
				: this(expression, DorraVex.Common.OrderDirectionStrict.Ascending) {
		}

		/// <summary>Инициализирует экземпляр данного класса.</summary>
		public OrderByItem(QueryColumnExpression expression, DorraVex.Common.OrderDirectionStrict direction) {
			Expression = expression;
			Direction = direction;
		}

		public OrderByItem(OrderByItem source)  {
			// A null expression stays null; otherwise the copy gets its own column expression
			// instead of sharing the source's.
			if (source.Expression != null) {
				Expression = new QueryColumnExpression(source.Expression);
			}
			Direction = source.Direction;
			_useOrderNullsPosition = source._useOrderNullsPosition;
			_isUseOrderNullsPositionChanged = source._isUseOrderNullsPositionChanged;
		}

		#region Properties: Internal

		/// <summary>
		/// Tells an explicitly assigned UseOrderNullsPosition apart from the default false, which
		/// the value alone cannot show.
		/// </summary>
		internal bool IsUseOrderNullsPositionChanged => _isUseOrderNullsPositionChanged;

		#endregion

		#region Properties: Public

		/// <summary>Выражение колонки.</summary>
		public QueryColumnExpression Expression {
			get;
			set;
		}

		/// <summary>Направление.</summary>
		public DorraVex.Common.OrderDirectionStrict Direction {
			get;
			set;
		}

		public bool UseOrderNullsPosition {
			get {
				return _useOrderNullsPosition;
			}
			set {
				_useOrderNullsPosition = value;
				// Set on every assignment, even when the same value is assigned again or it is set
				// to false.
				_isUseOrderNullsPositionChanged = true;
			}
		}

		#endregion

		#region Interface ICloneable implementation

		/// <summary>
		/// Возвращает выполненую копию данного экземпляра класса.
		/// <seealso cref="ICloneable.Clone"/>
		/// </summary>
		/// <returns>Возвращает выполненую копию данного экземпляра класса.</returns>
		public object Clone()  {
			return new OrderByItem(this);
		}
		#endregion
		
	}

	#endregion

	#region Class: OrderByItemCollection

	/// <summary>Представляет коллекцию типов OrderByItem.</summary>
    public class OrderByItemCollection : Collection<OrderByItem>, ICloneable {

		#region Constructors: Public

		/// <summary>Инициализирует экземпляр данного класса.</summary>
		public OrderByItemCollection() {
		}

		/// <summary>
		/// Each item is copied rather than added by reference, so changing an item in the copy
		/// leaves the source collection's items untouched.
		/// </summary>
		public OrderByItemCollection(OrderByItemCollection source)  {
			foreach (OrderByItem oi in source) {
				Add(new OrderByItem(oi));
			}
		}

		#endregion
		#region Interface ICloneable implementation

		/// <summary>
		/// Возвращает выполненую копию данного экземпляра класса.
		/// <seealso cref="ICloneable.Clone"/>
		/// </summary>
		/// <returns>Возвращает выполненую копию данного экземпляра класса.</returns>
		public object Clone()  {
			return new OrderByItemCollection(this);
		}
		#endregion
	}

	#endregion

}
