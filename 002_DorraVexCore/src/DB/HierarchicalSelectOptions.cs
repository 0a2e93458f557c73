namespace DorraVex.Core.DB
{

	#region Class: HierarchicalSelectOptions
	
	/// <summary>
	/// Представляет параметры иерархической выборки данных.
	/// </summary>
	public class HierarchicalSelectOptions
	{
		
		#region Fields: Private
		
		private string _rootSourceAlias;
		private string _primaryColumnName;
		private string _parentColumnName;
		private QueryCondition _startingPrimaryColumnCondition;
		/// <summary>
		/// Default alias used when no other is set. Unlike a value assigned through the setter, it
		/// is never checked for injection.
		/// </summary>
		private string _levelColumnAlias = "Level";
		/// <summary>
		/// Default name, likewise never checked for injection.
		/// </summary>
		private string _commonTableExpressionName = "HierarchicalSelect";
		
		#endregion
		
		#region Constructors
		
		public HierarchicalSelectOptions() {
			
		}
		
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="HierarchicalSelectOptions"/>.
		/// </summary>
		/// <param name="source">Исходный экземпляр иерархической выборки данных, на основе которого следует создать новый экземпляр.</param>
		public HierarchicalSelectOptions(HierarchicalSelectOptions source) {
			// Assigned through the setters, so copied names are checked again.
			PrimaryColumnName = source.PrimaryColumnName;
			ParentColumnName = source.ParentColumnName;
			if (source.HasStartingPrimaryColumnCondition) {
				_startingPrimaryColumnCondition = new QueryCondition(source._startingPrimaryColumnCondition);
			}
			// RootSourceAlias, IncludeLevelColumn, LevelColumnAlias, CreateCommonTableExpression,
			// CommonTableExpressionName and UseOptimizedHierarchicalQueryBuilder are not copied.
			// The copy gets defaults for them.
			SelectType = source.SelectType;
			// The parameter object is shared with the source, not cloned.
			MaxDepthParameter = source.MaxDepthParameter;
			IsDistinct = source.IsDistinct;
		}
		
		#endregion
		
		#region Properties: Public
		
		/// <summary>
		/// Источник данных, например, псевдоним схемы, чьи данные требуется добавить в выборку.
		/// </summary>
		public string RootSourceAlias {
			get {
				return _rootSourceAlias;
			}
			set {
				// These names go into the query text rather than into parameters, so every setter
				// checks them before storing.
				SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
				_rootSourceAlias = value;
			}
		}

		/// <summary>
		/// Название колонки с первичным ключом текущего объекта.
		/// </summary>
		public string PrimaryColumnName {
			get {
				return _primaryColumnName;
			}
			set {
				SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
				_primaryColumnName = value;
			}
		}

		/// <summary>
		/// Название колонки с первичным ключом родительской записи для текущей.
		/// Например, в схеме "Contacts" этой колонкой является "Account" (ссылка на контрагента); фактически она содержит первичный ключ записи родительской схемы "Account".
		/// </summary>
		public string ParentColumnName {
			get {
				return _parentColumnName;
			}
			set {
				SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
				_parentColumnName = value;
			}
		}

		/// <summary>
		/// Условие, отсылающее к записи в качестве точки начала иерархии.
		/// </summary>
		public QueryCondition StartingPrimaryColumnCondition {
			get {
				// Reading this creates an empty condition, which turns
				// HasStartingPrimaryColumnCondition true even if nothing is added to it.
				return _startingPrimaryColumnCondition ?? (_startingPrimaryColumnCondition = new QueryCondition());
			}
		}

		/// <summary>
		/// Признак наличия условия, указывающего точку начала иерархии.
		/// </summary>
		public bool HasStartingPrimaryColumnCondition {
			get {
				return _startingPrimaryColumnCondition != null;
			}
		}

		/// <summary>
		/// Указывает подразумевается ли под иерархией ниже или выше.
		/// </summary>
		public HierarchicalSelectType SelectType {
			get;
			set;
		}

		/// <summary>
		/// Ограничение глубины иерархии.
		/// </summary>
		public QueryParameter MaxDepthParameter {
			get;
			set;
		}

		/// <summary>
		/// Признак уникальности строк.
		/// </summary>
		public bool IsDistinct {
			get;
			set;
		}

		/// <summary>
		/// Возвращает или задает значение, которое указывает, следует ли включать атрибут уровня иерархии в результат выборки.
		/// </summary>
		public bool IncludeLevelColumn {
			get;
			set;
		}

		/// <summary>
		/// Возвращает или задает псевдоним атрибута уровня иерархии.
		/// </summary>
		public string LevelColumnAlias {
			get {
				return _levelColumnAlias;
			}
			set {
				SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
				_levelColumnAlias = value;
			}
		}

		/// <summary>
		/// Возвращает или задает значение, которое указывает, будет, ли определена общее табличное выражение (Common table expression) для выборки.
		/// </summary>	
		public bool CreateCommonTableExpression { get; set; }
		
		/// <summary>
		/// Возвращает или задает название общего табличного выражения.
		/// </summary>	
		public string CommonTableExpressionName {
			get {
				return _commonTableExpressionName;
			}
			set {
				SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
				_commonTableExpressionName = value;
			}
		}
		
		/// <summary>
		/// Возвращает или задает значение, которое указывает, будет, ли использоваться оптимизированный построитель иерархических запросов для выборки.
		/// </summary>	
		public bool UseOptimizedHierarchicalQueryBuilder { get; set; }
		
		#endregion
	}
	
	#endregion
}
