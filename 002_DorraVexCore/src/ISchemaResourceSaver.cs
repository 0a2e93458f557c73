/*
 * Declares saving a schema resource as bytes per package, schema, culture and manager, and
 * deleting resources.
 */
namespace DorraVex.Core
{
	internal interface ISchemaResourceSaver
	{
		void SaveResource(string packageName, string schemaName, string cultureName, string managerName, byte[] resource);

		void DeleteResources(string managerName, string schemaName, string packageName);
	}
}
