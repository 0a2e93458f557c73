/*
 * Turns a SelectQuery into an EntitySchemaQuery, runs it, and maps each returned entity to a
 * dictionary keyed by the requested column paths. The sync and async reads share the build and
 * mapping steps. The Ssp variants swap the connection's security engine for an SSPSecurityEngine
 * while the read runs and put the previous engine back when the returned context is disposed.
 */
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.DB;
using DorraVex.Core.Entities;
using DorraVex.Nui.ServiceModel.DataContract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorraVex.Nui.ServiceModel.Extensions
{

	#region Class: SelectQueryExtensions

	/// <summary>
	/// Runs a <see cref="SelectQuery"/> as an <see cref="EntitySchemaQuery"/>.
	/// </summary>
	public static class SelectQueryExtensions
	{

		#region Methods: Private

		private static EntitySchemaQuery CreateEntitySchemaQuery(SelectQuery selectQuery, UserConnection userConnection,
				out List<EntitySchemaQueryColumn> queryColumns) {
			var entitySchemaQuery = new EntitySchemaQuery(userConnection.EntitySchemaManager, selectQuery.RootSchemaName);
			queryColumns = new List<EntitySchemaQueryColumn>();
			if (selectQuery.Columns != null) {
				foreach (string columnPath in selectQuery.Columns) {
					// The added query columns are kept in request order so values can be mapped
					// back to their paths.
					queryColumns.Add(entitySchemaQuery.AddColumn(columnPath));
				}
			}
			if (selectQuery.Filters != null) {
				foreach (KeyValuePair<string, object> filter in selectQuery.Filters) {
					// A null value becomes an is-null filter rather than an equality with a null
					// parameter.
					entitySchemaQuery.Filters.Add(filter.Value == null
						? entitySchemaQuery.CreateIsNullFilter(filter.Key)
						: entitySchemaQuery.CreateFilterWithParameters(FilterComparisonType.Equal, filter.Key, filter.Value));
				}
			}
			// Zero or a negative count leaves the query's own row count, so all rows are read.
			if (selectQuery.RowCount > 0) {
				entitySchemaQuery.RowCount = selectQuery.RowCount;
			}
			return entitySchemaQuery;
		}

		private static SelectQueryResponse CreateResponse(EntitySchemaQuery entitySchemaQuery,
				List<EntitySchemaQueryColumn> queryColumns, EntityCollection entities) {
			EntitySchemaColumnCollection schemaColumns = entitySchemaQuery.GetSchema().Columns;
			var rows = new List<Dictionary<string, object>>();
			foreach (Entity entity in entities) {
				var row = new Dictionary<string, object>();
				foreach (EntitySchemaQueryColumn queryColumn in queryColumns) {
					// The value is read through the schema column found by the query column's
					// Name, but stored under its Path, e.g. path "Account.Name" is the key for
					// that value.
					row[queryColumn.Path] = entity.GetColumnValue(schemaColumns.GetByName(queryColumn.Name));
				}
				rows.Add(row);
			}
			return new SelectQueryResponse {
				Rows = rows
			};
		}

		/// <summary>
		/// Puts the connection under the portal security engine until disposed; a connection of a
		/// portal user already has it.
		/// </summary>
		private static IDisposable CreateSspSecurityContext(UserConnection userConnection) {
			DBSecurityEngine securityEngine = userConnection.DBSecurityEngine;
			// A connection already under the portal engine keeps it, and the empty disposable
			// restores nothing.
			if (securityEngine is SSPSecurityEngine) {
				return Disposable.Empty;
			}
			var sspSecurityEngine = new SSPSecurityEngine();
			// The new engine is initialized with the connection and the current user before it is
			// assigned.
			sspSecurityEngine.Initialize(userConnection);
			sspSecurityEngine.SetCurrentUserInfo(userConnection.CurrentUser);
			userConnection.DBSecurityEngine = sspSecurityEngine;
			// Disposing restores the engine that was on the connection before the swap.
			return new Disposable(() => userConnection.DBSecurityEngine = securityEngine);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Reads the records under the rights of the connection's user.
		/// </summary>
		public static SelectQueryResponse ExecuteSelectQuery(this SelectQuery selectQuery, UserConnection userConnection) {
			EntitySchemaQuery entitySchemaQuery = CreateEntitySchemaQuery(selectQuery, userConnection,
				out List<EntitySchemaQueryColumn> queryColumns);
			EntityCollection entities = entitySchemaQuery.GetEntityCollection(userConnection);
			return CreateResponse(entitySchemaQuery, queryColumns, entities);
		}

		/// <summary>
		/// Reads the records asynchronously under the rights of the connection's user.
		/// </summary>
		public static async Task<SelectQueryResponse> ExecuteSelectQueryAsync(this SelectQuery selectQuery,
				UserConnection userConnection) {
			EntitySchemaQuery entitySchemaQuery = CreateEntitySchemaQuery(selectQuery, userConnection,
				out List<EntitySchemaQueryColumn> queryColumns);
			// ConfigureAwait(false) lets the continuation run without the captured context;
			// CreateResponse only reads the collection.
			EntityCollection entities = await entitySchemaQuery.GetEntityCollectionAsync(userConnection)
				.ConfigureAwait(false);
			return CreateResponse(entitySchemaQuery, queryColumns, entities);
		}

		/// <summary>
		/// Reads the records under the portal user rights of <see cref="SSPSecurityEngine"/>.
		/// </summary>
		public static SelectQueryResponse ExecuteSspSelectQuery(this SelectQuery selectQuery, UserConnection userConnection) {
			using (CreateSspSecurityContext(userConnection)) {
				return selectQuery.ExecuteSelectQuery(userConnection);
			}
		}

		/// <summary>
		/// Reads the records asynchronously under the portal user rights of <see cref="SSPSecurityEngine"/>.
		/// </summary>
		public static async Task<SelectQueryResponse> ExecuteSspSelectQueryAsync(this SelectQuery selectQuery,
				UserConnection userConnection) {
			using (CreateSspSecurityContext(userConnection)) {
				// The await stays inside the using so the previous engine comes back only after
				// the async read ends; returning the task unawaited would restore it while the
				// read still runs.
				return await selectQuery.ExecuteSelectQueryAsync(userConnection).ConfigureAwait(false);
			}
		}

		#endregion

	}

	#endregion

}
