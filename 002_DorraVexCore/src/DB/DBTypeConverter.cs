/*
 * Abstract base for converting values to and from their database form. Subclasses supply
 * ValueToDBValue and DBValueToGuid, while the int, bool and decimal reads go through Convert with
 * the invariant culture.
 */
namespace DorraVex.Core.DB {
	using System;
	using System.Globalization;
	using DorraVex.Common;

	public abstract class DBTypeConverter {

		#region Fields: Private

		/// <summary>
		/// Stays null until Initialize is called; a second call replaces it.
		/// </summary>
		private UserConnection _userConnection;

		#endregion

		#region Methods: Public

		public abstract object ValueToDBValue(object value);

		public int DBValueToInt(object value) {
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public virtual bool DBValueToBool(object value) {
			return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		public decimal DBValueToDecimal(object value) {
			return DbValueToDecimal(value, precision: null);
		}

		public decimal DbValueToDecimal(object value, int? precision) {
			decimal valueDecimal = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
			if (precision.HasValue) {
				// Rounding is applied only when a precision is given. DBValueToDecimal passes
				// null, so its result is the plain Convert.ToDecimal value.
				valueDecimal = valueDecimal.RoundWithSavedPrecision(precision.Value);
			}
			return valueDecimal;
		}

		public abstract Guid DBValueToGuid(object value);

		protected UserConnection UserConnection {
			get {
				return _userConnection;
			}
		}

		#endregion

		#region Methods: Public

		public void Initialize(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

	}

}
