namespace DorraVex.Core.Entities.Validation
{
	using System.Collections.Generic;

	#region Interface: IEntityXssDetector

	/// <summary>
	/// Detector of cross-site scripting in the text column values of an entity.
	/// </summary>
	internal interface IEntityXssDetector
	{

		#region Methods: Public

		/// <summary>
		/// Looks for script in the text column values of the schema; the result names the first
		/// column found.
		/// </summary>
		EntityColumnValueXssDetectionResult Detect(string schemaName, IEnumerable<EntityColumnValue> columnValues);

		#endregion

	}

	#endregion

}
