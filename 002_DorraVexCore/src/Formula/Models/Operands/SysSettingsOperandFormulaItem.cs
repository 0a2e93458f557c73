namespace DorraVex.Core.Formula.Models.Operands
{
	/// <summary>
	/// Системная настройка.
	/// </summary>
	public class SysSettingsOperandFormulaItem : OperandFormulaItem
	{

		#region Properties : Public

		/// <summary>
		/// Код системной настройки.
		/// </summary>
		public string SysSettingCode { get; }

		#endregion

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="SysSettingsOperandFormulaItem"/>.
		/// </summary>
		/// <param name="sysSettingCode">Код системной настройки.</param>
		public SysSettingsOperandFormulaItem(string sysSettingCode) : base(OperandType.SysSetting) {
			// The code is kept as given for the data provider to resolve.
			SysSettingCode = sysSettingCode;
		}

		#endregion

		#region Methods : Public

		/// <inheritdoc />
		public override string ToString() {
			// Text form used in error messages.
			return "[SysSettings:" + SysSettingCode + @"]";
		}

		#endregion
	}
}
