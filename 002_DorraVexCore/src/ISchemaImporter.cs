/*
 * Declares a schema importer that imports data into a package and exports a schema as a string.
 */
using System;

namespace DorraVex.Core
{
	internal interface ISchemaImporter
	{
		string ImportSchema(string schemaData, Guid packageUId);
		string ExportSchema(Guid schemaId);
	}
}
