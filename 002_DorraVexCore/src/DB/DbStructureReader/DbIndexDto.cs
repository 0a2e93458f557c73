namespace DorraVex.Core.DB.DbStructureReader
{
    using System.Collections.Generic;

    /// <summary>
    /// Columns starts as an empty list, so the caller can add to it without a null check.
    /// </summary>
    public class DbIndexDto
    {
        #region Constructors: Public

        public DbIndexDto()
        {
            Columns = new List<DbColumnDto>();
        }
        #endregion

#region Properties: Public

        /// <summary>
        /// Имя.
        /// </summary>
        public string IndexName { get; set; }

        /// <summary>
        /// True - кластерный индекс.
        /// </summary>
        public bool? IsClustered { get; set; }

        /// <summary>
        /// True - уникальный индекс.
        /// </summary>
        public bool IsUnique { get; set; }

        /// <summary>
        /// Коллекция колонок, входящая в индекс.
        /// </summary>
        public IList<DbColumnDto> Columns { get; set; }
        #endregion
    }
}
