/*
 * Turns a campaign schema into a FlowSchema. Generate picks a strategy from the execution config:
 * Immediate, Triggered, or scheduled for DefaultPeriod and any other value. It hands that strategy
 * a fresh set of cloned schema elements, so strategy steps work on copies, not on the schema's own
 * elements.
 */
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.Process;
using DorraVex.Core.Campaign.Enums;
using DorraVex.Core.Campaign.FlowGenerator.Strategies;

namespace DorraVex.Core.Campaign.FlowGenerator
{
	internal class CampaignFlowSchemaGenerator : BaseFlowSchemaGenerator<CampaignSchema>
	{
		#region Fields: Private

		private FlowElementCollection _currentSchemaElements;

		#endregion

		#region Constructors: Public

		public CampaignFlowSchemaGenerator(CampaignSchema campaignSchema) : base(campaignSchema) {
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Rebuilt on every read from clones of the extended schema elements; clones keep their
		/// UIds.
		/// </summary>
		protected FlowElementCollection CurrentSchemaElements {
			get {
				_currentSchemaElements = new FlowElementCollection(Schema){ParentMetaSchema = Schema};
				Schema.GetExtendedSchemaElements().ToList().ForEach(x =>
						_currentSchemaElements.Add(x.Clone() as CampaignSchemaElement));
				return _currentSchemaElements;
			}
		}

		#endregion

		#region Methods: Intenal

		/// <summary>
		/// Triggered also passes CampaignItemId; every strategy gets CurrentFireTime as its
		/// scheduled time.
		/// </summary>
		internal virtual ICampaignSchemaGenerationStrategy GetStrategyInstance(CampaignExecutionConfig config) {
			switch (config.ExecutionStrategy) {
				case CampaignSchemaExecutionStrategy.Immediate:
					return new ImmediateGenerationStrategy(Schema, config.CurrentFireTime);
				case CampaignSchemaExecutionStrategy.Triggered:
					return new TriggeredGenerationStrategy(Schema,
						config.CampaignItemId, config.CurrentFireTime);
				case CampaignSchemaExecutionStrategy.DefaultPeriod:
				default:
					return new ScheduledGenerationStrategy(Schema, config.CurrentFireTime);
			}
		}
		
		#endregion

		#region Methods: Public

		public virtual FlowSchema Generate(CampaignExecutionConfig config) {
			//returns flow schema, created by according strategy
			var baseStrategy = GetStrategyInstance(config);
			return baseStrategy.GenerateFlowSchema(CurrentSchemaElements);
		}

		/// <summary>
		/// Uses the schema's own ExecutionConfig.
		/// </summary>
		public override FlowSchema Generate() {
			return Generate(Schema.ExecutionConfig);
		}

		#endregion
		
	}
}
