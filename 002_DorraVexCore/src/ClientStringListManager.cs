/*
 * Builds and caches JavaScript that registers a resource manager's strings as an Ext.StringList
 * collection for one culture. GetStringList finds or creates a per-manager cache keyed by culture
 * and derives the list name and prefix from the manager name. It then calls InternalGetResource,
 * which climbs the culture's parent chain until a resource set exists and has BuildClientString
 * emit the script. Each culture visited on the way up is cached too. Instance lazily creates a
 * single shared manager backed by GeneralResourceStorageWrapper.
 */
namespace DorraVex.Core
{
    #region Imports

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Resources;
    using DorraVex.Common;

    #endregion

    /// <summary>
    /// Adapter that forwards to the static GeneralResourceStorage; Invalidate drops the storage's
    /// manager but leaves scripts already cached in ClientStringListManager untouched.
    /// </summary>
    internal class GeneralResourceStorageWrapper : IResourceStorage
    {
        
        #region Methods: Public

        public IResourceManager GetManager(string managerName) {
            return GeneralResourceStorage.GetManager(managerName);
        }

        public void Invalidate(string managerName) {
            GeneralResourceStorage.RemoveManager(managerName);
        }

        #endregion

    }

    #region Class: ClientStringListManager

    /// <summary>
    /// Provides methods to work with client string lists.
    /// </summary>
    public sealed class ClientStringListManager
    {
        /// <summary>
        /// Maps the namespace part of a manager name to the short prefix used in the Ext.StringList
        /// key; any other namespace makes the lookup in GetStringList throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> _namesMap = new Dictionary<string, string> {
                { "DorraVex.UI.WebControls", "WC" },
                { "DorraVex.WebApp", "WebApp" }
            };
        private readonly IResourceStorage _resourceStorage;
        private static ClientStringListManager _instance;
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Manager name to culture to finished script; each inner plain Dictionary is guarded by
        /// locking on itself in GetStringList.
        /// </summary>
        private readonly IDictionary<string, IDictionary<CultureInfo, string>> _managers =
            new ConcurrentDictionary<string, IDictionary<CultureInfo, string>>();

        #region Constructors: Private

        private ClientStringListManager(IResourceStorage resourceStorage) {
            _resourceStorage = resourceStorage;
        }

        #endregion

        #region Properties: Public

        /// <summary>
        /// Returns global instance.
        /// </summary>
        public static ClientStringListManager Instance {
            get {
                // The lock ensures concurrent first callers create and share a single instance.
                lock (_syncRoot) {
                    return _instance ?? (_instance = new ClientStringListManager(new GeneralResourceStorageWrapper()));
                }
            }
        }

        #endregion

        #region Methods: Private

