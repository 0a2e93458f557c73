/*
 * Resolves system-value operands by name through the connection's SystemValueManager.
 */
using DorraVex.Core.Formula.Models.Operands;
using DorraVex.Core.Formula.DataProviders.Interfaces;

namespace DorraVex.Core.Formula.DataProviders {
	#region Class: SysValueDataProvider

	internal class SysValueDataProvider : IDataProvider<SysValueOperandFormulaItem> {

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		public SysValueDataProvider(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Public

		public object GetValue(SysValueOperandFormulaItem operand) {
			// The manager is asked on every call, so the connection is the only state this class
			// holds.
			return _userConnection.SystemValueManager.GetValue(_userConnection, operand.SysValueName);
		}

		#endregion
	}

	#endregion

}
