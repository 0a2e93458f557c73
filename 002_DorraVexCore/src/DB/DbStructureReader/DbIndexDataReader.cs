namespace DorraVex.Core.DB.DbStructureReader
{
    using System;
    using System.Data;

    /// <summary>
    /// Reads one row per index column; rows sharing an index name are assumed to be grouped by the
    /// caller.
    /// </summary>
    internal class DbIndexDataReader : DbDataReader
    {
        #region Constructors: Public

        public DbIndexDataReader(IDataReader dataReader, IDbStructureEngine dbStructureEngine)
            : base(dataReader, dbStructureEngine)
        {
        }
        #endregion

        #region Methods: Public

        public string GetIndexName()
        {
            return DataReaderExtensions.GetValueOrDefault<string>(DataReader, DbStructureEngine.IndexNameAlias);
        }

        public bool? GetIsClustered(Func<object, bool> dbConverterToBoolFunc)
        {
            try
            {
                return GetBoolValue(DbStructureEngine.IsClusteredIndexAlias, dbConverterToBoolFunc);
            }
            // Представления не имеют индексов, поэтому в запрос на получение индексов
            // добавлены условия, для проверки, является ли объект таблицей.
            // Однако, в PostgreSql в запросе обрабатывается и тип объекта "матерелизированное представление",
            // и если такое имеется, то оно вернется взапросе.
            // Значения в колонках в DataRead'е будут равны null, поэтому этот Exception будет обработан,
            // и будет возвращено значение null - т.е. неопределено.
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Not wrapped like GetIsClustered, so a missing alias throws ArgumentException.
        /// </summary>
        public bool GetIsUnique(Func<object, bool> dbConverterToBoolFunc)
        {
            return GetBoolValue(DbStructureEngine.IsUniqueIndexAlias, dbConverterToBoolFunc);
        }

        public bool GetIsDescending(Func<object, bool> dbConverterToBoolFunc)
        {
            return GetBoolValue(DbStructureEngine.IsDescendingIndexAlias, dbConverterToBoolFunc);
        }

        #endregion
    }
}
