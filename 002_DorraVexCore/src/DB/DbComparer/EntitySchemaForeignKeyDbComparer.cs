using System.Linq;
using DorraVex.Common;
using DorraVex.Core.DB.DbStructureReader;
using DorraVex.Core.Entities;

namespace DorraVex.Core.DB.DbComparer
{
	/// <summary>
	/// Способ для сравнения Схемы сущности системы с DB структурой по внешнему ключу.
	/// </summary>
	internal class EntitySchemaForeignKeyDbComparer : IEntitySchemaForeignKeyDbComparer
	{
		#region Constructors: Public

		public EntitySchemaForeignKeyDbComparer(IDbStructureReader dbStructureReader) {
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
		
		#endregion

		#region Methods: Private

		/// <summary>
		/// A null DTO means the database has no foreign key on that column, which counts as a
		/// mismatch.
		/// </summary>
		private static bool CompareForeignKey(EntitySchemaColumn column, DbForeignKeyDto foreignKeyDto) {
			return foreignKeyDto != null
			&& column.ReferenceSchema.Name == foreignKeyDto.ReferencedTableName
			&& column.IsCascade == foreignKeyDto.IsCascade;
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// См. <see cref="IEntitySchemaForeignKeyDbComparer.EqualsToDbStructure"/>
		/// </summary>
		/// <inheritdoc cref="IEntitySchemaForeignKeyDbComparer"/>
		public bool EqualsToDbStructure(EntitySchema schema) {
			ValidateUtilities.CheckArgumentNull(schema, nameof(schema));
			ValidateUtilities.CheckArgumentNull(DbStructureReader, nameof(DbStructureReader));
			var dbForeignKeyDtos = DbStructureReader.GetTableForeignKeys(schema.Name);
			//Проходим по всем столбцам схемы из которых ссылаются на другие таблицы.
			//Не перебираем все столбцы т.к. не по всем есть ссылки в виде внешних ключей.
			//Например WasDeleted не ссылается ни на какую таблицу.
			foreach (EntitySchemaColumn schemaColumn in schema.Columns.Where(column => column.HasForeignKey)) {
				// Foreign keys are matched by the stored column value name, not by the schema
				// column name.
				DbForeignKeyDto foreignKeyDto = dbForeignKeyDtos.FindByColumnName(schemaColumn.ColumnValueName);
				if (!CompareForeignKey(schemaColumn, foreignKeyDto)) {
					return false;
				}
			}
			// Extra foreign keys present only in the database do not cause a mismatch.
			return true;
		}
		#endregion
	}
}
