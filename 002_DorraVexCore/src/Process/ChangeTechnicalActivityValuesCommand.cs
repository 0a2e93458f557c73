/*
 * Holds a name-to-value map as a settable command payload.
 */
namespace DorraVex.Core.Process
{
	using System.Collections.Generic;

	internal class ChangeTechnicalActivityValuesCommand
	{

		public IReadOnlyDictionary<string, object> Values { get; set; }

	}

}
