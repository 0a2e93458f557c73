/*
 * Supplies extra data for a process element as name and value pairs.
 */
namespace DorraVex.Core.Process
{
	using System.Collections.Generic;

	public interface IProcessElementExtraDataBuilder
	{
		IDictionary<string, object> GetExtraDataValues();
	}
}
