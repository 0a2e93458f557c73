namespace DorraVex.Core.DB.DbStructureReader
{
    using System.Collections.Generic;
    using System.Linq;

    internal static class DbForeignKeyDtoListExtensions
    {
        #region Methods: Public

        /// <summary>
        /// Поиск внешнего ключа по имени колонки.
        /// </summary>
        /// <param name="columnName">Имя колонки.</param>
        /// <returns>Внешний ключ.</returns>
        public static DbForeignKeyDto FindByColumnName(this IList<DbForeignKeyDto> source, string columnName)
        {
            // If several keys share a column, only the first is returned; null if none matches.
            return source.FirstOrDefault(foreignKeyDto => foreignKeyDto.ParentColumnName == columnName);
        }
        #endregion
    }
}
