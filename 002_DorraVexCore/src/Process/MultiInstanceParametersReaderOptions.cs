/*
 * Adds the input collection parameter and an iteration number to parameter reader options.
 */
namespace DorraVex.Core.Process
{
	internal class MultiInstanceParametersReaderOptions : ParametersReaderOptions
	{
		public ProcessSchemaParameter InputCollectionParameter { get; set; }

		public int IterationNumber { get; set; }
	}
}
