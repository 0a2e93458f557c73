namespace DorraVex.Core.DB.DbStructureReader
{
    using System.Collections.Generic;
    using System.Linq;

    internal static class DbColumnDtoListExtensions
    {
        #region Methods: Public

        /// <summary>
        /// Проверяет наличие колонки по имени.
        /// </summary>
        /// <param name="columnName">Имя колонки.</param>
        /// <returns>True - колонка присутствует в коллекции.</returns>
        public static bool HasColumn(this IList<DbColumnDto> source, string columnName)
        {
            // Names are compared ordinally and case-sensitively, so "Id" and "ID" do not match.
            return source.Any(columnDto => columnDto.ColumnName == columnName);
        }

        /// <summary>
        /// Ищет колонку по имени.
        /// </summary>
        /// <param name="columnName">Имя колонки.</param>
        /// <returns>DAO колонки.</returns>
        public static DbColumnDto FindColumnByName(this IList<DbColumnDto> source, string columnName)
        {
            // Returns the first match, or null if none is found.
            return source.FirstOrDefault(columnDto => columnDto.ColumnName == columnName);
        }

        /// <summary>
        /// Проверяет наличие колонки по имени и направлению сортировки.
        /// </summary>
        /// <param name="columnName">Имя колонки.</param>
        /// <param name="isDescending">True - проверяются колонки отсортированные по убыванию.</param>
        /// <returns>True - колонка присутствует коллекции.</returns>
        public static bool HasColumnWithOrderDirection(
            this IList<DbColumnDto> source,
            string columnName,
            bool isDescending)
        {
            // The same column with the opposite sort direction does not count as a match.
            return source.Any(x => x.ColumnName == columnName && x.IsDescending == isDescending);
        }

        #endregion
    }
}
