namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Represents process data serializable object interface.
	/// </summary>
	public interface IProcessDataContractFilterConverter
	{
		/// <summary>
		/// Returns the value which specifies whether dataContract filter in serialized string.
		/// </summary>
		/// <param name="dataSourceFilters">Serializable filters.</param>
		bool GetIsDataContractFilter(string dataSourceFilters);

		/// <summary>
		/// Converts serialized filter to <see cref="IEntitySchemaQueryFilterItem"/>.
		/// </summary>
		/// <param name="esq">The instance of <see cref="EntitySchemaQuery"/>.</param>
		/// <param name="serializedFilters">Serializable filters.</param>
		IEntitySchemaQueryFilterItem ConvertToEntitySchemaQueryFilterItem(EntitySchemaQuery esq, string serializedFilters);

		/// <summary>
		/// Converts serialized filter to <see cref="IEntitySchemaQueryFilterItem"/> with specified process owner.
		/// </summary>
		/// <param name="esq">The instance of <see cref="EntitySchemaQuery"/>.</param>
		/// <param name="processActivityOwner">The instance of <see cref="Process"/>.</param>
		/// <param name="serializedFilters">Serializable filters.</param>
		IEntitySchemaQueryFilterItem ConvertToEntitySchemaQueryFilterItem(EntitySchemaQuery esq, Process processActivityOwner, string serializedFilters);

		/// <summary>
		/// Converts specified data source filters and returns converted serialized filters.
		/// </summary>
		/// <param name="processActivityOwner">The instance of <see cref="Process"/>.</param>
		/// <param name="dataSourceFilters">Serializable filters.</param>
		string ConvertToProcessDataContractFilters(Process processActivityOwner, string dataSourceFilters);
		
		/// <summary>
		/// Get activity final status filter.
		/// </summary>
		/// <param name="resultColumnUId">Result column uid.</param>
		/// <param name="activity">Activity.</param>
		/// <returns><see cref="Guid"/> value of final status.</returns>
		string GetActivityFinalStatusFilter(Guid resultColumnUId, Entity activity);
	}

}
