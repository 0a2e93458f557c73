namespace DorraVex.Core.Campaign.FlowGenerator.Strategies
{
	#region Using

	using DorraVex.Core.Process;

	#endregion

	/// <summary>
	/// Strategy that builds the flow schema of one kind of campaign run.
	/// </summary>
	internal interface ICampaignSchemaGenerationStrategy
	{
		/// <summary>
		/// Generates the flow schema from the campaign schema elements.
		/// </summary>
		/// <param name="sourceCollection">Campaign schema elements.</param>
		/// <returns>Flow schema of the run.</returns>
		FlowSchema GenerateFlowSchema(FlowElementCollection sourceCollection);
	}
}
