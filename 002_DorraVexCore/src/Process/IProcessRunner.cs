/*
 * Runs a process from a schema manager item with start options through Run or RunSync, getting the
 * Process back; a schema can also be run synchronously with parameter values.
 */
namespace DorraVex.Core.Process
{
    using System.Collections.Generic;
    using DorraVex.Core.Process;

    interface IProcessRunner
    {
        Process Run(IBaseProcessSchemaManagerItem schemaManagerItem, StartSignalOptions startOptions);

        Process RunSync(IBaseProcessSchemaManagerItem schemaManagerItem, StartSignalOptions startOptions);

        void RunSync(ProcessSchema processSchema, Dictionary<string, object> parameterValues);
    }
}
