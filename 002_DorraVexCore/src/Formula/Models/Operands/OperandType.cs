namespace DorraVex.Core.Formula.Models.Operands
{

	#region Enum: OperandType

	/// <summary>
	/// Source of an operand's value.
	/// </summary>
	public enum OperandType
	{
		Const,
		Column,
		SysSetting,
		SysValue
	}

	#endregion

}
