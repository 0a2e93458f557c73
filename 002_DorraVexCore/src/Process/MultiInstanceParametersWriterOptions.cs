/*
 * Parameter writer options extended with the resolved multi-instance parameters; the copying
 * constructor passes existing options to the base.
 */
namespace DorraVex.Core.Process
{
	internal class MultiInstanceParametersWriterOptions : ParametersWriterOptions
	{
		internal MultiInstanceParametersWriterOptions()
		{ }

		internal MultiInstanceParametersWriterOptions(ParametersWriterOptions options) : base(options)
		{ }

		internal MultiInstanceParameters ParametersInfo { get; set; }
	}
}
