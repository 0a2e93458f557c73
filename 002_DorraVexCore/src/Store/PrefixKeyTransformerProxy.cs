/*
 * Cache proxy that prepends a prefix to every key before it reaches the wrapped store. The prefix
 * comes from the constructor or from the "prefix" parameter.
 */
using System;
using System.Collections.Generic;

namespace DorraVex.Core.Store
{
	#region Class: PrefixKeyTransformerProxy

	public class PrefixKeyTransformerProxy : KeyTransformerProxy
	{
		#region Fields: Private

		private string _prefix;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// With this constructor the prefix stays null until Initialize sets it; a null prefix
		/// leaves keys unchanged.
		/// </summary>
		public PrefixKeyTransformerProxy() {
		}

		public PrefixKeyTransformerProxy(string prefix, ICacheStore store) {
			_prefix = prefix;
			CacheStore = store;
		}

		#endregion

		#region Methods: Protected

		protected override string TransformKey(string key) {
			// For example, prefix "tenant1:" and key "x" give "tenant1:x".
			return _prefix + key;
		}

		#endregion

		#region Methods: Public

		public override void Initialize(IDictionary<string, string> parameters) {
			base.Initialize(parameters);
			string prefix;
			parameters.TryGetValue("prefix", out prefix);
			// A missing, empty or whitespace-only parameter keeps the current prefix.
			if (!String.IsNullOrWhiteSpace(prefix)) {
				_prefix = prefix;
			}
		}

		#endregion
	}

	#endregion
}
