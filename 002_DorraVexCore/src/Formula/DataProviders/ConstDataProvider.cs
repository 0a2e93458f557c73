/*
 * Returns constant operand values. DateTime constants without a kind are shifted into the current
 * user's time zone.
 */
using System;
using DorraVex.Core.Formula.Models.Operands;
using DorraVex.Common;
using DorraVex.Core.Formula.DataProviders.Interfaces;

namespace DorraVex.Core.Formula.DataProviders {
	#region Class: ConstDataProvider

	internal class ConstDataProvider : IDataProvider<ConstOperandFormulaItem> {

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		public ConstDataProvider(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Private

		private object TransformDateTimeValue(DateTime value) {
			// An Unspecified value is read as UTC, so 10:00 for a user at UTC+3 becomes 13:00.
			// Local and Utc values pass through unchanged.
			if (value.Kind == DateTimeKind.Unspecified) {
				return TimeZoneInfo.ConvertTimeFromUtc(value, _userConnection.CurrentUser.TimeZone);
			}
			return value;
		}

		#endregion

		#region Methods: Public

		public object GetValue(ConstOperandFormulaItem operand) {
			var value = operand.Value;
			if (value is DateTime dateTime) {
				return TransformDateTimeValue(dateTime);
			}
			return operand.Value;
		}

		#endregion
	}

	#endregion

}
