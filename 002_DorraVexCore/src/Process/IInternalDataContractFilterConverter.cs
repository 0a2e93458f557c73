/*
 * Extends the public filter converter so it can extract column unique ids from serialized filters.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Entities;

	interface IInternalDataContractFilterConverter : IProcessDataContractFilterConverter
	{
		IList<Guid> GetColumnsUIds(string serializedFilters);
	}
}
