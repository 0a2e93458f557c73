namespace DorraVex.Core.DB
{
	using DorraVex.Common;

	#region Class: QuerySqlTextBuilder

	/// <summary>
	/// Формирует SQL-текст для запроса.
	/// </summary>
	internal class QuerySqlTextBuilder : IQuerySqlTextBuilder {

		#region Fields: Private

		private readonly DBEngine _dbEngine;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Конструктор класса <see cref="QuerySqlTextBuilder" />.
		/// </summary>
		/// <param name="dbEngine">Экземпляр<see cref="DBEngine" />.</param>
		public QuerySqlTextBuilder(DBEngine dbEngine) {
			// A null engine is rejected here so GetQuerySqlText can call it without another check.
			ValidateUtilities.CheckArgumentNull(dbEngine, nameof(dbEngine));
			this._dbEngine = dbEngine;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Формирует SQL-текст для выборки.
		/// </summary>
		/// <param name="select">Экземпляр <see cref="Select" />.</param>
		/// <param name="hierarchicalSelectOptions">Опции иерархического отбора.</param>
		/// <returns>SQL-текст для выборки.</returns>
		public string GetQuerySqlText(Select select, HierarchicalSelectOptions hierarchicalSelectOptions) {
			// Both arguments must be non-null before the call is handed to the engine that
			// produces the text.
			ValidateUtilities.CheckArgumentNull(select, nameof(select));
			ValidateUtilities.CheckArgumentNull(hierarchicalSelectOptions, nameof(hierarchicalSelectOptions));
			return this._dbEngine.GetQuerySqlText(select, hierarchicalSelectOptions);
		}

		#endregion

	}

	#endregion

}
