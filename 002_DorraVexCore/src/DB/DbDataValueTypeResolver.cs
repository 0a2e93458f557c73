namespace DorraVex.Core.DB
{
	using DorraVex.Common;
	using DorraVex.Core.DB.DbStructureReader;

	#region Class: DbDataValueTypeResolver

	/// <summary>
	/// Data value type resolver.
	/// </summary>
	internal abstract class DbDataValueTypeResolver : IDbDataValueTypeResolver
	{
		#region Constructors: Public

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dbDataValueTypeEngine">Database type engine.</param>
		public DbDataValueTypeResolver(IDbDataValueTypeEngine dbDataValueTypeEngine) {
			ValidateUtilities.CheckDependencyNull(dbDataValueTypeEngine, "dbDataValueTypeEngine");
			DbDataValueTypeEngine = dbDataValueTypeEngine;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets data value type manager.
		/// </summary>
		public DataValueTypeManager DataValueTypeManager { get; set; }

		/// <summary>
		/// Gets or sets database type engine.
		/// </summary>
		public IDbDataValueTypeEngine DbDataValueTypeEngine { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Resolves text data value type.
		/// </summary>
		/// <param name="columnDto">Column description parameters.</param>
		/// <returns>Text data value type.</returns>
		protected abstract DBDataValueType ResolveTextDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Resolves float data value type.
		/// </summary>
		/// <param name="columnDto">Column description parameters.</param>
		/// <returns>Float data value type.</returns>
		protected DBDataValueType ResolveFloatDataValueType(DbColumnDto columnDto) {
			FloatDataValueType result;
			// A missing scale falls back to 8, so the default branch below gives an 8-byte float
			// type; any scale other than 1 to 4 also maps there.
			int size = columnDto.NumericScale.HasValue ? (int)columnDto.NumericScale.Value : 8;
			switch (size) {
				case 1:
					result = new Float1DataValueType(DataValueTypeManager);
					break;
				case 2:
					result = new Float2DataValueType(DataValueTypeManager);
					break;
				case 3:
					result = new Float3DataValueType(DataValueTypeManager);
					break;
				case 4:
					result = new Float4DataValueType(DataValueTypeManager);
					break;
				default:
					result = new Float8DataValueType(DataValueTypeManager);
					break;
			}
			// Precision keeps the raw scale even when the default branch was taken, so a scale of 6
			// yields an 8-byte type with Precision 6; Size is the column's count of digits, as the
			// types give it (Size 18, Precision 2).
			result.Precision = size;
			// NumericPrecision must have a value for float columns, or reading Value throws.
			result.Size = (int)columnDto.NumericPrecision.Value;
			return result;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Resolves data value type.
		/// </summary>
		/// <param name="columnDto">Column description parameters.</param>
		/// <returns>Data value type.</returns>
		public DBDataValueType Resolve(DbColumnDto columnDto) {
			ValidateUtilities.CheckArgumentNull(columnDto, "columnDto");
			// The engine is a settable property, so it is checked again here even though the
			// constructor rejected null.
			ValidateUtilities.CheckArgumentNull(DbDataValueTypeEngine, "DbDataValueTypeEngine");
			ValidateUtilities.CheckArgumentNull(DataValueTypeManager, "DataValueTypeManager");
			// The checks run in a fixed order and the first match wins, so a column the engine
			// accepts as several kinds resolves to the earliest one.
			if (DbDataValueTypeEngine.IsGuidDataValueType(columnDto)) {
				return new GuidDataValueType(DataValueTypeManager);
			}
			if (DbDataValueTypeEngine.IsTextDataValueType(columnDto)) {
				return ResolveTextDataValueType(columnDto);
			}
			if (DbDataValueTypeEngine.IsDbObjectNameDataValueType(columnDto)) {
				return new DBObjectNameDataValueType(DataValueTypeManager);
			}
			if (DbDataValueTypeEngine.IsIntegerDataValueType(columnDto)) {
				return new IntegerDataValueType(DataValueTypeManager);
			}
			if (DbDataValueTypeEngine.IsFloatDataValueType(columnDto)) {
				return ResolveFloatDataValueType(columnDto);
			}
			if (DbDataValueTypeEngine.IsBooleanDataValueType(columnDto)) {
				return new BooleanDataValueType(DataValueTypeManager);
			}
			if (DbDataValueTypeEngine.IsDateTimeDataValueType(columnDto)) {
				var result = new DateTimeDataValueType(DataValueTypeManager);
				result.Kind = DbDataValueTypeEngine.GetDateTimeValueKind(columnDto);
				return result;
			}
			if (DbDataValueTypeEngine.IsBinaryDataValueType(columnDto)) {
				return new BinaryDataValueType(DataValueTypeManager);
			}
			// Reached when no engine check accepts the column.
			throw new UnsupportedTypeException(columnDto.DataTypeName);
		}

		#endregion
	}

	#endregion
}
