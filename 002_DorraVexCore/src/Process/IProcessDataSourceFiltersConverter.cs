namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Represents process data source filters converter interface.
	/// </summary>
	public interface IProcessDataSourceFiltersConverter
	{		
		/// <summary>
		/// Converts data source filters.
		/// </summary>
		string ConvertToProcessDataSourceFilters(ProcessActivity processElement, Guid entitySchemaUId, string dataSourceFilters);
	}
}
