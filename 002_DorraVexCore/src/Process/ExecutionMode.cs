/*
 * Execution modes; CompileOnly is an alias with the same value as Compile.
 */
namespace DorraVex.Core.Process
{
	public enum ExecutionMode
	{
		Compile,
		Interpretable,
		CompileInterpretable,
		CompileOnly = Compile
	}
}
