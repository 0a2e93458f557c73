/*
 * Holds the client store adapter entries of a configuration section, read from
 * "clientStoreAdapter" elements and keyed by each entry's LevelName; both indexers cast stored
 * elements back to ClientStoreAdaptersSectionElement.
 */
using System.Configuration;

namespace DorraVex.Core.Store
{
    public class ClientStoreAdaptersSectionCollection : ConfigurationElementCollection
    {

        protected override string ElementName
        {
            get { return "clientStoreAdapter"; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        public new ClientStoreAdaptersSectionElement this[string name]
        {
            get { return (ClientStoreAdaptersSectionElement)BaseGet(name); }
            set
            {
                // Any element under this key is removed first, then the value is added under its
                // own LevelName, which need not equal name.
                if (BaseGet(name) != null)
                {
                    BaseRemove(BaseGet(name));
                }
                BaseAdd(value);
            }
        }


        public new ClientStoreAdaptersSectionElement this[int index]
        {
            get { return (ClientStoreAdaptersSectionElement)BaseGet(index); }
            set
            {
                // The old entry is removed before inserting, so the new one takes the same
                // position.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ClientStoreAdaptersSectionElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The LevelName is the key, so lookups by name match it.
            return (element as ClientStoreAdaptersSectionElement).LevelName;
        }

    }
}
