namespace DorraVex.Core.Process {
	using System;

	/// <summary>
	/// Provides information about process parameter for formula actualization.
	/// </summary>
	public class ActualizeFormulaResultInfo {

		/// <summary>
		/// Holds the result value type id and data path of a process parameter for formula updates;
		/// both may be changed later through the setters.
		/// </summary>
		public ActualizeFormulaResultInfo(
			Guid updatedResultDataValueTypeUId,
			string parameterPath) {
			UpdatedResultDataValueTypeUId = updatedResultDataValueTypeUId;
			ParameterPath = parameterPath;
		}

		/// <summary>
		/// Updated result value UId (data value), e.g. basic product choice column.
		/// </summary>
		public Guid UpdatedResultDataValueTypeUId { get; set; }

		/// <summary>
		/// Updated data path, e.g. [DataSource.Table.Column].
		/// </summary>
		public string ParameterPath { get; set; }

	}
}
