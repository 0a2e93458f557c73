namespace DorraVex.Core.DB.DbStructureReader
{
    using System;
    using System.Data;
    using DorraVex.Common;

    /// <summary>
    /// Reads column metadata from the current row, using the field aliases supplied by the
    /// structure engine.
    /// </summary>
    internal class DbColumnDataReader : DbDataReader
    {
        #region Constructors: Public

        public DbColumnDataReader(IDataReader dataReader, IDbStructureEngine dbStructureEngine)
            : base(dataReader, dbStructureEngine)
        {
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Получает значение по умполчанию.
        /// </summary>
        /// <returns>Значение по умолчанию.</returns>
        public string GetDataDefaultValue()
        {
            return DataReaderExtensions.GetValueOrDefault<string>(DataReader, DbStructureEngine.DataDefaultValueAlias);
        }

        /// <summary>
        /// Получает имя типа данных.
        /// </summary>
        /// <returns>Имя типа данных.</returns>
        public string GetDataTypeName()
        {
            // Normalised to upper case so type names compare alike across engines; null stays
            // null.
            return DataReaderExtensions.GetValueOrDefault<string>(DataReader, DbStructureEngine.DataTypeAlias)?.ToUpperInvariant();
        }

        /// <summary>
        /// Получает максимальное количество символов в поле.
        /// </summary>
        /// <returns>Максимальное количество символов в поле.</returns>
        public decimal GetCharactersMaximumLength()
        {
            // A null length reads as 0, not null.
            return DataReaderExtensions.GetValueOrDefault<decimal>(DataReader, DbStructureEngine.CharactersMaximumLengthAlias);
        }

        /// <summary>
        /// Получает количество цифр значащей части числового типа данных.
        /// </summary>
        /// <returns>Количество цифр значащей части числового типа данных. Если в этой колонке
        /// тип данных не числовой, то вернет null.</returns>
        public decimal? GetNumericPrecision()
        {
            int ordinal = DataReader.GetOrdinal(DbStructureEngine.NumericPrecisionAlias);
            // Unlike GetCharactersMaximumLength, null is kept here so that "not numeric" is not
            // read as 0.
            return !(DataReader.IsDBNull(ordinal))
                ? DBUtilities.GetColumnValue<decimal>(DataReader,
                DbStructureEngine.NumericPrecisionAlias)
                : (decimal?)null;
        }

        /// <summary>
        /// Получает количество цифр справа от десятичной точки.
        /// </summary>
        /// <returns>Количество цифр справа от десятичной точки.
        /// Если в этой колонке тип данных не числовой, то вернет null.</returns>
        public decimal? GetNumericScale()
        {
            int ordinal = DataReader.GetOrdinal(DbStructureEngine.NumericScaleAlias);
            return !(DataReader.IsDBNull(ordinal))
                ? DBUtilities.GetColumnValue<decimal>(DataReader,
                DbStructureEngine.NumericScaleAlias)
                : (decimal?)null;
        }

        /// <summary>
        /// Допустимо ли поле <c>NULL</c> значений.
        /// </summary>
        /// <param name="dbConverterToBoolFunc">Функция конвертирует результат СУБД в bool значение.</param>
        /// <returns>True - поле может хранить <c>NULL</c> значения.</returns>
        public bool GetIsNullableColumn(Func<object, bool> dbConverterToBoolFunc)
        {
            return GetBoolValue(DbStructureEngine.IsNullableColumnAlias, dbConverterToBoolFunc);
        }

        /// <summary>
        /// Returns null instead of throwing when the engine gives no alias for this field, since
        /// GetBoolValue rejects an empty alias.
        /// </summary>
        public bool? GetIsCharLengthSemantics(Func<object, bool> dbConverterToBoolFunc)
        {
            try
            {
                return GetBoolValue(DbStructureEngine.IsCharLengthSemanticsAlias, dbConverterToBoolFunc);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Возвращает тип ограничения. Например, PRIMARY KEY.
        /// </summary>
        /// <returns>Тип ограничения.</returns>
        public string GetConstraintType()
        {
            return DataReaderExtensions.GetValueOrDefault<string>(DataReader, DbStructureEngine.ConstraintTypeAlias);
        }

        /// <summary>
        /// Пометка кластерности на ограничении.
        /// </summary>
        /// <param name="dbConverterToBoolFunc">Функция конвертирует результат СУБД в bool значение.</param>
        /// <returns>True - ограничение кластерное.</returns>
        public bool? GetIsConstraintClustered(Func<object, bool> dbConverterToBoolFunc)
        {
            // Returns null when the engine gives no clustering alias.
            try
            {
                return GetBoolValue(DbStructureEngine.IsConstraintClusteredAlias, dbConverterToBoolFunc);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
        #endregion
    }
}
