/*
 * Data store that extends the base store with enumeration of its keys; it declares no methods of
 * its own.
 */
using System.Collections.Generic;

namespace DorraVex.Core.Store
{
	#region Interface: IDataStore

	/// <summary>
	/// Data store.
	/// </summary>
	public interface IDataStore : IBaseStore
	{
		#region Properties: Public

		IEnumerable<string> Keys { get; }
		#endregion

		#region Methods: Public

		#endregion
	}

	#endregion
}
