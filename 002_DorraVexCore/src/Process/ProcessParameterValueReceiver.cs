/*
 * Reads the values of a fixed list of named parameters from a process schema through a supplied
 * getter, keyed by parameter name.
 */
namespace DorraVex.Core.Process
{

	using System;
	using System.Collections.Generic;
	using System.Linq;

	internal class ProcessParameterValueReceiver : IProcessParameterValueReceiver
	{

		private readonly string[] _parameterNames;

		private Dictionary<string, object> _receivedValues;

		public IReadOnlyDictionary<string, object> ReceivedValues => _receivedValues;

		public ProcessParameterValueReceiver(params string[] parameterNames) {
			_parameterNames = parameterNames;
			_receivedValues = new Dictionary<string, object>();
		}

		public void Receive(BaseProcessSchema schema, Func<ProcessSchemaParameter, object> valueGetterFunction) {
			var schemaParameters = (
				from name in _parameterNames
				select schema.Parameters.GetByName(name)
			).ToList();
			// Each call replaces the whole dictionary. A duplicate name in the list throws from
			// ToDictionary.
			_receivedValues = schemaParameters.ToDictionary(parameter => parameter.Name, valueGetterFunction);
		}

	}

}
