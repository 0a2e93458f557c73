/*
 * Flattens a process schema drawn in the old designer layout into one lane set holding one lane,
 * with groups dissolved. Convert first drops plain artifacts, then sorts lane sets and lanes from
 * top to bottom and restacks them at a fixed gap. It then merges every lane set into the first one
 * and every lane into the topmost one, shifting each moved element by the Y offset of its old
 * container. Finally it walks down from the remaining lane, moving group children up into the
 * group's container and removing the groups; each step changes the schema in place and relies on
 * positions set by the step before.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DorraVex.Common;

namespace DorraVex.Core.Process
{

	/// <summary>
	/// Конвертер схемы из старого формата дизайнера ПБП в новый.
	/// </summary>
	internal class OldProcessDesignerSchemaConverter
	{
		#region Constants: Private

		/// <summary>
		/// Gap left between adjacent lanes and between adjacent lane sets when they are stacked.
		/// </summary>
		private const int LaneSpacingBetween = 5;

		#endregion

		#region Methods: Private

		/// <summary>
		/// Removes every own artifact that is not a group; inherited artifacts and groups stay,
		/// since groups are dissolved later by ConvertGroups.
		/// </summary>
		private void ConvertArtifacts(ProcessSchema designedItem) {
			ProcessSchemaArtifactCollection artifacts = designedItem.Artifacts;
			// Walking backwards keeps the indexes of unvisited items valid after a removal.
			for (int i = artifacts.Count - 1; i >= 0; i--) {
				ProcessSchemaArtifact artifact = artifacts[i];
				bool isGroupArtifact = artifact is ProcessSchemaGroup;
				if (!artifact.IsInherited && !isGroupArtifact) {
					artifacts.Remove(artifact);
				}
			}
		}

		/// <summary>
		/// Coordinates inside a group are relative to the group, so adding the group's position
		/// gives coordinates in the group's own container, which then becomes the element's
		/// container.
		/// </summary>
		private void ConvertGroupElement(ProcessSchemaBaseElement element, ProcessSchemaBaseElement container) {
			element.Position = new Point(
				element.Position.X + container.Position.X,
				element.Position.Y + container.Position.Y);
			element.ContainerUId = container.ContainerUId;
		}

		private void ConvertGroups(ProcessSchemaBaseElement container,
				IEnumerable<ProcessSchemaFlowElement> flowElements, ProcessSchema designedItem) {
			var group = container as ProcessSchemaGroup;
			// Children are copied into arrays so the recursive calls below can remove groups from
			// Artifacts without breaking these loops.
			ProcessSchemaArtifact[] childArtifacts = designedItem.Artifacts.Where(
				artifact => artifact.ContainerUId == container.UId).ToArray();
			ProcessSchemaFlowElement[] childFlowElements = flowElements.Where(
				element => element.ContainerUId == container.UId).ToArray();
			if (group != null) {
				foreach (ProcessSchemaFlowElement element in childFlowElements) {
					ConvertGroupElement(element, container);
				}
				foreach (ProcessSchemaArtifact element in childArtifacts) {
					ConvertGroupElement(element, container);
				}
			}
			// Recursion runs after the shift above, so a nested group already carries its parent's
			// offset and its own children end up with the summed offset; event subprocesses are
			// entered with their own flow elements.
			foreach (ProcessSchemaArtifact element in childArtifacts) {
				ConvertGroups(element, designedItem.FlowElements, designedItem);
			}
			foreach (ProcessSchemaFlowElement element in childFlowElements) {
				var subProcess = element as ProcessSchemaEventSubProcess;
				if (subProcess != null) {
					ConvertGroups(subProcess, subProcess.FlowElements, designedItem);
				}
			}
			// The group is removed only after all its children have been moved out of it.
			if (group != null) {
				designedItem.Artifacts.Remove(group);
			}
		}

		private ProcessSchemaLane ConvertLane(
			ProcessSchemaLaneSet mainLaneSet, ProcessSchema designedItem) {
			// With no lanes there is nothing to merge; a single lane is returned untouched.
			if (mainLaneSet.Lanes.Count == 0) {
				return null;
			}
			if (mainLaneSet.Lanes.Count == 1) {
				return mainLaneSet.Lanes[0];
			}
			List<ProcessSchemaLane> lanes = mainLaneSet.Lanes.OrderBy(
				lane => lane.Position.Y).ToList();
			ProcessSchemaLane mainLane = lanes[0];
			// lanes[1] is always the next lane below the main one; removing it from both lists
			// shrinks the loop until only the topmost lane is left.
			while (lanes.Count > 1) {
				ProcessSchemaLane lane = lanes[1];
				ProcessSchemaFlowElement[] childFlowElements = designedItem.FlowElements.Where(
					element => element.ContainerUId == lane.UId).ToArray();
				ProcessSchemaArtifact[] childArtifacts = designedItem.Artifacts.Where(
					group => group.ContainerUId == lane.UId).ToArray();
				foreach (ProcessSchemaFlowElement element in childFlowElements) {
					ConvertLaneElement(element, lane, mainLane);
				}
				foreach (ProcessSchemaArtifact element in childArtifacts) {
					ConvertLaneElement(element, lane, mainLane);
				}
				mainLaneSet.Lanes.Remove(lane);
				lanes.Remove(lane);
			}
			return mainLane;
		}

		/// <summary>
		/// Only Y is shifted: an element at Y 20 in a lane at Y 105 lands at Y 125 in the main
		/// container, while X is kept.
		/// </summary>
		private void ConvertLaneElement(ProcessSchemaBaseElement element,
			ProcessSchemaBaseElement container, ProcessSchemaBaseElement mainContainer) {
			element.Position = new Point(
				element.Position.X,
				element.Position.Y + container.Position.Y);
			element.ContainerUId = mainContainer.UId;
		}

		private ProcessSchemaLaneSet ConvertLaneSets(IList<ProcessSchemaLaneSet> laneSets, ProcessSchema designedItem) {
			// laneSets holds at least one item here, because Convert returns early on an empty
			// list.
			ProcessSchemaLaneSet mainLaneSet = laneSets[0];
			int height = mainLaneSet.Size.Height;
			int spacing = LaneSpacingBetween;
			while (laneSets.Count > 1) {
				ProcessSchemaLaneSet laneSet = laneSets[1];
				// ConvertLaneElement reparents the lane; the lane is then moved from
				// laneSet.Lanes to the main set, which empties laneSet.Lanes.
				while (laneSet.Lanes.Count > 0){
					ProcessSchemaLane lane = laneSet.Lanes[0];
					ConvertLaneElement(lane, laneSet, mainLaneSet);
					laneSet.Lanes.Remove(lane);
					mainLaneSet.Lanes.Add(lane);
				}
				// The main height grows by the gap plus each merged set's height, e.g. 305 + 5 +
				// 200 = 510.
				height += spacing + laneSet.Size.Height;
				designedItem.LaneSets.Remove(laneSet);
				laneSets.Remove(laneSet);
			}
			mainLaneSet.Size = new Size(mainLaneSet.Size.Width, height);
			return mainLaneSet;
		}

		/// <summary>
		/// Lanes are restacked from Y 0: heights 100 and 200 give positions 0 and 105 and a set
		/// height of 100 + 200 + 5 = 305; lane sets are then stacked from Y 5 the same way.
		/// </summary>
		private void FixExpandPositions(List<ProcessSchemaLaneSet> laneSets)  {
			int y = LaneSpacingBetween;
			foreach (ProcessSchemaLaneSet laneSet in laneSets) {
				ProcessSchemaLaneCollection lanes = laneSet.Lanes;
				if (lanes.Count > 0) {
					int spacing = LaneSpacingBetween;
					int lanesPositionY = 0;
					foreach (ProcessSchemaLane lane in lanes) {
						lane.IsExpanded = true;
						lane.Position = new Point(lane.Position.X, lanesPositionY);
						lanesPositionY += lane.Size.Height + spacing;
					}
					int lanesHeight = lanes.Sum(lane => lane.Size.Height) + (lanes.Count - 1) * spacing;
					laneSet.Size = new Size(laneSet.Size.Width, lanesHeight);
				}
				laneSet.IsExpanded = true;
				laneSet.Position = new Point(laneSet.Position.X, y);
				y += laneSet.Size.Height + LaneSpacingBetween;
			}
		}

		/// <summary>
		/// Exchange-based sort that orders each set's lanes by ascending Y, so FixExpandPositions
		/// stacks them in the order they were drawn.
		/// </summary>
		private void FixLanesOrder(List<ProcessSchemaLaneSet> laneSets) {
			foreach (ProcessSchemaLaneSet laneSet in laneSets) {
				ProcessSchemaLaneCollection lanes = laneSet.Lanes;
				for (var i = 0; i < lanes.Count - 1; i++) {
					for (var j = i + 1; j < lanes.Count; j++) {
						if (lanes[i].Position.Y > lanes[j].Position.Y) {
							lanes.Exchange(i, j);
						}
					}
				}
			}
		}

	#endregion
		#region Methods: Public

		public virtual void Convert(ProcessSchema designedItem) {
			var laneSets = designedItem.LaneSets.Where(
				laneSet => !laneSet.IsInherited).ToList();
			// Schemas with no own lane sets are left unchanged.
			if (laneSets.IsEmpty()) {
				return;
			}
			ConvertArtifacts(designedItem);
			// Sorting by Y makes the topmost set the main one in ConvertLaneSets.
			laneSets.Sort((laneSet1, laneSet2) => laneSet1.Position.Y - laneSet2.Position.Y);
			FixLanesOrder(laneSets);
			FixExpandPositions(laneSets);
			ProcessSchemaLaneSet mainLaneSet = ConvertLaneSets(laneSets, designedItem);
			if (mainLaneSet != null) {
				ProcessSchemaLane mainLane = ConvertLane(mainLaneSet, designedItem);
				if (mainLane != null) {
					ConvertGroups(mainLane, designedItem.FlowElements, designedItem);
				}
			}
		}
		#endregion
	}
}
