using System;
using System.Collections.Generic;
using DorraVex.Common;
using DorraVex.Core.DB.DbStructureReader;
using DorraVex.Core.Entities;

namespace DorraVex.Core.DB.DbComparer
{
	/// <summary>
	/// Способ сравнения Схемы сущности системы с DB структурой по колонкам схемы сущности.
	/// </summary>
	internal class EntitySchemaColumnDbComparer : IEntitySchemaColumnDbComparer
	{
		#region Constructors: Public

		public EntitySchemaColumnDbComparer(IDbStructureReader dbStructureReader,
			IDbDataValueTypeResolver dbDataValueTypeResolver, IDbDefaultValueEngine dbDefaultValueEngine,
			IDbDataValueTypeComparer dbDataValueTypeComparer) {
			ValidateUtilities.CheckDependencyNull(dbStructureReader, nameof(dbStructureReader));
			ValidateUtilities.CheckDependencyNull(dbDataValueTypeResolver, nameof(dbDataValueTypeResolver));
			ValidateUtilities.CheckDependencyNull(dbDefaultValueEngine, nameof(dbDefaultValueEngine));
			ValidateUtilities.CheckDependencyNull(dbDataValueTypeComparer, nameof(dbDataValueTypeComparer));
			DbStructureReader = dbStructureReader;
			DbDataValueTypeResolver = dbDataValueTypeResolver;
			DbDefaultValueEngine = dbDefaultValueEngine;
			DbDataValueTypeComparer = dbDataValueTypeComparer;
		}
		
		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает или устанавливает объект для чтения структуры БД.
		/// </summary>
		public IDbStructureReader DbStructureReader {
			get;
			set;
		}

		/// <summary>
		/// Возвращает или устанавливает объект для разрешения типов данных объекта типа Entity schema.
		/// </summary>
		public IDbDataValueTypeResolver DbDataValueTypeResolver {
			get;
			set;
		}

		/// <summary>
		/// Возвращает или устанавливает объект для получения значения по умолчанию.
		/// </summary>
		public IDbDefaultValueEngine DbDefaultValueEngine {
			get;
			set;
		}

		/// <summary>
		/// Возвращает или устанавливает объект для сравнения типа данных.
		/// </summary>
		public IDbDataValueTypeComparer DbDataValueTypeComparer {
			get;
			set;
		}
		
		#endregion
		
		#region Methods: Private

		/// <summary>
		/// A count mismatch settles the result without comparing individual columns.
		/// </summary>
		private bool GetIsColumnsCountEqual(EntitySchemaColumnCollection entitySchemaColumns, IList<DbColumnDto> columnDtos) {
			return entitySchemaColumns.Count == columnDtos.Count;
		}

		private bool GetArePrimaryKeyNamesEqual(EntitySchemaColumn entitySchemaPrimaryKeyColumn, DbPrimaryKeyDto primaryKeyDto) {
			return entitySchemaPrimaryKeyColumn.Name == primaryKeyDto.ColumnName;
		}

		private bool GetAreDataValueTypesEqual(EntitySchemaColumn schemaColumn, DbColumnDto columnDto) {
			
			// The database type is first mapped to a platform value type, so types are compared in
			// platform terms, not by SQL type name.
			DBDataValueType dbDataValueType = DbDataValueTypeResolver.Resolve(columnDto);
			return DbDataValueTypeComparer.EqualsDataValueType(dbDataValueType, schemaColumn.DataValueType);
		}

		private bool GetAreDefValuesEqual(EntitySchemaColumn schemaColumn, DbColumnDto columnDto) {
			// Columns with the default source are never compared on default value.
			if (schemaColumn.DefValue.Source == EntitySchemaColumnDefSource.None) {
				return true;
			}
			string dbColumnDefValue = columnDto.DataDefaultValue;
			// The database value is passed in so the engine can format the schema default in the
			// same form before the text comparison.
			string schemaColumnDefValue = DbDefaultValueEngine.GetColumnDefValue(schemaColumn, dbColumnDefValue);
			return string.Equals(schemaColumnDefValue, dbColumnDefValue, StringComparison.OrdinalIgnoreCase);
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// См. <see cref="IEntitySchemaColumnDbComparer.EqualsToDbStructure"/>
		/// </summary>
		/// <inheritdoc cref="IEntitySchemaColumnDbComparer"/>
		public bool EqualsToDbStructure(EntitySchema schema) {
			ValidateUtilities.CheckArgumentNull(schema, nameof(schema));
			ValidateUtilities.CheckArgumentNull(DbStructureReader, nameof(DbStructureReader));
			ValidateUtilities.CheckArgumentNull(DbDataValueTypeResolver, nameof(DbDataValueTypeResolver));
			ValidateUtilities.CheckArgumentNull(DbDataValueTypeComparer, nameof(DbDataValueTypeComparer));
			ValidateUtilities.CheckArgumentNull(DbDefaultValueEngine, nameof(DbDefaultValueEngine));
			
			// Fetched once and reused for every column lookup below.
			IList<DbColumnDto> columnDtos = DbStructureReader.GetTableColumns(schema.Name);
			//Далее комментарии относительно следующего метода считать справедливыми и для всех
			//EntitySchemaXDbComparer (Например EntitySchemaIndexDbComparer)
			//-------------------------------
			//Определяем количество записей о колонках полученных при помощи схем и из БД.
			//Если количество записей не совпадает то структура БД определенно изменилась.
			//-------------------------------
			if (!GetIsColumnsCountEqual(schema.Columns, columnDtos)) {
				return false;
			}
				
			// Equal counts plus every schema column found by name implies the sets match, assuming
			// names are unique.
			foreach (EntitySchemaColumn schemaColumn in schema.Columns) {
				//Ищем колонку в структуре БД с таким же именем как и в схеме.
				DbColumnDto columnDto = columnDtos.FindColumnByName(schemaColumn.ColumnValueName);
				if (columnDto == null || !GetAreDataValueTypesEqual(schemaColumn, columnDto) ||
				 !GetAreDefValuesEqual(schemaColumn, columnDto)) {
					//Если данные о колонке из схемы и из нашей структуры не совпали - структура БД изменилась.
					return false;
				}
			}
			//Дополнительно необходимо сравнить первичные ключи. Они являются обязательными для любой таблицы.
			DbPrimaryKeyDto primaryKeyDto = DbStructureReader.GetTablePrimaryKey(schema.Name);
			// Only the column name is compared; the constraint name is ignored.
			return GetArePrimaryKeyNamesEqual(schema.PrimaryColumn, primaryKeyDto);
		}
		
		#endregion
	}
}
