/*
 * Checks whether a schema's indexes match the table's indexes in the database. It first requires
 * every indexed schema column to have its own single-column ascending index. It then requires each
 * schema index to find a database index with the same name, uniqueness, column count and
 * per-column sort order. Any mismatch returns false at once. Extra database indexes do not cause a
 * mismatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.DB.DbStructureReader;
using DorraVex.Core.Entities;

namespace DorraVex.Core.DB.DbComparer
{
	/// <summary>
	/// Способ сравнения Схемы сущности системы с DB структурой по индексу.
	/// </summary>
	internal class EntitySchemaIndexDbComparer : IEntitySchemaIndexDbComparer
	{
		#region Constructors: Public

		public EntitySchemaIndexDbComparer(IDbStructureReader dbStructureReader) {
			ValidateUtilities.CheckDependencyNull(dbStructureReader, nameof(dbStructureReader));
			DbStructureReader = dbStructureReader;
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

		public bool ShouldStopComparison {
			get;
			set;
		}
		
		#endregion
		
		#region Methods: Private

		private bool CompareIndexColumn(EntitySchemaIndexColumn indexColumn, DbIndexDto indexDto) {
			var columnName = indexColumn.Column.ColumnValueName;
			// Only Descending maps to true; every other direction is compared as ascending.
			var isIndexColumnDescending = indexColumn.OrderDirection == OrderDirectionStrict.Descending;
			return indexDto.Columns.HasColumn(columnName) && indexDto.Columns.HasColumnWithOrderDirection(columnName, isIndexColumnDescending);
		}

		private bool CompareIndexColumns(EntitySchemaIndex index, DbIndexDto indexDto) {
			return index.Columns.All(indexColumn => CompareIndexColumn(indexColumn, indexDto));
		}

		private bool CompareIndex(EntitySchemaIndex index, IList<DbIndexDto> indexDtos) {
			// Index names are matched exactly and case-sensitively, and the first database index
			// with that name is used.
			DbIndexDto indexDto = indexDtos.FirstOrDefault(x => x.IndexName == index.Name);
			// Equal counts plus the per-column check mean the column sets must match. For example,
			// schema (A ascending, B descending) needs a two-column index with A ascending and B
			// descending. The position of a column within the index is not compared.
			if (indexDto == null || index.IsUnique != indexDto.IsUnique || index.Columns.Count != indexDto.Columns.Count) {
				return false;
			}
			return CompareIndexColumns(index, indexDto);
		}

		//Проверяет наличие включенного в индекс столбца в таблице из БД. 
		private bool HasIndexedColumnIndex(EntitySchemaColumn column, IList<DbIndexDto> indexDtos) {
			// A composite index that includes the column does not qualify; only a one-column
			// ascending index does.
			return indexDtos.Any(indexDto => indexDto.Columns.HasColumn(column.ColumnValueName) &&
					indexDto.Columns.Count == 1 && !indexDto.Columns.First(x => x.ColumnName == column.ColumnValueName).IsDescending);

		}

		private bool CompareIndexedColumns(EntitySchemaColumnCollection columns, IList<DbIndexDto> indexDtos) {
			return columns.Where(column => column.IsIndexed).All(column => HasIndexedColumnIndex(column, indexDtos));
		}

		private bool CompareIndexes(EntitySchemaIndexCollection indexes, IList<DbIndexDto> indexDtos) {
			return indexes.All(index => CompareIndex(index, indexDtos));
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// См. <see cref="IEntitySchemaIndexDbComparer.EqualsToDbStructure"/>
		/// </summary>
		/// <inheritdoc cref="IEntitySchemaIndexDbComparer"/>
		public bool EqualsToDbStructure(EntitySchema schema) {
			ValidateUtilities.CheckArgumentNull(schema, nameof(schema));
			ValidateUtilities.CheckArgumentNull(DbStructureReader, nameof(DbStructureReader));
			// One query fetches all of the table's indexes, and both checks below use this list.
			var dbIndexDtos = DbStructureReader.GetTableIndexes(schema.Name);
			if (!CompareIndexedColumns(schema.Columns, dbIndexDtos)) {
				return false;
			}
			return CompareIndexes(schema.Indexes, dbIndexDtos);
		}
		#endregion
	}
}
