namespace DorraVex.Core.Entities
{
	#region Using Directives

	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Base system value query function for all query functions that alters system value result datetime.
	/// </summary>
	public abstract class EntitySchemaBaseCurrentDateQueryFunction : EntitySchemaSystemValueQueryFunction
	{

		#region Constructors: Protected

		/// <summary>
		/// Offset is handed to SpecifyValueExpressionParameterValue in the subclass, and each
		/// subclass gives it its own meaning.
		/// </summary>
		protected EntitySchemaBaseCurrentDateQueryFunction(EntitySchemaQuery parentQuery, int offset = 0) : this(parentQuery, null, offset) {
		}

		protected EntitySchemaBaseCurrentDateQueryFunction(EntitySchemaQuery parentQuery, EntitySchemaQueryExpression expression, int offset = 0) : base(parentQuery) {
			Offset = offset;
			_expression = expression;
		}

		/// <summary>
		/// Copies Offset and the expression, so a clone forces the parameter type the same way as
		/// the source.
		/// </summary>
		protected EntitySchemaBaseCurrentDateQueryFunction(EntitySchemaBaseCurrentDateQueryFunction source) : base(source) {
			Offset = source.Offset;
			_expression = source._expression;
		}

		private readonly EntitySchemaQueryExpression _expression;

		#endregion

		#region Properties: Public

		public override string SystemValueName {
			get { return "CurrentDateTime"; }
		}

		public int Offset {
			get;
			set;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc cref="EntitySchemaSystemValueQueryFunction.SpecifyValueExpression(UserConnection)" />
		/// <remarks>
		/// Used specify as default trim true value to Ticks characteristic on DateTime value current user.
		/// </remarks>
		protected override void SpecifyValueExpression(UserConnection userConnection) {
			// Always trims to the date. A subclass that needs the time calls
			// SpecifyDateTimeValueExpression with false.
			SpecifyDateTimeValueExpression(userConnection, true);
		}

		/// <summary>
		/// Run function offset for current datetime of user.
		/// </summary>
		/// <param name="value">DataTimeValue for for offset.</param>
		/// <returns>DateTime value with offset.</returns>
		protected abstract System.DateTime SpecifyValueExpressionParameterValue(System.DateTime value);

		/// <summary>
		/// Specifies value expression with value of datetime according to user time zone.
		/// </summary>
		/// <param name="userConnection">User connection instance.</param>
		/// <param name="trimTime">Determines whether the time should be rounded up to date (trimmed).</param>
		protected void SpecifyDateTimeValueExpression(UserConnection userConnection, bool trimTime) {
			SystemValue systemValue = GetCurrentSystemValue(userConnection);
			// The subclass shift runs before trimming, so trimming always applies to the shifted
			// value.
			var systemValueTime = SpecifyValueExpressionParameterValue((System.DateTime) systemValue.GetValue(userConnection));
			System.DateTime valueTime = trimTime ? systemValueTime.DateTimeToDate() : systemValueTime;
			ValueExpression.ParameterValue = valueTime;
			// For a column expression the parameter takes the column's data type, so it matches
			// the column it is compared with.
			if (_expression != null && _expression.ExpressionType == EntitySchemaQueryExpressionType.Column) {
				EntitySchemaColumn schemaColumn = _expression.SchemaColumn;
				if (schemaColumn != null) {
					ValueExpression.ParameterValueForcedType = schemaColumn.DataValueType;
					return;
				}
			}
			// Used when there is no expression, when the expression is not a column, or when the
			// column has no schema column.
			ValueExpression.ParameterValueForcedType = systemValue.ValueType;
		}

		#endregion
	}

	/// <summary>
	/// Represents query to EntitySchema function, which gets current system date value.
	/// </summary>
	[DCT]
	public class EntitySchemaCurrentDateQueryFunction : EntitySchemaBaseCurrentDateQueryFunction
	{

		#region Constructors: Public

		public EntitySchemaCurrentDateQueryFunction(EntitySchemaQuery parentQuery, int offset = 0):
			this(parentQuery, null, offset) {
		}

		public EntitySchemaCurrentDateQueryFunction(EntitySchemaQuery parentQuery, EntitySchemaQueryExpression expression, int offset = 0) : base(parentQuery, expression, offset) {
		}

		public EntitySchemaCurrentDateQueryFunction(EntitySchemaCurrentDateQueryFunction source): base(source) {
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc cref="EntitySchemaBaseCurrentDateQueryFunction.SpecifyValueExpressionParameterValue" />
		protected override System.DateTime SpecifyValueExpressionParameterValue(System.DateTime value) {
			// A zero Offset returns the value unchanged, and the base class still trims it to the
			// date.
			return (Offset != 0) ? value.DateTimeToDate(Offset) : value;
		}

		public override string GetCaption() {
			return new LocalizableString("DorraVex.Core", "EntitySchemaCurrentDateQueryFunction.Caption").Value;
		}

		public override object Clone() {
			return new EntitySchemaCurrentDateQueryFunction(this);
		}

		#endregion

	}
}
