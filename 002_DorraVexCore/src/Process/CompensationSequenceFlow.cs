/*
 * A sequence flow subtype that passes "CF" to its base constructor.
 */
namespace DorraVex.Core.Process
{
	class CompensationSequenceFlow : SequenceFlow
	{
		public CompensationSequenceFlow()
				: base("CF")
		{
		}
	}
}
