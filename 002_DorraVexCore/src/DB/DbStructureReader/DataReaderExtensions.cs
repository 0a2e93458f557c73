/*
 * Reads a named column from a data reader and returns the type's default when the value is a
 * database null.
 */
namespace DorraVex.Core.DB.DbStructureReader
{
    using System.Data;

    internal static class DataReaderExtensions
    {
        #region Methods: Public

        public static T GetValueOrDefault<T>(this IDataReader source, string fieldName) 
        {
            int ordinal = source.GetOrdinal(fieldName);
            // A null string column gives null, and a null decimal column gives 0.
            if (source.IsDBNull(ordinal)) {
                return default;
            }
            return Common.DBUtilities.GetColumnValue<T>(source, fieldName);
        }

        #endregion
    }

}
