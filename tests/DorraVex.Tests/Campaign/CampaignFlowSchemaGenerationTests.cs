/*
 * Defines minimal designer elements carrying the element types and interfaces that campaign
 * generation reads, plus helpers that add and link them. Add and Connect are internal static so
 * that CampaignExecutionTests builds its saved campaign from the same elements. The test wires
 * audience → transition → action → transition → exit. It then checks that the generated flow
 * schema wraps these elements between generated start and terminate parts as one unbroken chain.
 */
namespace DorraVex.Tests.Campaign
{
	using System;
	using System.Linq;
	using DorraVex.Core.Campaign;
	using DorraVex.Core.Campaign.Enums;
	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Campaign.Interfaces;
	using DorraVex.Core.Process;
	using Xunit;

	/// <summary>
	/// Generates the flow schema of a small campaign (audience, transition, action, transition, exit) run
	/// immediately, as the schema's dependency factory does before a run.
	/// </summary>
	public class CampaignFlowSchemaGenerationTests
	{

		#region Class: Elements of the designer

		/// <summary>
		/// Its ElementType combines AsyncTask and AddAudience, and CanProcessAt answers true for
		/// any time, so every time passes the scheduled condition.
		/// </summary>
		internal class AudienceElement : CampaignSchemaElement, IScheduledExecutionCondition
		{
			public AudienceElement() {
				ElementType = CampaignSchemaElementType.AsyncTask | CampaignSchemaElementType.AddAudience;
			}
			public AudienceElement(AudienceElement source) : base(source) { }
			public bool CanProcessAt(TimeSpan time) => true;
			/// <summary>
			/// Each element's Clone goes through its copy constructor, so a copy keeps the concrete
			/// element type.
			/// </summary>
			public override object Clone() => new AudienceElement(this);
		}

		internal class ActionElement : CampaignSchemaElement
		{
			public ActionElement() {
				ElementType = CampaignSchemaElementType.AsyncTask | CampaignSchemaElementType.Sessioned;
			}
			public ActionElement(ActionElement source) : base(source) { }
			public override object Clone() => new ActionElement(this);
		}

		internal class ExitElement : CampaignSchemaElement
		{
			public ExitElement() {
				ElementType = CampaignSchemaElementType.FinalizeAudience;
			}
			public ExitElement(ExitElement source) : base(source) { }
			public override object Clone() => new ExitElement(this);
		}

		internal class TransitionElement : CampaignSchemaElement, ITransitionPriority
		{
			public TransitionElement() {
				ElementType = CampaignSchemaElementType.Transition;
			}
			public TransitionElement(TransitionElement source) : base(source) { }
			/// <summary>
			/// Every transition has priority 0.
			/// </summary>
			public int Priority => 0;
			public override object Clone() => new TransitionElement(this);
		}

		#endregion

		/// <summary>
		/// Gives the element a new UId and the name, adds it to the schema's flow elements, and
		/// returns it with its own type so that callers keep the subclass.
		/// </summary>
		internal static T Add<T>(CampaignSchema schema, T element, string name) where T : CampaignSchemaElement {
			element.UId = Guid.NewGuid();
			element.Name = name;
			schema.FlowElements.Add(element);
			return element;
		}

		/// <summary>
		/// Links both ends: the target goes into the source's outgoings, and the source goes into
		/// the target's incomings.
		/// </summary>
		internal static void Connect(CampaignSchemaElement source, CampaignSchemaElement target) {
			source.Outgoings.Add(target);
			target.Incomings.Add(source);
		}

		[Fact]
		public void ImmediateRunGeneratesLinearFlowFromStartSignalToTerminate() {
			var schema = new CampaignSchema(new CampaignSchemaManager()) { Id = Guid.NewGuid(), Name = "TestCampaign" };
			var audience = Add(schema, new AudienceElement(), "Audience");
			var toAction = Add(schema, new TransitionElement(), "ToAction");
			var action = Add(schema, new ActionElement(), "Action");
			var toExit = Add(schema, new TransitionElement(), "ToExit");
			var exit = Add(schema, new ExitElement(), "Exit");
			Connect(audience, toAction);
			Connect(toAction, action);
			Connect(action, toExit);
			Connect(toExit, exit);
			schema.ExecutionConfig = new CampaignExecutionConfig {
				ExecutionStrategy = CampaignSchemaExecutionStrategy.Immediate,
				CurrentFireTime = DateTime.UtcNow
			};

			FlowSchema flowSchema = schema.GenerateFlowSchema();

			var elements = flowSchema.FlowElements;
			// PG elements are filtered out before the names are compared. The rest must come in
			// exactly this order, with the five designer elements between the generated start and
			// terminate parts.
			Assert.Equal(new[] { "CampaignSchemaStartEvent", "CampaignStartElement", "CampaignSyncElement", "Audience",
					"ToAction", "Action", "ToExit", "Exit", "CampaignTerminateElement", "CampaignSchemaTerminateEvent" },
				elements.Where(e => e.BpmnElementName != "PG").Select(e => e.Name));
			Assert.Equal("SE", elements.First().BpmnElementName);
			Assert.Equal("TE", elements.Last().BpmnElementName);
			// Each consecutive pair is checked for a link below. With n elements joined by n - 1
			// flows, this makes the full list, PG elements included, one chain in order.
			Assert.Equal(elements.Count - 1, flowSchema.SequenceFlows.Count);
			for (int i = 1; i < elements.Count; i++) {
				Assert.Contains(flowSchema.SequenceFlows, flow => flow.SourceFlowElementUId == elements[i - 1].UId
					&& flow.TargetFlowElementUId == elements[i].UId);
			}
			// The generated action element keeps the designer element's UId.
			Assert.Equal(action.UId, flowSchema.FindFlowElement("Action").UId);
			// Generation leaves the designer schema with only its own five elements.
			Assert.Equal(5, schema.FlowElements.Count);
		}

	}
}
