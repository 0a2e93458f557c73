/*
 * Reads the primary-key constraint name from the current row through the engine's alias and yields
 * null for a database null; the column name comes from the inherited GetColumnName.
 */
namespace DorraVex.Core.DB.DbStructureReader
{
    using System.Data;

    internal class DbPrimaryKeyDataReader : DbDataReader
    {
        #region Constructors: Public

        public DbPrimaryKeyDataReader(IDataReader dataReader, IDbStructureEngine dbStructureEngine)
            : base(dataReader, dbStructureEngine)
        {
        }

        #endregion

        #region Methods: Public

        public string GetConstraintName()
        {
            return DataReaderExtensions.GetValueOrDefault<string>(DataReader, DbStructureEngine.ConstraintNameAlias);
        }

        #endregion
    }
}
