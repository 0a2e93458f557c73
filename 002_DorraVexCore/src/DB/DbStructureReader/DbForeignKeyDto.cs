namespace DorraVex.Core.DB.DbStructureReader
{
    /// <summary>
    /// Foreign key description keyed by its column in the referencing table.
    /// </summary>
    public class DbForeignKeyDto
    {
        #region Properties: Public

        /// <summary>
        /// Имя колонки в основной таблице.
        /// </summary>
        public string ParentColumnName { get; set; }

        /// <summary>
        /// Имя ссылочной таблицы.
        /// </summary>
        public string ReferencedTableName { get; set; }

        /// <summary>
        /// True - каскадный внешний ключ.
        /// </summary>
        public bool IsCascade { get; set; }

        #endregion
    }
}
