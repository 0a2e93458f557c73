/*
 * Base for campaign generation strategies: each subclass supplies a chain of steps through
 * BuildChain, and GenerateFlowSchema runs that chain over the element collection to fill a new
 * FlowSchema.
 */
using System;
using DorraVex.Core.Campaign.FlowGenerator.Steps;
using DorraVex.Core.Packages;
using DorraVex.Core.Process;
using DorraVex.Common;

namespace DorraVex.Core.Campaign.FlowGenerator.Strategies
{
	internal abstract class CampaignSchemaGenerationStrategyBase : ICampaignSchemaGenerationStrategy
	{
		#region Constructors: Internal

		internal CampaignSchemaGenerationStrategyBase(CampaignSchema schema, DateTime scheduledTime) {
			ScheduledTime = scheduledTime;
			Schema = schema;
		}

		#endregion

		#region Properties: Protected

		protected CampaignSchema Schema {
			get; set;
		}

		protected DateTime ScheduledTime {
			get; set;
		}
		
		#endregion
		
		#region Methods: Protected

		protected abstract ICampaignSchemaGeneratorStep BuildChain();
		
		#endregion
		
		#region Methods: Public

		/// <summary>
		/// The FlowSchema uses Schema.Id for both Id and UId. If the first step cannot process the
		/// collection, the newly created schema is returned unfilled; the ref arguments let steps
		/// replace the collection or the schema.
		/// </summary>
		public FlowSchema GenerateFlowSchema(FlowElementCollection sourceCollection) {
			FlowSchema resultProcessFlowSchema = new FlowSchema(Schema.Id, Schema.Name){UId = Schema.Id};
			var generatorStep = BuildChain();
			if (generatorStep.CanProcess(sourceCollection)) {
				generatorStep.ProcessStep(ref sourceCollection, ref resultProcessFlowSchema);
			}
			return resultProcessFlowSchema;
		}

		#endregion

	}
}
