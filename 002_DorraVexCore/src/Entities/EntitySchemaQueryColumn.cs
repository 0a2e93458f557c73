namespace DorraVex.Core.Entities
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: EntitySchemaQueryColumn

	/// <summary>
	/// Column of an entity schema query.
	/// </summary>
	public class EntitySchemaQueryColumn : MetaItem
	{

		#region Fields: Private

		private bool _isVisible = true;

		#endregion

		#region Constructors: Public

		public EntitySchemaQueryColumn() {
		}

		public EntitySchemaQueryColumn(string name) {
			Name = name;
		}

		/// <summary>
		/// Copies the column; the expressions are cloned.
		/// </summary>
		public EntitySchemaQueryColumn(EntitySchemaQueryColumn source) : base(source) {
			ParentQuery = source.ParentQuery;
			Path = source.Path;
			_isVisible = source._isVisible;
			IsAlwaysSelect = source.IsAlwaysSelect;
			IsLookup = source.IsLookup;
			SummaryType = source.SummaryType;
			OrderDirection = source.OrderDirection;
			OrderPosition = source.OrderPosition;
			ValueExpression = (EntitySchemaQueryExpression)source.ValueExpression?.Clone();
			DisplayExpression = (EntitySchemaQueryExpression)source.DisplayExpression?.Clone();
			PrimaryImageExpression = (EntitySchemaQueryExpression)source.PrimaryImageExpression?.Clone();
			SourceSchemaUIdExpression = (EntitySchemaQueryExpression)source.SourceSchemaUIdExpression?.Clone();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Entity schema query of the column.
		/// </summary>
		public EntitySchemaQuery ParentQuery { get; set; }

		/// <summary>
		/// Path of the column from the root schema.
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// Whether the column is shown in the result.
		/// </summary>
		public bool IsVisible {
			get { return _isVisible; }
			set { _isVisible = value; }
		}

		/// <summary>
		/// Whether the column is selected even when it is not visible.
		/// </summary>
		public bool IsAlwaysSelect { get; set; }

		/// <summary>
		/// Whether the column is selected by the query.
		/// </summary>
		public bool IsSelecting {
			get { return IsVisible || IsAlwaysSelect; }
		}

		/// <summary>
		/// Whether the column is a lookup, selected with its display value.
		/// </summary>
		public bool IsLookup { get; set; }

		/// <summary>
		/// Whether the display value of the column is read.
		/// </summary>
		public bool UseDisplayValue {
			get { return IsLookup; }
		}

		/// <summary>
		/// Expression of the value.
		/// </summary>
		public EntitySchemaQueryExpression ValueExpression { get; set; }

		/// <summary>
		/// Expression of the display value of a lookup.
		/// </summary>
		public EntitySchemaQueryExpression DisplayExpression { get; set; }

		/// <summary>
		/// Expression of the primary image of a lookup.
		/// </summary>
		public EntitySchemaQueryExpression PrimaryImageExpression { get; set; }

		/// <summary>
		/// Expression of the unique identifier of the source schema of a lookup.
		/// </summary>
		public EntitySchemaQueryExpression SourceSchemaUIdExpression { get; set; }

		/// <summary>
		/// Alias of the value in the query.
		/// </summary>
		public string ValueQueryAlias {
			get { return ValueExpression?.QueryColumnAlias; }
		}

		/// <summary>
		/// Whether the value of the column is an aggregation.
		/// </summary>
		public bool IsAggregated {
			get { return ValueExpression != null && ValueExpression.IsAggregationFunction; }
		}

		/// <summary>
		/// Type of the summary of the column.
		/// </summary>
		public AggregationType SummaryType { get; set; }

		/// <summary>
		/// Sort direction.
		/// </summary>
		public OrderDirection OrderDirection { get; set; }

		/// <summary>
		/// Position of the column among the sorted ones; 0 when not set.
		/// </summary>
		public int OrderPosition { get; set; }

		#endregion

		#region Methods: Private

		private static AggregationTypeStrict GetStrictSummaryType(AggregationType summaryType) {
			switch (summaryType) {
				case AggregationType.Count:
					return AggregationTypeStrict.Count;
				case AggregationType.Sum:
					return AggregationTypeStrict.Sum;
				case AggregationType.Avg:
					return AggregationTypeStrict.Avg;
				case AggregationType.Min:
					return AggregationTypeStrict.Min;
				case AggregationType.Max:
					return AggregationTypeStrict.Max;
				default:
					throw new UnsupportedTypeException(summaryType.ToString());
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Sorts by the column ascending.
		/// </summary>
		public EntitySchemaQueryColumn OrderByAsc() {
			OrderDirection = OrderDirection.Ascending;
			return this;
		}

		/// <summary>
		/// Sorts by the column descending.
		/// </summary>
		public EntitySchemaQueryColumn OrderByDesc() {
			OrderDirection = OrderDirection.Descending;
			return this;
		}

		/// <summary>
		/// Sets the alias that the value takes in the query, whatever alias the query would give it.
		/// </summary>
		public void SetForcedQueryColumnValueAlias(string alias) {
			ValueExpression.ForcedQueryColumnAlias = alias;
		}

		/// <summary>
		/// Returns the data value type of the value.
		/// </summary>
		public DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
			return ValueExpression.GetResultDataValueType(dataValueTypeManager);
		}

		/// <summary>
		/// Returns the data value type of the display value; of the value when the column has none.
		/// </summary>
		public DataValueType GetResultDataDisplayValueType(DataValueTypeManager dataValueTypeManager) {
			EntitySchemaQueryExpression expression = DisplayExpression ?? ValueExpression;
			return expression.GetResultDataValueType(dataValueTypeManager);
		}

		/// <summary>
		/// Returns the data value type of the summary: Integer for a count, else the type of the value.
		/// </summary>
		public DataValueType GetResultSummaryDataValueType(DataValueTypeManager dataValueTypeManager) {
			if (SummaryType == AggregationType.Count) {
				return dataValueTypeManager.GetInstanceByName("Integer");
			}
			return GetResultDataValueType(dataValueTypeManager);
		}

		/// <summary>
		/// Wraps <paramref name="expression"/> in the aggregation of <see cref="SummaryType"/>.
		/// </summary>
		public QueryColumnExpression CreateSummaryQueryColumnExpression(QueryColumnExpression expression) {
			return new QueryColumnExpression(new AggregationQueryFunction(GetStrictSummaryType(SummaryType), expression));
		}

		/// <summary>
		/// Creates a copy of the column.
		/// </summary>
		public override object Clone() {
			return new EntitySchemaQueryColumn(this);
		}

		#endregion

	}

	#endregion

}
