namespace DorraVex.Core.Entities
{
	using DorraVex.Core.DB;

	#region Class: EntitySchemaQueryState

	/// <summary>
	/// Saved properties of an entity schema query that a chunked read changes.
	/// </summary>
	internal class EntitySchemaQueryState
	{

		#region Properties: Public

		/// <summary>
		/// Size of a chunk.
		/// </summary>
		public int ChunkSize { get; set; }

		/// <summary>
		/// Kind of the query.
		/// </summary>
		public QueryKind QueryKind { get; set; }

		/// <summary>
		/// Name of the cache item.
		/// </summary>
		public string CacheItemName { get; set; }

		/// <summary>
		/// Whether paging uses offset and fetch.
		/// </summary>
		public bool UseOffsetFetchPaging { get; set; }

		#endregion

	}

	#endregion

}
