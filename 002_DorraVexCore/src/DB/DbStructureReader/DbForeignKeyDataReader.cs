/*
 * Reads one foreign-key row: the referencing column name, the referenced table name and a cascade
 * flag. Each value is found through an alias that the structure engine supplies. String values
 * come back null when the row holds a database null.
 */
namespace DorraVex.Core.DB.DbStructureReader
{
    using System;
    using System.Data;

    internal class DbForeignKeyDataReader : DbDataReader
    {
        #region Constructors: Public

        public DbForeignKeyDataReader(IDataReader dataReader, IDbStructureEngine dbStructureEngine)
            : base(dataReader, dbStructureEngine)
        {
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Возвращает имя колонки в основной таблице.
        /// </summary>
        public string GetParentColumnName()
        {
            return DataReaderExtensions.GetValueOrDefault<string>(DataReader, DbStructureEngine.ParentColumnNameAlias);
        }

        /// <summary>
        /// Возвращает имя ссылочной таблицы.
        /// </summary>
        public string GetReferencedTableName()
        {
            return DataReaderExtensions.GetValueOrDefault<string>(DataReader, DbStructureEngine.ReferencedTableNameAlias);
        }

        /// <summary>
        /// This getter does not catch an ArgumentException from GetBoolValue for an empty cascade
        /// alias, so the exception reaches the caller, unlike the bool? getters elsewhere.
        /// </summary>
        public bool GetIsCascade(Func<object, bool> dbConverterToBoolFunc)
        {
            return GetBoolValue(DbStructureEngine.IsCascadeKeyAlias, dbConverterToBoolFunc);
        }

        #endregion
    }
}
