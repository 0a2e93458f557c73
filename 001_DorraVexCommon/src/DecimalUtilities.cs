namespace DorraVex.Common
{
	using System;

	#region Class: DecimalUtilities

	/// <summary>
	/// Methods that work with decimal numbers.
	/// </summary>
	public static class DecimalUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Rounds the value to the number of decimal places, midpoints away from zero, and keeps exactly that
		/// number of decimal places in the result, so 1.5 rounded to 2 places gives 1.50.
		/// </summary>
		public static decimal RoundWithSavedPrecision(this decimal value, int precision) {
			if (precision < 0 || precision > 28) {
				throw new ArgumentOutOfRangeException("precision");
			}
			decimal result = Math.Round(value, precision, MidpointRounding.AwayFromZero);
			return result + new decimal(0, 0, 0, false, (byte)precision);
		}

		#endregion

	}

	#endregion

}
