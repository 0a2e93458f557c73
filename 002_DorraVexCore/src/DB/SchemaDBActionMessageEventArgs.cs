/*
 * Event data that carries a schema name and a message, both fixed at construction.
 */
using System;

namespace DorraVex.Core.DB
{
	public class SchemaDBActionMessageEventArgs : EventArgs
	{
		public SchemaDBActionMessageEventArgs(string schemaName, string message) {
			SchemaName = schemaName;
			Message = message;
		}

		public string SchemaName { get; private set; }

		public string Message { get; private set; }
	}
}
