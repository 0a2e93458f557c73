/*
 * Guards query aliases. CheckSqlInjection builds a new validator on each call, capped at the
 * configured alias length and rejecting line breaks, tabs, backspace, brackets, quotes, semicolons
 * and comment markers. When a string fails, it throws SecurityException with a localized message
 * that includes the string.
 */
namespace DorraVex.Core.DB.SqlQuerySecurity
{
    using System.Security;

    internal static class SqlQuerySecurity
    {
        #region Methods: Private

        private static IStringValidator LoadAliasValidator()
        {
            // A configured alias length of 0 or null turns the length check off in the validator.
            IStringValidator validator =
                new StringValidator { MaxLength = GlobalAppSettings.AliasMaxLengthInQuery };
            validator.AddBlackListPattern("\n");
            validator.AddBlackListPattern("\t");
            validator.AddBlackListPattern("\x08");
            validator.AddBlackListPattern("\r");
            validator.AddBlackListPattern("[");
            validator.AddBlackListPattern("]");
            validator.AddBlackListPattern("--");
            validator.AddBlackListPattern(";");
            validator.AddBlackListPattern("\"");
            validator.AddBlackListPattern("'");
            validator.AddBlackListPattern("/*");
            validator.AddBlackListPattern("*/");
            validator.AddBlackListPattern("//");
            return validator;
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Проверка строки на запрещенные комбинации, описываемые в BlackList.
        /// </summary>
        /// <param name="source">Проверяемая строка.</param>
        public static void CheckSqlInjection(this string source)
        {
            // When the global setting turns the check off, every string passes, even one that
            // contains a blacklisted sequence.
            if (!GlobalAppSettings.NeedCheckAliasInQuery)
            {
                return;
            }
            if (!LoadAliasValidator().IsValid(source))
            {
                // Null or empty input never reaches this point, because the validator accepts it.
                throw new SecurityException(string.Format(
                    new Common.LocalizableString("DorraVex.Core", "SecurityException.IllegalCharacters"),
                    source));
            }
        }

        #endregion
    }
}
