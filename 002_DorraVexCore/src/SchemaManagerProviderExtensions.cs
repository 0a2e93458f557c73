/*
 * Fetches the manager named EntitySchemaManager from a provider and casts it to
 * EntitySchemaManager.
 */
namespace DorraVex.Core
{
	using DorraVex.Core.Entities;

	internal static class SchemaManagerProviderExtensions
	{
		public static EntitySchemaManager GetEntitySchemaManager(this ISchemaManagerProvider source) {
			return (EntitySchemaManager) source.GetManager("EntitySchemaManager");
		}
	}
}
