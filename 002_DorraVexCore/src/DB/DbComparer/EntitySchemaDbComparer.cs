using DorraVex.Common;
using DorraVex.Core.DB.DbStructureReader;
using DorraVex.Core.Entities;

namespace DorraVex.Core.DB.DbComparer
{
	/// <summary>
	/// Способ сравнения Схемы сущности системы с DB структурой по таблице.
	/// </summary>
	internal class EntitySchemaDbComparer : IEntitySchemaDbComparer
	{
		#region Constructors: Public

		public EntitySchemaDbComparer(IDbStructureReader dbStructureReader) {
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

		#region Methods: Public

		/// <summary>
		/// См. <see cref="IEntitySchemaDbComparer.EqualsToDbStructure"/>
		/// </summary>
		/// <inheritdoc cref="IEntitySchemaDbComparer"/>
		public bool EqualsToDbStructure(EntitySchema schema) {
			ValidateUtilities.CheckArgumentNull(schema, nameof(schema));
			ValidateUtilities.CheckArgumentNull(DbStructureReader, nameof(DbStructureReader));
			// Only the existence of the table is checked here; columns, keys and indexes are left
			// to the other comparers.
			return DbStructureReader.IsTableExist(schema.Name);
		}
		
		#endregion
	}
}
