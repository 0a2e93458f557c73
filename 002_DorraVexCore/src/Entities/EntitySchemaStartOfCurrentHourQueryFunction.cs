/*
 * Builds a query function whose value is the start of the current hour, shifted by Offset hours.
 * For a time-typed column it yields a TimeSpan kept within one day. Otherwise it follows the base
 * class's date-time path, with the hour start applied in SpecifyValueExpressionParameterValue.
 */
namespace DorraVex.Core.Entities
{
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using System;

	public class EntitySchemaStartOfCurrentHourQueryFunction : EntitySchemaBaseCurrentDateTimeQueryFunction
	{
		private readonly EntitySchemaQueryExpression _expression;

		public EntitySchemaStartOfCurrentHourQueryFunction(EntitySchemaQuery parentQuery, int offset = 0)
			: base(parentQuery, offset) {
		}

		public EntitySchemaStartOfCurrentHourQueryFunction(EntitySchemaQuery parentQuery,
			EntitySchemaQueryExpression expression, int offset = 0) : this(parentQuery, offset) {
			_expression = expression;
		}

		/// <summary>
		/// Used by Clone. The copy keeps the same expression reference, so a cloned function still
		/// takes the time path.
		/// </summary>
		public EntitySchemaStartOfCurrentHourQueryFunction(EntitySchemaStartOfCurrentHourQueryFunction source)
			: base(source) {
			_expression = source._expression;
		}

		private TimeSpan SpecifyStartOfHour(DateTime currentDateTime) {
			var timeOfFunc = DateTimeUtilities.StartOfHour(currentDateTime, Offset).TimeOfDay;
			TimeSpan timeOfDay = currentDateTime.TimeOfDay;
			// Catches a shift that wrapped past midnight. For example, at 00:30 with Offset -1, a
			// 23:00 time of day is later than now, so it becomes 00:00. A positive wrap becomes
			// 863999999999 ticks, which is 23:59:59.9999999.
			if (Offset < 0 && timeOfFunc > timeOfDay) {
				timeOfFunc = new TimeSpan(0L);
			} else if (Offset > 0 && timeOfFunc < timeOfDay) {
				timeOfFunc = new TimeSpan(863999999999L);
			}
			return timeOfFunc;
		}

		private void SpecifyTimeValueExpression(UserConnection userConnection) {
			var value = (DateTime)GetCurrentSystemValue(userConnection).GetValue(userConnection);
			ValueExpression.ParameterValue = SpecifyStartOfHour(value);
		}

		protected override DateTime SpecifyValueExpressionParameterValue(DateTime value) {
			return DateTimeUtilities.StartOfHour(value, Offset);
		}

		/// <summary>
		/// Only a non-null expression with a time-typed column takes the TimeSpan path. A missing
		/// expression, a missing column or any other type falls back to the date-time path.
		/// </summary>
		protected override void SpecifyValueExpression(UserConnection userConnection) {
			if (_expression != null) {
				EntitySchemaColumn column = _expression.SchemaColumn;
				if (column != null && column.DataValueType is TimeDataValueType) {
					SpecifyTimeValueExpression(userConnection);
					return;
				}
			}
			SpecifyDateTimeValueExpression(userConnection, false);
		}

		public override string GetCaption() {
			return new LocalizableString("DorraVex.Core", "EntitySchemaStartOfCurrentHourQueryFunction.Caption").Value;
		}

		public override object Clone() {
			return new EntitySchemaStartOfCurrentHourQueryFunction(this);
		}
	}
}
