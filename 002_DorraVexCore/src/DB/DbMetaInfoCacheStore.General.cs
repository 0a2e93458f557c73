/*
 * Base class for metadata caches. It tracks whether the cache has been filled and leaves the
 * actual storage to subclasses through three abstract hooks. Initialize first clears the cache,
 * then calls the subclass fill hook for either names or UIds, and only then marks the cache as
 * initialized. Subclasses reach the database through the lazily created UserConnection, DBEngine
 * and QueryExecutor.
 */
namespace DorraVex.Core.DB
{
    using System.Collections.Generic;
    using DorraVex.Core;
    using DorraVex.Core.DI;

    #region Class: DbMetaInfoCacheStore

    /// <summary>
    /// Кэш метаданных базы данных.
    /// </summary>
    internal abstract class DbMetaInfoCacheStore : IDbMetaInfoCacheStore
    {
        #region Fields: Private

        private DBEngine _dbEngine;

        private UserConnection _userConnection;
        
        private IQueryExecutor _queryExecutor;

        private bool _isInitialized;

        #endregion

        #region Properties: Protected

        protected abstract void ClearCache();

        protected abstract void InitializeCacheByTableNames(IEnumerable<string> schemaNames);

        protected abstract void InitializeCacheByTableUIds(IEnumerable<System.Guid> schemaUIds);

        /// <summary>
        /// Cached on first read from the UserConnection current at that moment; assigning
        /// UserConnection later does not replace an engine that is already cached.
        /// </summary>
        protected DBEngine DBEngine => _dbEngine ?? (_dbEngine = UserConnection.DBEngine);

        #endregion

        #region Properties: Internal

        internal UserConnection UserConnection {
			// When no connection has been assigned, the system user connection is resolved from
			// the container and kept.
			get { return _userConnection ?? (_userConnection = CoreApiContainer.Resolve<SystemUserConnection>()); } 
			set { _userConnection = value; }
		}

        internal IQueryExecutor QueryExecutor {
            // Built over UserConnection on first use; the setter lets a different executor be
            // supplied before that happens.
            get { return _queryExecutor ?? (_queryExecutor = new QueryExecutor(UserConnection)); }
            set { _queryExecutor = value; }
        }

        #endregion

        #region Properties: Public

        public bool IsInitialized => _isInitialized;

        #endregion

        #region Methods: Public

        /// <summary>
        /// Очистка кэша метаинформации.
        /// </summary>
        public virtual void Clear()
        {
            ClearCache();
            _isInitialized = false;
        }

        /// <summary>
        /// Инициализация кэша метаинформации.
        /// </summary>
        /// <param name="schemaNames">Имена таблиц.</param>
        public virtual void Initialize(IEnumerable<string> schemaNames)
        {
            Clear();
            InitializeCacheByTableNames(schemaNames);
            // Set only after the fill returns, so if the subclass hook throws, the cache stays
            // cleared and IsInitialized stays false.
            _isInitialized = true;
        }

        /// <summary>
        /// Инициализация кэша метаинформации.
        /// </summary>
        /// <param name="schemaUIds">Коллекция идентификаторов схем объектов.</param>
        public virtual void Initialize(IEnumerable<System.Guid> schemaUIds)
        {
            Clear();
            InitializeCacheByTableUIds(schemaUIds);
            _isInitialized = true;
        }

        #endregion
    }

    #endregion
}
