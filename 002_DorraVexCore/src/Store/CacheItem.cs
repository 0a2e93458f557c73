/*
 * Serializable wrapper that holds one untyped cached value.
 */
using System;

namespace DorraVex.Core.Store
{
	#region Class: CacheItem

	[Serializable]
	public class CacheItem
	{
		#region Properties: Public

		public object Value {
			get;
			set;
		}

		#endregion
	}

	#endregion
}
