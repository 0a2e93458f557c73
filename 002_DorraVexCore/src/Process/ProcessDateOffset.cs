using System;

namespace DorraVex.Core.Process
{
	/// <summary>
	/// Represents the date offset structure.
	/// </summary>
	public struct ProcessDateOffset
	{

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessDateOffset"/> class.
        /// </summary>
        /// <param name="value">The offset value.</param>
        /// <param name="period">The time duration units.</param>
		public ProcessDateOffset(int value, ProcessDurationPeriod period)
		{
			Value = value;
			Period = period;
		}

		/// <summary>
		/// Gets or sets the value of date offset.
		/// </summary>
		public int Value { get; set; }

		/// <summary>
		/// Gets or sets the time duration units.
		/// </summary>
		public ProcessDurationPeriod Period { get; set; }

		#region Methods: Private

		/// <summary>
		/// Adds the offset to Date.
		/// </summary>
		/// <param name="source">The date value.</param>
		/// <param name="offset">The value of offset.</param>
		/// <param name="offsetType">The time duration units.</param>
		/// <returns>Returns the result of calculating the offset to the date.</returns>
		private static DateTime AddOffsetToDate(DateTime source, int offset, ProcessDurationPeriod offsetType) {
			// An unlisted period falls through and returns the source date unchanged.
			DateTime result = source;
			switch (offsetType) {
				case ProcessDurationPeriod.Minutes:
					result = source.AddMinutes(offset);
					break;
				case ProcessDurationPeriod.Hours:
					result = source.AddHours(offset);
					break;
				case ProcessDurationPeriod.Days:
					result = source.AddDays(offset);
					break;
				case ProcessDurationPeriod.Weeks:
					// Weeks become days, so an offset of 2 weeks adds 14 days.
					result = source.AddDays(offset * 7);
					break;
				case ProcessDurationPeriod.Months:
					// AddMonths clamps to the last valid day: Jan 31 plus 1 month gives Feb 28 or
					// 29. Subtracting a month afterwards does not restore Jan 31.
					result = source.AddMonths(offset);
					break;
			}
			return result;
		}
		#endregion

		#region Operators

		/// <summary>
        /// Adds date with with date offset object <see cref="ProcessDateOffset"/>.
        /// </summary>
        /// <param name="source">Date.</param>
        /// <param name="offset">Date offset object <see cref="ProcessDateOffset"/>.</param>
        /// <returns>The result of calculating the date offset.</returns>
        public static DateTime operator +(DateTime source, ProcessDateOffset offset) {
			return AddOffsetToDate(source, offset.Value, offset.Period);
		}

		/// <summary>
		/// Substraction date with date offset object <see cref="ProcessDateOffset"/>.
		/// </summary>
		/// <param name="source">Date.</param>
		/// <param name="offset">Date offset object <see cref="ProcessDateOffset"/>.</param>
		/// <returns>The result of calculating the date offset.</returns>
		public static DateTime operator -(DateTime source, ProcessDateOffset offset) {
			// Subtraction negates Value and reuses the addition path, so every period behaves the
			// same in both directions.
			return AddOffsetToDate(source, -offset.Value, offset.Period);
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns a flag indicating whether the offset is equal to zero.
		/// </summary>
		/// <returns>Returns a flag indicating whether the offset is equal to zero.</returns>
		public bool IsZero() {
			// Only Value is checked; Period is ignored, so 0 of any unit counts as zero.
			return Value == 0;
		}
		#endregion

	}
}
