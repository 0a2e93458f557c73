/*
 * Declares fixing right positions for one schema and listing schemas with duplicated positions.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;

	internal interface ISchemaRightPositionsActualizer
	{
		#region Methods: Public

		void ActualizePositions(Guid schemaUId);

		IEnumerable<Guid> GetDuplicatedRightPositionsSchemaUIds();

		#endregion
	}
}
