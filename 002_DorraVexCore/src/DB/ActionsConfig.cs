namespace DorraVex.Core.DB
{
	using System;

	#region Enum: ActionsConfig

	/// <summary>
	/// Options of the action collection execution.
	/// </summary>
	[Flags]
	public enum ActionsConfig
	{
		/// <summary>
		/// All actions are executed.
		/// </summary>
		Default = 0,

		/// <summary>
		/// Validation actions are not executed.
		/// </summary>
		SkipValidateAction = 1,

		/// <summary>
		/// Constraint actions are not executed.
		/// </summary>
		SkipConstraintAction = 2
	}

	#endregion

}
