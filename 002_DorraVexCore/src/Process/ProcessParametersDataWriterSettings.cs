/*
 * Extends data writer settings with a ForceWrite flag for process parameter data.
 */
namespace DorraVex.Core.Process
{
    using DorraVex.Common;

    public class ProcessParametersDataWriterSettings : DataWriterSettings
    {
        public bool ForceWrite { get; set; }
    }
}
