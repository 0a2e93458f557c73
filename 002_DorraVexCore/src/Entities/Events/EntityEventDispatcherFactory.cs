/*
 * Picks the event dispatcher for an entity schema.
 */
using DorraVex.Common;
using DorraVex.Core.Factories;

namespace DorraVex.Core.Entities.Events {
	internal static class EntityEventDispatcherFactory {

		public static EntityEventDispatcher GetDispatcherInstance(EntitySchema schema) {
			ValidateUtilities.CheckArgumentNull(schema, nameof(schema));
			EntityEventDispatcher dispather;
			// These names must match the dispatcher constructor parameters loader and
			// entitySchemaName.
			var loaderArgument = new ConstructorArgument("loader", EntityEventListenersLoader.Instance);
			var entitySchemaNameArgument = new ConstructorArgument("entitySchemaName", schema.Name);
			// The real dispatcher is used only when listeners are enabled and the schema is
			// runtime and not core; otherwise the empty dispatcher gets the same arguments.
			if (GlobalAppSettings.UseEntityEventListeners && !schema.IsCoreSchema  && schema.IsRuntimeSchema) {
				dispather = ClassFactory.Get<EntityEventDispatcher>(loaderArgument, entitySchemaNameArgument);
			} else {
				dispather = ClassFactory.Get<EmptyEntityEventDispatcher>(loaderArgument, entitySchemaNameArgument);
			}
			return dispather;
			
		}
	}
}
