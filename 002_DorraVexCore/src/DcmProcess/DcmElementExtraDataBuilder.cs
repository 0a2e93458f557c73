/*
 * Fills the extra data of a process activity notification so that a DCM element can later be
 * traced to its parent schema and schema element. Build takes the owner's process branch and
 * leaves execution data null when fast loading of the action dashboard is on. It then copies the
 * element's own extra values and adds the parent keys. The two static getters read those keys back
 * for DcmEntityUtilities.GetIsRequiredDcmElement.
 */
namespace DorraVex.Core.DcmProcess
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Process;
	using DorraVex.Common;
	#region Class: DcmElementExtraDataBuilder

	internal class DcmElementExtraDataBuilder : IElementExtraDataBuilder
	{
		#region Properties: Internal

		/// <summary>
		/// Falls back to the global feature setting until the setter is used; after that, the
		/// assigned value wins for this instance only.
		/// </summary>
		internal bool UseFastLoadDcmActionDashboard {
			get {
				return _useFastLoadDcmActionDashboard.ValueOr(GlobalAppSettings.FeatureUseFastLoadDcmActionDashboard);
			}
			set {
				_useFastLoadDcmActionDashboard = Option<bool>.Some(value);
			}
		}

		#endregion

		#region Static Methods: Private

		/// <summary>
		/// The first branch node's process is treated as the parent. For a branch of one process,
		/// only ParentSchemaElementUId is added, taken from the element itself. For branches [A, B,
		/// ...], ParentSchemaUId is A's schema UId and ParentSchemaElementUId is B's
		/// SchemaElementUId. An empty branch has no first node, so reading its value throws, and
		/// Build catches that.
		/// </summary>
		private static ProcessElementExtraData GetExtraData(ProcessFlowElement element,
				LinkedList<Process> processBranch) {
			ProcessElementExtraData extraData = new ProcessElementExtraData();
			if (element is IProcessElementExtraDataBuilder extraDataBuilder) {
				foreach (KeyValuePair<string, object> extraDataValue in extraDataBuilder.GetExtraDataValues()) {
					extraData.Add(extraDataValue.Key, extraDataValue.Value);
				}
			}
			LinkedListNode<Process> node = processBranch.First;
			Process currentElementParentProcess = node.Value;
			if (processBranch.Count == 1) {
				extraData.Add("ParentSchemaElementUId", element.SchemaElementUId);
				return extraData;
			}
			extraData.Add("ParentSchemaUId", currentElementParentProcess.Schema.UId);
			node = node.Next;
			Process subProcess = node.Value;
			extraData.Add("ParentSchemaElementUId", subProcess.SchemaElementUId);
			return extraData;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// defValue is returned when the key is absent, as it is for single-process branches.
		/// </summary>
		public static Guid GetParentSchemaUId(ProcessElementExtraData extraData, Guid defValue) {
			return extraData.GetValue<Guid>("ParentSchemaUId", defValue);
		}

		public static Guid GetParentSchemaElementUId(ProcessElementExtraData extraData) {
			return extraData.GetValue<Guid>("ParentSchemaElementUId", Guid.Empty);
		}

		/// <summary>
		/// Any failure is only logged, so the notification may be left with execution data set but
		/// without extra data.
		/// </summary>
		public void Build(ProcessElementNotification notificationData, ProcessActivity element) {
			try {
				LinkedList<Process> processBranch = element.Owner.GetProcessBranch();
				notificationData.ExecutionData = UseFastLoadDcmActionDashboard
					? null
					: element.GetInteractionData();
				notificationData.ExtraData = GetExtraData(element, processBranch);
			} catch (Exception e) {
				CommonProcessUtilities.ProcessLog.ErrorFormat(
					"Could not get execution data for the process element {0}", e, element);
			}
		}

		#endregion

		#region Fields: Private

		private Option<bool> _useFastLoadDcmActionDashboard = Option<bool>.None;

		#endregion

		#region Constructors: Public

		public DcmElementExtraDataBuilder() { }

		#endregion

		#region Fields: Public

		public static readonly IElementExtraDataBuilder Instance = new DcmElementExtraDataBuilder();

		#endregion
	}

	#endregion
}