        /// <summary>
        /// Runs under the lock on dictionary taken in GetStringList. Example: for de-DE with no
        /// resource set, it recurses to de and then to the invariant culture; the first culture
        /// with a set produces the script, and each visited culture stores it on the way back.
        /// </summary>
        private static string InternalGetResource(IDictionary<CultureInfo, string> dictionary, CultureInfo cultureInfo,
            IResourceManager resourceManager, string stringListPrefix, string stringListName) {
            string resourceString;
            if (dictionary.TryGetValue(cultureInfo, out resourceString)) {
                return resourceString;
            }
            ResourceSet resourceSet = resourceManager.GetResourceSet(cultureInfo, true, false);
            if (resourceSet == null) {
                // Invariant is the end of the parent chain, so a null set there means the list
                // exists for no culture.
                if (Equals(cultureInfo, CultureInfo.InvariantCulture)) {
                    throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "ClientStringListManager.Exception.ClientStringListNotFound"), stringListName);
                }
                resourceString = InternalGetResource(dictionary, cultureInfo.Parent, resourceManager, stringListPrefix, stringListName);
            } else {
                resourceString = BuildClientString(stringListPrefix, stringListName, resourceSet);
            }
            // Add cannot collide here, because this culture was missing at entry and the recursion
            // only adds parent cultures.
            dictionary.Add(cultureInfo, resourceString);
            return resourceString;
        }

        /// <summary>
        /// Example: prefix WebApp, list Foo, one entry A=x gives Ext.StringList['WebApp.Foo']=new
        /// Ext.util.MixedCollection(...); followed by
        /// Ext.StringList['WebApp.Foo'].add("A",{name:"A",value:"x"}); with two or more entries it
        /// emits addAll( with the objects comma-separated.
        /// </summary>
        private static string BuildClientString(string stringListPrefix, string stringListName, ResourceSet resourceSet)
        {
            using (var stringBuilder = new AdaptiveStringBuilder("CSLM.jsContent"))
            {
                stringBuilder.Append("Ext.StringList['", stringListPrefix, ".", stringListName, "']=", 
                                    "new Ext.util.MixedCollection(false,function(item){return item.id;});");
                var pairList = resourceSet.Cast<System.Collections.DictionaryEntry>().ToList();
                if (pairList.Count == 0)
                {
                    // An empty set yields only the collection constructor, with no add call.
                    return stringBuilder.ToString();
                }
                stringBuilder.Append("Ext.StringList['", stringListPrefix, ".", stringListName, "'].", 
                                     pairList.Count == 1 ? "add(" : "addAll(");
                // add takes the key and then the item, so {1} (key) comes first; addAll takes only
                // the items.
                var itemFormatString = pairList.Count == 1 ? "\"{1}\",{0}" : "{0}";    
                for (int i = 0; i < pairList.Count; i++)
                {
                    if (i > 0)
                    {
                        stringBuilder.Append(",");
                    }
                    System.Collections.DictionaryEntry kvp = pairList[i];
                    stringBuilder.Append(string.Format(itemFormatString, FormatOneEntry(kvp), kvp.Key));
                }
                stringBuilder.Append(");");
                return stringBuilder.ToString();
            }
        }

        private static string FormatOneEntry(System.Collections.DictionaryEntry entry) {
            // Doubled braces print literal braces, and only the value is escaped through
            // StringUtilities.FormatForJavaScript.
            return string.Format(CultureInfo.InvariantCulture, @"{{name:""{0}"",value:""{1}""}}", entry.Key, StringUtilities.FormatForJavaScript(entry.Value.ToString()));
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Returns the client string list script of the specified resource manager for the specified culture.
        /// </summary>
        /// <param name="managerName">Resource manager name.</param>
        /// <param name="cultureInfo">Culture information.</param>
        /// <returns>Client string list script.</returns>
        /// <exception cref="ArgumentNullException">If parameter <paramref name="managerName"/> or <paramref name="cultureInfo"/> is <b>null</b> then <see cref="ArgumentNullException"/> will be thrown.</exception>
        public string GetStringList(string managerName, CultureInfo cultureInfo) {
            if (managerName == null) {
                throw new ArgumentNullException("managerName");
            }
            if (cultureInfo == null) {
                throw new ArgumentNullException("cultureInfo");
            }
            IDictionary<CultureInfo, string> resourceStringList;
            // A lock-free lookup serves the common case; the lock and the second check stop two
            // threads from both adding the same name, which would make Add throw.
            if (!_managers.TryGetValue(managerName, out resourceStringList)) {
                lock (_managers) {
                    if (!_managers.TryGetValue(managerName, out resourceStringList)) {
                        resourceStringList = new Dictionary<CultureInfo, string>();
                        _managers.Add(managerName, resourceStringList);
                    }
                }
            }
            // Locking the per-manager dictionary serializes lookup, build and caching for one
            // manager while other managers proceed in parallel.
            lock (resourceStringList) {
                string str;
                if (resourceStringList.TryGetValue(cultureInfo, out str)) {
                    return str;
                }
                // The storage is queried only on a cache miss for this culture.
                IResourceManager manager = _resourceStorage.GetManager(managerName);
                // For a name such as "DorraVex.WebApp.Foo" the list name is "Foo" and the prefix
                // key is "DorraVex.WebApp", which maps to "WebApp".
                string stringListName = managerName.RightOfRightmostOf('.');
                string stringListPrefix =
                    _namesMap[managerName.Substring(0, managerName.LastIndexOf(stringListName) - 1)];
                return InternalGetResource(resourceStringList, cultureInfo, manager, stringListPrefix, stringListName);
            }
        }

        #endregion
    }

    #endregion
}
