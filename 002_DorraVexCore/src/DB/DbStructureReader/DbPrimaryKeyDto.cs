namespace DorraVex.Core.DB.DbStructureReader
{
    /// <summary>
    /// One row per key column; a composite key gives several objects with the same constraint name.
    /// </summary>
    public class DbPrimaryKeyDto
    {
        #region Properties: Public

        /// <summary>
        /// Имя ограничения.
        /// </summary>
        public string ConstraintName { get; set; }

        /// <summary>
        /// Название колонки.
        /// </summary>
        public string ColumnName { get; set; }
        #endregion
    }
}
