/*
 * Narrows the source collection to the part of the schema reachable from one sessioned signal
 * element. The signal element is located first. Its outgoing links are then followed depth-first
 * to gather sessioned elements that may run at ScheduledTime and carry no delay. Every incoming
 * and outgoing link to an element outside that set is cut, and the gathered set replaces
 * sourceCollection, so later steps see only this subgraph.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using System;
	using System.Linq;
	using System.Collections.Generic;
	using DorraVex.Core.Campaign.Interfaces;
	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Process;
	using DorraVex.Common;

	#endregion

	internal class CropSignalFlowFilteringStep : CampaignSchemaGeneratorStepBase
	{

		internal CropSignalFlowFilteringStep(Guid signalElementUId)
		{
			SignalElementUId = signalElementUId;
		}


		private Guid SignalElementUId { get; }

		/// <summary>
		/// Unscheduled elements always pass; scheduled ones pass only if CanProcessAt accepts
		/// ScheduledTime, taken as a TimeSpan of the same ticks.
		/// </summary>
		private Func<CampaignSchemaElement, bool> CanProcessNow =>
			x =>
			!(x is IScheduledExecutionCondition scheduledExecution) ||
			scheduledExecution.CanProcessAt(TimeSpan.FromTicks(ScheduledTime.Ticks));

		private Func<CampaignSchemaElement, bool> IsDelayed =>
			x =>
			x is IDelayedExecutionCondition timer &&
			timer.HasDelay();


		private CampaignSchemaElement FindSignalElement(FlowElementCollection sourceCollection)
		{
			// A matching UId without the Sessioned flag counts as not found and raises
			// ItemNotFoundException.
			CampaignSchemaElement sessionedElement = sourceCollection.FirstOrDefault(x =>
				x.UId == SignalElementUId &&
				x.ElementType.HasFlag(CampaignSchemaElementType.Sessioned));

			if (sessionedElement == null)
			{
				throw new ItemNotFoundException(
					string.Format(
						new LocalizableString("DorraVex.Core", "CampaignSchema.Exception.SessionedElementNotFound"),
						SignalElementUId,
						Schema.EntityId,
						Schema.CampaignConfiguration["SessionId"]),
					MessageType.Information);
			}

			return sessionedElement;
		}

		/// <summary>
		/// The Contains check stops revisits, so cycles end; an element that fails any test is
		/// skipped along with everything reachable only through it.
		/// </summary>
		private void SearchSignalFragmentRecursively(CampaignSchemaElement startElement, ref FlowElementCollection resultFlowElementCollection)
		{
			foreach (CampaignSchemaElement element in startElement.Outgoings)
			{
				if (!resultFlowElementCollection.Contains(element) &&
					element.ElementType.HasFlag(CampaignSchemaElementType.Sessioned) &&
					CanProcessNow(element) &&
					!IsDelayed(element))
				{
					resultFlowElementCollection.Add(element);

					if (element.Outgoings.Any())
					{
						SearchSignalFragmentRecursively(element, ref resultFlowElementCollection);
					}
				}
			}
		}

		private void ClearDroppedConnections(ref FlowElementCollection collection)
		{
			IEnumerable<Guid> actualElementUIds = collection.Select(x => x.UId);

			collection.ForEach(x =>
			{
				ClearElementDroppedConnections(x.Incomings, actualElementUIds);
				ClearElementDroppedConnections(x.Outgoings, actualElementUIds);
			});
		}

		private void ClearElementDroppedConnections(FlowElementCollection connections, IEnumerable<Guid> actualElementUIds)
		{
			// The UIds are copied to a list first so that removals do not change the sequence
			// being iterated.
			foreach (Guid connectionUId in connections.Select(x => x.UId).ToList())
			{
				if (!actualElementUIds.Contains(connectionUId))
				{
					connections.RemoveByUId(connectionUId);
				}
			}
		}


		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			var signalFragment = new FlowElementCollection(Schema) { ParentMetaSchema = Schema };
			CampaignSchemaElement signalElement = FindSignalElement(sourceCollection);

			// The signal element is added before the walk, so it skips the time and delay checks,
			// and links back to it are not followed again.
			signalFragment.Add(signalElement);
			SearchSignalFragmentRecursively(signalElement, ref signalFragment);
			ClearDroppedConnections(ref signalFragment);
			sourceCollection = signalFragment;
		}
	}
}
