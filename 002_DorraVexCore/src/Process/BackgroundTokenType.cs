/*
 * Background token kinds; Iteration is zero and so the default.
 */
namespace DorraVex.Core.Process
{
	internal enum BackgroundTokenType
	{
		Iteration,
		Start,
	}
}
