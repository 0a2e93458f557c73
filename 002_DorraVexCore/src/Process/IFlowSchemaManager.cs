namespace DorraVex.Core.Process
{
	using System;

	#region Interface: IFlowSchemaManager

	/// <summary>
	/// Provides the flow schemas of the process schemas.
	/// </summary>
	public interface IFlowSchemaManager
	{

		#region Methods: Public

		/// <summary>
		/// Finds the flow schema of the process schema.
		/// </summary>
		/// <param name="schemaId">Process schema identifier.</param>
		/// <returns>Flow schema or null.</returns>
		FlowSchema FindFlowSchema(Guid schemaId);

		/// <summary>
		/// Returns the flow schema of the process schema.
		/// </summary>
		/// <param name="schemaId">Process schema identifier.</param>
		FlowSchema GetFlowSchema(Guid schemaId);

		/// <summary>
		/// Saves the flow schema.
		/// </summary>
		/// <param name="flowSchema">Flow schema.</param>
		void SaveFlowSchema(FlowSchema flowSchema);

		#endregion

	}

	#endregion

}
