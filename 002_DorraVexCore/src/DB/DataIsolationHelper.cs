/*
 * Works out which entity schemas fall under data isolation, keeps that set of names in the
 * application cache, and uses it to filter queries and to register records in SysIsolatedRecord.
 * The set is the names of schemas linked to modules through SysModuleEntity, joined with the
 * schemas named by SysDetail rows, minus the names this instance was given as permitted to read.
 * Lookups read the cache first and only fall back to a locked database load on a miss. Clearing
 * the cache key makes the next lookup rebuild the set.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Store;

	internal class DataIsolationHelper : IDataIsolationHelper
	{

		internal const string IsolatedEntityNamesAppCacheKey = "DataIsolationHelper_IsolatedEntityNames";

		private readonly object _isolatedEntityNamesLoadLock = new object();
		private readonly IList<string> _permittedToReadEntitySchemas;

		public DataIsolationHelper(IEnumerable<string> permittedToReadEntitySchemas = null)
		{
			// A null argument becomes an empty list, so the later Except never has to handle null.
			_permittedToReadEntitySchemas = permittedToReadEntitySchemas != null
				? permittedToReadEntitySchemas.ToList()
				: new List<string>();
		}

		private HashSet<string> GetIsolatedEntityNames(UserConnection userConnection)
		{
			ICacheStore store = userConnection.ApplicationCache
				.WithLocalCaching();
			// On a cache hit this returns without taking the lock; only a miss pays for the locked
			// load.
			return store.GetValue<HashSet<string>>(IsolatedEntityNamesAppCacheKey) ?? LoadIsolatedEntityNames(userConnection);
		}

		private HashSet<string> LoadIsolatedEntityNamesFromDatabase(UserConnection userConnection)
		{
			var isolatedEntities = new HashSet<string>();
			var schemaWithModuleQuery = new Select(userConnection)
				.Column("ss", "Name")
				.From("SysModuleEntity").As("sme")
				.InnerJoin("SysSchema").As("ss")
				.On("sme", "SysEntitySchemaUId").IsEqual("ss", "UId")
				.InnerJoin("SysModule").As("sm")
				.On("sm", "SysModuleEntityId").IsEqual("sme", "Id") as Select;
			var detailsQuery = new Select(userConnection)
				.Column("Name")
				.From("SysDetail").As("sd")
				.InnerJoin("SysSchema").As("ss")
				.On("sd", "EntitySchemaUId").IsEqual("ss", "UId") as Select;
			// Union merges the module and detail name lists; the HashSet then drops any names that
			// repeat.
			var unionQuery = schemaWithModuleQuery.Union(detailsQuery) as Select;
			unionQuery.ExecuteReader(reader => isolatedEntities.Add(reader.GetColumnValue<string>("Name")));
			// For example, if the query yields Contact and Account and Account is permitted, only
			// Contact is returned; the match is by default string equality, which is
			// case-sensitive.
			return isolatedEntities
				.Except(_permittedToReadEntitySchemas)
				.ToHashSet();
		}

		protected virtual HashSet<string> LoadIsolatedEntityNames(UserConnection userConnection)
		{
			lock (_isolatedEntityNamesLoadLock)
			{
				ICacheStore store = userConnection.ApplicationCache
					.WithLocalCaching();
				// The cache is checked again inside the lock so that a thread which waited does
				// not reload a set another thread has just stored.
				HashSet<string> isolatedEntityNames = store.GetValue<HashSet<string>>(IsolatedEntityNamesAppCacheKey);
				if (isolatedEntityNames != null)
				{
					return isolatedEntityNames;
				}
				isolatedEntityNames = LoadIsolatedEntityNamesFromDatabase(userConnection);
				store[IsolatedEntityNamesAppCacheKey] = isolatedEntityNames;
				return isolatedEntityNames;
			}
		}

		/// <summary>
		/// Returns null when isolation is off or the root schema is not isolated, so callers must
		/// treat null as meaning no filter; otherwise it returns an EXISTS condition that keeps
		/// only rows whose primary column appears as a RecordId in SysIsolatedRecord.
		/// </summary>
		public QueryCondition CreateRootSchemaIsolationCondition(UserConnection userConnection, string rootSchemaName,
			string rootSchemaSourceAlias, string primaryColumnName)
		{
			if (!userConnection.IsDataIsolationEnabled)
			{
				return null;
			}
			HashSet<string> isolatedEntityNames = GetIsolatedEntityNames(userConnection);
			bool rootSchemaIsIsolated = isolatedEntityNames.Contains(rootSchemaName);
			if (!rootSchemaIsIsolated)
			{
				return null;
			}
			var isolationCondition = new QueryCondition();
			// The subselect returns a constant null column because EXISTS only checks whether a
			// row exists.
			var subSelect = new Select(userConnection)
				.Column(Column.Const(null))
				.From("SysIsolatedRecord")
				.Where("SysIsolatedRecord", "RecordId")
					.IsEqual(rootSchemaSourceAlias, primaryColumnName) as Select;
			HintsHelper.SpecifyNoLockHints(subSelect, true);
			isolationCondition.Exists(subSelect);
			return isolationCondition;
		}

		[Obsolete("[7.15.0] Use RegisterIsolatedSchemaRecord")]
		public void RegisterNonIsolatedRecord(UserConnection userConnection, string schemaName, Guid recordId)
		{
			RegisterIsolatedSchemaRecord(userConnection, schemaName, recordId);
		}

		public void RegisterIsolatedSchemaRecord(UserConnection userConnection, string schemaName, Guid recordId)
		{
			HashSet<string> isolatedEntityNames = GetIsolatedEntityNames(userConnection);

			// Schemas outside the isolated set get no SysIsolatedRecord row.
			if (!isolatedEntityNames.Contains(schemaName))
			{
				return;
			}
			QueryColumnExpression currentModuleContactId = Column.Parameter(userConnection.CurrentUser.ContactId);
			// recordId is written both as the row's Id and as its RecordId.
			var insert = new Insert(userConnection)
				.Into("SysIsolatedRecord")
					.Set("Id", Column.Parameter(recordId))
					.Set("CreatedOn", Column.Parameter(DateTime.UtcNow))
					.Set("CreatedById", currentModuleContactId)
					.Set("ModifiedOn", Column.Parameter(DateTime.UtcNow))
					.Set("ModifiedById", currentModuleContactId)
					.Set("EntitySchemaName", Column.Parameter(schemaName))
					.Set("RecordId", Column.Parameter(recordId));
			// ExternalAccessId is only set when the connection carries a non-empty value.
			if (GuidUtilities.IsNotEmpty(userConnection.ExternalAccessId))
			{
				insert.Set("ExternalAccessId", Column.Parameter(userConnection.ExternalAccessId));
			}
			insert.Execute();
		}

		/// <summary>
		/// The next lookup after this call reloads the set from the database.
		/// </summary>
		public void ClearIsolatedEntitiesCache(UserConnection userConnection)
		{
			userConnection.ApplicationCache
				.WithLocalCaching()
				.Remove(IsolatedEntityNamesAppCacheKey);
		}

	}

}
