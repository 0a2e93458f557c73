namespace DorraVex.Core.Process
{
    using System;
    using DorraVex.Common;

    /// <summary>
    /// Provides static methods for convertors.
    /// </summary>
    public static class ProcessConvertorUtilities
    {
        /// <summary>
        /// Marker prefix that marks saved filter text as a custom final activity status filter.
        /// </summary>
        internal static string FinalActivityStatusFilterMarker
        {
			get
			{
				return "CustomFilter:FinalActivityStatus";
			}
		}

		/// <summary> Data contract filter group class name. </summary>
		public static string DataContractFilterGroupClassName {
			get {
				// The fragment includes the quotes, so it only matches when serialized with no
				// space around the colon.
				return "\"className\":\"DorraVex.FilterGroup\"";
			}
		}

		/// <summary> Data contract filters class name. </summary>
        public static string DataContractFiltersClassName {
			get {
				return "\"$type\":\"DorraVex.Nui.ServiceModel.DataContract.Filters, DorraVex.Nui.ServiceModel\"";
			}
		}
		
        /// <summary>
        /// Returns filter whether the row is new data contract filter or not.
        /// </summary>
        /// <param name="dataSourceFilters">dataSourceFilters (json as string).</param>
        /// <exception cref="T:System.ArgumentException">
        /// In case of error transformation.
        /// </exception>
        /// <returns>True if row is data contract filter otherwise false.</returns>
        public static bool GetIsDataContractFilter (string dataSourceFilters) {
			// Null or empty text is never a data contract filter. Otherwise the text counts as one
			// if it starts with the final activity status marker, ignoring case, or holds either
			// class name fragment verbatim, with case-sensitive matching.
			return !StringUtilities.IsNullOrEmpty(dataSourceFilters) &&
				(dataSourceFilters.StartsWith(
					  FinalActivityStatusFilterMarker, StringComparison.OrdinalIgnoreCase) ||
				  dataSourceFilters.Contains(
					  DataContractFiltersClassName) ||
				  dataSourceFilters.Contains(
					  DataContractFilterGroupClassName));
        }
    }
}
