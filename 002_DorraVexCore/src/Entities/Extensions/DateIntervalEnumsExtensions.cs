/*
 * Maps the entity-schema date-part interval enum onto the database-layer
 * DatePartQueryFunctionInterval, pairing each member with its same-named counterpart, so a
 * schema-level date-part function can become a query function.
 */
namespace DorraVex.Core.Entities.Extensions
{
	using DorraVex.Common;
	using DorraVex.Core.DB;

	public static class DateIntervalEnumsExtensions
	{
		public static DatePartQueryFunctionInterval ToDatePartQueryFunctionInterval(
			this EntitySchemaDatePartQueryFunctionInterval source)
		{
			switch (source)
			{
				case EntitySchemaDatePartQueryFunctionInterval.Day:
					return DatePartQueryFunctionInterval.Day;
				case EntitySchemaDatePartQueryFunctionInterval.Week:
					return DatePartQueryFunctionInterval.Week;
				case EntitySchemaDatePartQueryFunctionInterval.Month:
					return DatePartQueryFunctionInterval.Month;
				case EntitySchemaDatePartQueryFunctionInterval.Year:
					return DatePartQueryFunctionInterval.Year;
				case EntitySchemaDatePartQueryFunctionInterval.Weekday:
					return DatePartQueryFunctionInterval.Weekday;
				case EntitySchemaDatePartQueryFunctionInterval.Hour:
					return DatePartQueryFunctionInterval.Hour;
				case EntitySchemaDatePartQueryFunctionInterval.HourMinute:
					return DatePartQueryFunctionInterval.HourMinute;
				// Any value without a case here, such as a cast integer outside the seven listed
				// members, throws UnsupportedTypeException with the value's text.
				default:
					throw new UnsupportedTypeException(source.ToString());
			}
		}
	}
}
