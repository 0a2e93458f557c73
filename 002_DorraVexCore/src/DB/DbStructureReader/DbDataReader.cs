/*
 * Wraps an IDataReader together with a structure engine that supplies column alias names, so
 * subclasses can read schema facts from the current row by looking up those aliases. String
 * getters return null for a database null. Boolean columns go through a converter that the caller
 * supplies. An empty alias raises ArgumentException, which some subclasses catch so they can
 * return null.
 */
namespace DorraVex.Core.DB.DbStructureReader
{
    using System;
    using System.Data;

    internal class DbDataReader
    {
        #region Constructors: Public

        #endregion

        public DbDataReader(IDataReader dataReader, IDbStructureEngine dbStructureEngine)
        {
            DataReader = dataReader ?? throw new NullReferenceException();
            DbStructureEngine = dbStructureEngine ?? throw new NullReferenceException();
        }
        #region Properties: Protected

        /// <summary>
        /// Читатель данных.
        /// </summary>
        protected IDataReader DataReader { get; }

        protected IDbStructureEngine DbStructureEngine { get; }

        #endregion

        #region Methods: Protected

        protected bool GetBoolValue(string columnAlias, Func<object, bool> dbConverterToBoolFunc)
        {
            if (string.IsNullOrEmpty(columnAlias))
            {
                // Subclasses whose getters return bool? catch this exception and report null
                // instead.
                throw new ArgumentException(nameof(columnAlias));
            }

            int fieldIndex = DataReader.GetOrdinal(columnAlias);
            // The raw value, DBNull included, goes to the converter unchanged, so the converter
            // has to handle a database null.
            object value = DataReader.GetValue(fieldIndex);
            return dbConverterToBoolFunc.Invoke(value);
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Возвращает имя колонки базы данных.
        /// </summary>
        /// <returns>Имя колонки базы данных.</returns>
        public string GetColumnName()
        {
            return DataReaderExtensions.GetValueOrDefault<string>(DataReader, DbStructureEngine.ColumnNameAlias);
        }

        #endregion
    }

}
