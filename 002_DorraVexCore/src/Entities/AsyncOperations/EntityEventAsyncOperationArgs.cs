/*
 * Captures an entity's id, schema name and current and previous column values as immutable
 * snapshots for asynchronous event handling.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DorraVex.Core.Configuration;

namespace DorraVex.Core.Entities.AsyncOperations {
	public class EntityEventAsyncOperationArgs
	{
		public EntityEventAsyncOperationArgs(Entity entity, EventArgs eventArgs) {
			EntityId = entity.GetTypedColumnValue<Guid>("Id");
			EntitySchemaName = entity.SchemaName;
			// After an event on a stored entity only the modified columns are kept; any other
			// case, including a new entity, takes all loaded columns.
			if (eventArgs is EntityAfterEventArgs entityAfterEventArgs && entity.StoringState != StoringObjectState.New) {
				EntityColumnValues = CreateActualValuesDictionary(entityAfterEventArgs.ModifiedColumnValues);
				OldEntityColumnValues = CreateOldValuesDictionary(entityAfterEventArgs.ModifiedColumnValues);
			} else {
				var loadedEntityColumnValues = entity.ColumnValues.Where(e => e.IsLoaded).ToList();
				EntityColumnValues = CreateActualValuesDictionary(loadedEntityColumnValues);
				// A new entity has no prior values, so its old-values map stays empty.
				OldEntityColumnValues = entity.StoringState != StoringObjectState.New ?
					CreateOldValuesDictionary(loadedEntityColumnValues) : ImmutableDictionary<string, object>.Empty;
			}
		}

		public Guid EntityId { get; }

		public string EntitySchemaName  { get;  }
		public ImmutableDictionary<string, object> EntityColumnValues { get; }

		public ImmutableDictionary<string, object> OldEntityColumnValues { get; }

		private ImmutableDictionary<string, object> CreateDictionary(IEnumerable<EntityColumnValue> source,
				Func<EntityColumnValue, object> elementPredicate) {
			// A null source yields an empty map; a repeated column name would make ToDictionary
			// throw.
			if (source != default) {
				return source.ToDictionary(e => e.Name, elementPredicate).ToImmutableDictionary();
			} else {
				return ImmutableDictionary<string, object>.Empty;
			}
		}

		private ImmutableDictionary<string, object> CreateActualValuesDictionary(IEnumerable<EntityColumnValue> source) {
			return CreateDictionary(source, k => k.Value);
		}

		private ImmutableDictionary<string, object> CreateOldValuesDictionary(IEnumerable<EntityColumnValue> source) {
			return CreateDictionary(source, k => k.OldValue);
		}

	}
}
