/*
 * Checks a string against an optional maximum length and a list of forbidden substrings. IsValid
 * accepts null or empty input outright. It then applies the length check only when MaxLength is
 * set and nonzero. Finally it rejects the string if any pattern occurs anywhere in it, ignoring
 * case.
 */
namespace DorraVex.Core.DB.SqlQuerySecurity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Класс для строковой валидации.
    /// Может выполнить валидацию на максимальную длинну строки и наличие
    /// запрещенных комбинаций.
    /// </summary>
    internal class StringValidator : IStringValidator
    {
        #region Properties: Private

        private List<string> BlackList { get; } = new List<string>();
        #endregion

        #region Properties: Public

        /// <summary>
        /// Устанавливает максимальную возможную длину строки.
        /// </summary>
        public int? MaxLength { get; set; }

        #endregion

        #region Methods: Private

        private bool IsValidLength(string input)
        {
            // Value is read only after HasMaxLengthValidation has confirmed it is set; a
            // 10-character string passes at MaxLength 10 and fails at 9.
            return input.Length <= MaxLength.Value;
        }

        private bool IsValidBlackList(string input)
        {
            // An empty list accepts everything. Otherwise one match anywhere fails, for example
            // "a--b" fails on "--" found at index 1.
            return !(BlackList.Count > 0)
                   || BlackList.All(r => input.IndexOf(r, StringComparison.OrdinalIgnoreCase) < 0);
        }

        private bool HasMaxLengthValidation()
        {
            // A MaxLength of 0 counts as no limit rather than as allowing only empty strings.
            return MaxLength != null && MaxLength != 0;
        }

        #endregion

        #region Methods: Public

        public void AddBlackListPattern(string pattern)
        {
            try
            {
                BlackList.Add(pattern);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(string.Format(
                    new Common.LocalizableString("DorraVex.Core", "ArgumentException.InvalidPatternValue"),
                    pattern), ex);
            }
        }
        #endregion

        public bool IsValid(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return true;
            }
            if (HasMaxLengthValidation() && !IsValidLength(input))
            {
                return false;
            }
            return IsValidBlackList(input);
        }
    }
}
