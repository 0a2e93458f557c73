/*
 * Resolves system-setting operands by looking up the operand's setting code through the current
 * user connection.
 */
using DorraVex.Core.Configuration;
using DorraVex.Core.Formula.Models.Operands;
using DorraVex.Core.Formula.DataProviders.Interfaces;

namespace DorraVex.Core.Formula.DataProviders {

	#region Class: SysSettingsDataProvider

	internal class SysSettingsDataProvider : IDataProvider<SysSettingsOperandFormulaItem> {

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		public SysSettingsDataProvider(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Public

		public object GetValue(SysSettingsOperandFormulaItem operand) {
			// Each call goes to SysSettings.GetValue, and this class keeps nothing between calls.
			return SysSettings.GetValue(_userConnection, operand.SysSettingCode);
		}

		#endregion
	}

	#endregion

}
