/*
 * Declares a manager that returns a schema's source as a Stream for a connection.
 */
namespace DorraVex.Core
{
	using System;
	using System.IO;

	public interface ISourceCodeSchemaManager
	{

		Stream GetSchemaSource(Guid schemaUId, UserConnection userConnection);
	}
}
