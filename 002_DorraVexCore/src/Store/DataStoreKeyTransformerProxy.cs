namespace DorraVex.Core.Store {
	using DorraVex.Common;

	using System.Collections.Generic;

	/// <summary>
	/// Proxy that adds key prefix to the inner store key.
	/// </summary>
	public class DataStoreKeyTransformerProxy : IDataStoreProxy
	{
		#region Constructors: Public

		/// <summary>
		/// Constructor.
		/// </summary>
		public DataStoreKeyTransformerProxy(string keyPrefix)
		{
			// An empty prefix is refused; otherwise Keys would expose every key of the inner store
			// unchanged.
			if (string.IsNullOrEmpty(keyPrefix))
			{
				throw new ArgumentNullOrEmptyException(nameof(keyPrefix));
			}
			KeyPrefix = keyPrefix;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Inner data access store for key tranformation.
		/// </summary>
		public IDataStore DataStore { get; set; }

		/// <summary>
		/// Prefix for the key transformation.
		/// </summary>
		public string KeyPrefix { get; private set; }

		#endregion

		#region Properties: Public

		public object this[string key]
		{
			get
			{
				// DataStore must be set before any access, or this throws NullReferenceException.
				key = TransformKey(key);
				return DataStore[key];
			}
			set
			{
				key = TransformKey(key);
				DataStore[key] = value;
			}
		}

		/// <summary>
		/// Returns collection of enabled keys.
		/// </summary>
		public IEnumerable<string> Keys
		{
			get
			{
				foreach(var key in DataStore.Keys)
				{
					// Inner keys without the prefix belong to other users of the store and are
					// skipped; StartsWith here uses culture-sensitive comparison.
					if (key.StartsWith(KeyPrefix))
					{
						yield return key.Substring(KeyPrefix.Length);
					}
				}
			}
		}

		#endregion

		#region Methods: Protected

		protected virtual string TransformKey(string key)
		{
			return KeyPrefix + key;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Removes value by the key.
		/// </summary>
		public void Remove(string key)
		{
			key = TransformKey(key);
			DataStore.Remove(key);
		}

		public virtual void Initialize(IDictionary<string, string> parameters)
		{
		}

		#endregion
	}
}
