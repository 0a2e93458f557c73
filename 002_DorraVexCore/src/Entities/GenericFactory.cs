/*
 * Creates generic query and enumerable objects for types known only at run time, through
 * MakeGenericType and Activator. Constructor arguments are matched by position, so their order
 * must follow the constructors of EntityQuery<T> and EntityEnumerable<T>. CreateEntity builds an
 * entity through its UserConnection constructor and fills its default column values.
 */
namespace DorraVex.Core.Entities
{

	using System;
	using System.Collections;
	using System.Linq;
	using System.Linq.Expressions;

	#region Class: GenericFactory

	public static class GenericFactory
	{

		#region Methods: Public

		public static IQueryable CreateEntityQuery(UserConnection userConnection, System.Type rootSchemaType) {
			return (IQueryable)Activator.CreateInstance(typeof(EntityQuery<>).MakeGenericType(rootSchemaType), userConnection);
		}

		public static IQueryable CreateEntityQuery(UserConnection userConnection, System.Type rootSchemaType,
				IQueryProvider provider, Expression expression) {
			// The constructor expects an EntityQueryProvider, and Activator matches by the runtime
			// argument types, so a provider of another type leads to a MissingMethodException.
			return (IQueryable)Activator.CreateInstance(typeof(EntityQuery<>).MakeGenericType(rootSchemaType),
				new object[] { userConnection, provider, expression });
		}

		public static IEnumerable CreateEntityEnumerable(System.Type rootSchemaType, EntityCollection entities,
				Delegate projector) {
			return (IEnumerable)Activator.CreateInstance(typeof(EntityEnumerable<>).MakeGenericType(rootSchemaType),
				new object[] { entities, projector });
		}

		public static Entity CreateEntity(UserConnection userConnection, Type entityType) {
			var result = (Entity)Activator.CreateInstance(entityType, userConnection);
			// Defaults are set right after construction, so a later Load from a reader overwrites
			// them with stored values.
			result.SetDefColumnValues();
			return result;
		}

		#endregion

	}

	#endregion

}
