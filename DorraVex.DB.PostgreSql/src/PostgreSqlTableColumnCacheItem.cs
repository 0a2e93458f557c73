namespace DorraVex.DB.PostgreSql
{
	using System.Data;
	using DorraVex.Core.DB.DBStructureCache;

	#region Class: PostgreSqlTableColumnCacheItem

	/// <summary>
	/// Cached catalog row of one table column.
	/// </summary>
	internal class PostgreSqlTableColumnCacheItem : BaseTableColumnCacheItem
	{

		#region Constructors: Public

		/// <summary>
		/// Creates the item over the table that holds the column row.
		/// </summary>
		/// <param name="dataTable">Table with the column row.</param>
		public PostgreSqlTableColumnCacheItem(DataTable dataTable) : base(dataTable) {
		}

		#endregion

	}

	#endregion

}
