namespace DorraVex.Core.DB.DbStructureReader
{
    /// <summary>
    /// Column description used for table columns and index members; IsDescending applies only
    /// within an index.
    /// </summary>
    public class DbColumnDto
    {
        #region Properties: Public

        /// <summary>
        /// Имя колонки.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// True, когда сортировка по убыванию.
        /// </summary>
        public bool IsDescending { get; set; }

        /// <summary>
        /// Значение по умполчанию.
        /// </summary>
        public string DataDefaultValue { get; set; }

        /// <summary>
        /// Имя типа данных.
        /// </summary>
        public string DataTypeName { get; set; }

        /// <summary>
        /// Максимальное количество символов в поле.
        /// </summary>
        public decimal CharactersMaxLength { get; set; }

        /// <summary>
        /// Количество цифр значащей части числового типа данных.
        /// Если в этой колонке тип данных не числовой, то вернет null.
        /// </summary>
        public decimal? NumericPrecision { get; set; }

        /// <summary>
        /// Количество цифр справа от десятичной точки.
        /// Если в этой колонке тип данных не числовой, то вернет null.
        /// </summary>
        public decimal? NumericScale { get; set; }

        /// <summary>
        /// Поле допускает <c>NULL</c> значения.
        /// </summary>
        public bool IsNullable { get; set; }

        /// <summary>
        /// Null when the engine does not report length semantics.
        /// </summary>
        public bool? IsCharLengthSemantics { get; set; }

        /// <summary>
        /// Тип ограничения. Например, PRIMARY KEY.
        /// </summary>
        public string ConstraintType { get; set; }

        /// <summary>
        /// True - ограничение кластерное.
        /// </summary>
        public bool? IsConstraintClustered { get; set; }

        #endregion
    }
}
