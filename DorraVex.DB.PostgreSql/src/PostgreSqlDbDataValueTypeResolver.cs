namespace DorraVex.DB.PostgreSql
{
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.DB.DbStructureReader;

	#region Class: PostgreSqlDbDataValueTypeResolver

	/// <summary>
	/// Resolves the data value types of PostgreSQL columns.
	/// </summary>
	internal class PostgreSqlDbDataValueTypeResolver : DbDataValueTypeResolver
	{

		#region Constructors: Public

		/// <summary>
		/// Creates the resolver over the engine that tells the column types.
		/// </summary>
		/// <param name="dbDataValueTypeEngine">Engine of the column types.</param>
		public PostgreSqlDbDataValueTypeResolver(IDbDataValueTypeEngine dbDataValueTypeEngine)
			: base(dbDataValueTypeEngine) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Resolves a text column: TEXT (or no length) is the text of unlimited size, VARCHAR(n) the
		/// text of size n.
		/// </summary>
		protected override DBDataValueType ResolveTextDataValueType(DbColumnDto columnDto) {
			var dataValueTypeEngine = DbDataValueTypeEngine as DBEngine;
			bool isMaxSize = dataValueTypeEngine?.IsMaxSizeText(columnDto) ?? columnDto.CharactersMaxLength <= 0;
			return new TextDataValueType(DataValueTypeManager) {
				IsMaxSize = isMaxSize,
				Size = isMaxSize ? 0 : (int)columnDto.CharactersMaxLength,
				IsUnicode = dataValueTypeEngine?.IsUnicodeText(columnDto) ?? true
			};
		}

		#endregion

	}

	#endregion

}
