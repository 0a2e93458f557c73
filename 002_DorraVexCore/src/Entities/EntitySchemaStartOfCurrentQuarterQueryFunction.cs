/*
 * Supplies, as a query parameter, the first day of a quarter relative to the user's current date
 * and time. The inherited flow reads the CurrentDateTime system value, passes it through the
 * override below and trims it to a date. It then forces the parameter type to the compared
 * column's type when a column expression was given, otherwise to the system value's type.
 */
namespace DorraVex.Core.Entities
{
	using DorraVex.Common;

	/// <summary>
	/// Represents query to EntitySchema function, wgich get tarting from the first day of the first month of the current quarter.
	/// </summary>
	[DCT]
	public class EntitySchemaStartOfCurrentQuarterQueryFunction : EntitySchemaBaseCurrentDateQueryFunction
	{

		#region Constructors: Public

		public EntitySchemaStartOfCurrentQuarterQueryFunction(EntitySchemaQuery parentQuery, int offset = 0) : this(parentQuery, null, offset) {
		}

		public EntitySchemaStartOfCurrentQuarterQueryFunction(EntitySchemaQuery parentQuery, EntitySchemaQueryExpression expression, int offset = 0) : base(parentQuery, expression, offset) {
		}

		public EntitySchemaStartOfCurrentQuarterQueryFunction(EntitySchemaStartOfCurrentQuarterQueryFunction source) : base(source) {
		}
		#endregion

		#region Methods: Public

		/// <inheritdoc cref="EntitySchemaBaseCurrentDateQueryFunction.SpecifyValueExpressionParameterValue" />
		protected override System.DateTime SpecifyValueExpressionParameterValue(System.DateTime value) {
			// Offset is passed unchanged to StartOfQuarter, which decides how it moves the period.
			return value.StartOfQuarter(Offset);
		}

		public override string GetCaption() {
			return new LocalizableString("DorraVex.Core", "EntitySchemaStartOfCurrentQuarterQueryFunction.Caption").Value;
		}

		public override object Clone() {
			return new EntitySchemaStartOfCurrentQuarterQueryFunction(this);
		}

		#endregion

	}
}
