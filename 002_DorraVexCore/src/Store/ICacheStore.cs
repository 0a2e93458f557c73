/*
 * Cache store that extends the base store with a local-cache flag and a batch lookup that returns
 * a dictionary of values for several keys at once.
 */
using System.Collections.Generic;

namespace DorraVex.Core.Store
{
	#region Interface: ICacheStore

	/// <summary>
	/// Cache store.
	/// </summary>
	public interface ICacheStore : IBaseStore
	{
		#region Properties: Public

		bool IsLocalCache { get;  }

		#endregion

		#region Methods: Public
		IDictionary<string, object> GetValues(IEnumerable<string> keys);

		#endregion
	}

	#endregion
}
