/*
 * Enumerates the sources of a parameter value. ConstValue and Const are distinct members with
 * different values.
 */
namespace DorraVex.Core.Process
{


	#region Enum: ProcessSchemaParameterValueSource

	/// <summary>
	/// Parameter value source.
	/// </summary>
	public enum ProcessSchemaParameterValueSource
	{
		None,
		ConstValue,
		Mapping,
		Script,
		SystemValue,
		SystemSetting,
		EntityMapping,
		SamplingEntityMapping,
		Const,
		Value,
		/// <summary>
		/// These are aliases: Constant shares the value of Const, and Empty and Default share the
		/// value of None, so they compare equal to them.
		/// </summary>
		Constant = Const,
		Empty = None,
		Default = None
	}

	#endregion
}
