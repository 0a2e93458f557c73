/*
 * Keeps a per-workspace cache of Sequence objects keyed by name, stored as one entry in an
 * ICacheStore, and falls back to the database when a name is missing. A lookup goes through
 * GetByName, then the cached dictionary, then GetFromDB, which caches a sequence only if it
 * exists. The creation paths first create the sequence in the database, then add it to the
 * dictionary and write the whole dictionary back to the store. GetByNameOrDefault and
 * CreateOrAlterSequence hold a per-name lock around the lookup and the creation, so the two steps
 * run together.
 */
namespace DorraVex.Core.DB
{
    #region Class: SequenceMap

    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using DorraVex.Core.Store;

    public class SequenceMap
    {
        #region Constants: Private

        private const string GroupName = "SequenceMap";

        private const string KeyName = "Sequences";

        #endregion

        #region Fields: Private

        private ICacheStore _cacheStore;

        private IDictionary<string, Sequence> _sequences;

        #endregion

        #region Constructors: Public

        public SequenceMap(UserConnection userConnection)
        {
            UserConnection = userConnection;
        }

        public SequenceMap(UserConnection userConnection, IDictionary<string, Sequence> sequences)
            : this(userConnection)
        {
            Sequences = sequences;
        }

        public SequenceMap(UserConnection userConnection, ICacheStore cacheStore)
            : this(userConnection)
        {
            CacheStore = cacheStore;
        }

        #endregion

        #region Properties: Protected

        protected UserConnection UserConnection
        {
            get;
            set;
        }

        protected ICacheStore CacheStore
        {
            get
            {
                // The store is created on first use from the workspace-level cache for this group,
                // unless one was passed to the constructor.
                return _cacheStore ?? (_cacheStore = Store.Cache[CacheLevel.Workspace].WithLocalCachingOnly(GroupName, false));
            }
            private set
            {
                _cacheStore = value;
            }
        }

        protected IDictionary<string, Sequence> Sequences
        {
            get
            {
                if (_sequences == null)
                {
                    // The cached value is used only if it is a ConcurrentDictionary. A missing
                    // entry or any other type leaves the field null, and a new empty dictionary is
                    // made below. That new dictionary reaches the store only when AddToStore runs.
                    _sequences = CacheStore[KeyName] as ConcurrentDictionary<string, Sequence>;
                }
                return _sequences ?? (_sequences = new ConcurrentDictionary<string, Sequence>());
            }
            private set
            {
                _sequences = value;
                // Setting the dictionary also publishes it to the store, so the constructor that
                // takes a dictionary overwrites the one already cached.
                CacheStore[KeyName] = _sequences;
            }
        }
        #endregion

        #region Methods: Private

        private void AddToStore(Sequence sequence)
        {
            // The indexer replaces an entry already present for the name.
            Sequences[sequence.Name] = sequence;
            // Writes the whole dictionary back under the single key, so the store holds the
            // current set after each addition.
            CacheStore[KeyName] = Sequences;
        }

        private Sequence AddInDb(string sequenceName)
        {
            var sequence = new Sequence(UserConnection, sequenceName);
            sequence.Create();
            return sequence;
        }

        private Sequence AddInDb(string sequenceName, int startWith, int incrementBy)
        {
            var sequence = new Sequence(UserConnection, sequenceName)
            {
                StartWith = startWith,
                IncrementBy = incrementBy
            };
            sequence.Create();
            return sequence;
        }

        private Sequence GetFromDB(string sequenceName)
        {
            var sequence = new Sequence(UserConnection, sequenceName);
            // A name that is absent from the database returns null and is not cached, so each
            // later lookup of that name queries the database again.
            if (!sequence.Exist())
            {
                return null;
            }
            AddToStore(sequence);
            return sequence;
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Get sequence
        /// </summary>
        public Sequence GetByName(string sequenceName)
        {
            if (Sequences.TryGetValue(sequenceName, out Sequence sequence))
            {
                return sequence;
            }
            return GetFromDB(sequenceName);
        }

        public Sequence CreateDefault(string sequenceName)
        {
            var sequence = AddInDb(sequenceName);
            AddToStore(sequence);
            return sequence;
        }

        public Sequence GetByNameOrDefault(string sequenceName)
        {
            Sequence sequence;
            // Locks on the interned string, so callers passing equal names are serialized.
            lock (string.Intern(sequenceName))
            {
                sequence = GetByName(sequenceName) ?? CreateDefault(sequenceName);
            }
            return sequence;
        }

        public void CreateOrAlterSequence(string sequenceName, int startWith, int incrementBy = 1)
        {
            lock (string.Intern(sequenceName))
            {
                Sequence sequence = GetByName(sequenceName);
                if (sequence is null)
                {
                    // Create adds to the cache, replacing any entry already cached for this name.
                    Create(sequenceName, startWith, incrementBy);
                }
                else
                {
                    // No AddToStore call follows, so the dictionary keeps the same Sequence object
                    // that was found.
                    sequence.ReCreate(startWith, incrementBy);
                }
            }
        }

        public void Create(string sequenceName, int startWith, int incrementBy)
        {
            var sequence = AddInDb(sequenceName, startWith, incrementBy);
            AddToStore(sequence);
        }

        public void Create(Sequence sequence)
        {
            // Creates the given sequence in the database, then caches it under its Name, replacing
            // any entry with that name.
            sequence.Create();
            AddToStore(sequence);
        }

        /// <summary>
        /// Сбрасывает сохранённые кэшированные данные последовательностей.
        /// </summary>
        public void ClearCache()
        {
            // Clears the store entry first, then empties the local dictionary. The field stays
            // set, so later reads on this instance keep using the same, now empty, dictionary.
            CacheStore[KeyName] = null;
            Sequences.Clear();
        }

        #endregion

    }

    #endregion

}
