namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;

	#region Interface: IDbMetaInfoCacheStore

	/// <summary>
	/// Store of the cached meta information of the database objects.
	/// </summary>
	public interface IDbMetaInfoCacheStore
	{

		/// <summary>
		/// Shows whether the store is filled.
		/// </summary>
		bool IsInitialized { get; }

		/// <summary>
		/// Empties the store.
		/// </summary>
		void Clear();

		/// <summary>
		/// Fills the store for the tables with the given names.
		/// </summary>
		void Initialize(IEnumerable<string> schemaNames);

		/// <summary>
		/// Fills the store for the tables with the given unique identifiers.
		/// </summary>
		void Initialize(IEnumerable<Guid> schemaUIds);

	}

	#endregion

}
