/*
 * Token kinds marking start, end or error of a flow iteration.
 */
namespace DorraVex.Core.Process
{
	internal enum FlowIterationTokenType
	{
		Start,
		End,
		Error
	}
}
