/*
 * Collects a schema's parameter values through a getter the caller supplies, and exposes them
 * read-only by string key.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;

	interface IProcessParameterValueReceiver
	{
		IReadOnlyDictionary<string, object> ReceivedValues
		{
			get;
		}

		void Receive(BaseProcessSchema schema, Func<ProcessSchemaParameter, object> valueGetterFunction);
	}
}
