/*
 * Condition evaluation strategies; Single and FirstMatch are aliases equal to Exclusive.
 */
namespace DorraVex.Core.Process
{
	using System;

	#region Enums : Public

	[Serializable]
	public enum ConditionEvalStrategy
	{
		Exclusive, Inclusive,
		Single = Exclusive,
		FirstMatch = Exclusive
	}

	#endregion
}
