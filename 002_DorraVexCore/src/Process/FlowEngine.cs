/*
 * Starts processes for a user connection, either from a process schema or from an existing
 * component set triggered by a start signal. The schema overloads share one path:
 * InitializeProcessInternal checks and verifies the schema, creates the process and registers it
 * to get the component set; the caller then loads the parameter map, starts the set and returns
 * its UId with the status read right after Start. The signal overload registers the given set,
 * finds the starting element by the signal UId and executes it by name.
 */
using System;
using System.Collections.Generic;

namespace DorraVex.Core.Process
{
	using DorraVex.Common;

	[Obsolete("7.17.3 | Class is not in use and will be removed in upcoming releases. Use IProcessExecutor (UserConnection.ProcessEngine.ProcessExecutor) to start the processes.")]
	public class FlowEngine
	{
		#region Properties: Private

		private UserConnection UserConnection {
			get; set;
		}

		public static string CreatedInAppVersion {
			get {
				return CommonProcessUtilities.FlowEngineCreatedInAppVersion;
			}
		}

		public static string TrunkAppVersion {
			get {
				return CommonProcessUtilities.TrunkAppVersion;
			}
		}

		#endregion

		#region Methods: Private

		private void Initialize(UserConnection userConnection) {
			// Both constructors go through here, so UserConnection is never null afterwards.
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			UserConnection = userConnection;
		}

		private StartProcessData InitializeProcessInternal(BaseProcessSchema schema) {
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			schema.Verify(ProcessStartType.None);
			BaseProcess process = schema.CreateProcess(UserConnection);
			// The cast requires the created process to be a ProcessComponentSet; any other type
			// throws InvalidCastException.
			return ((ProcessComponentSet) process).ObsoleteRegister();
		}

		#endregion

		#region Methods

		internal FlowEngine(UserConnection userConnection, ProcessComponentSetStrategy processComponentSetStrategy) {
			Initialize(userConnection);
		}

		public FlowEngine(UserConnection userConnection) {
			Initialize(userConnection);
		}


		internal virtual void EnqueueProcess(ProcessComponentSet processComponentSet) {
			processComponentSet.Start();
		}

		public virtual ProcessDescriptor RunProcess(BaseProcessSchema schema) {
			// The cast picks the string-map overload; a bare null would match both dictionary
			// overloads and not compile.
			return RunProcess(schema, (Dictionary<string, string>) null);
		}

		public virtual ProcessDescriptor RunProcess(BaseProcessSchema schema,
			Dictionary<string, string> nameValueMap) {
			StartProcessData startProcessData = InitializeProcessInternal(schema);
			ProcessComponentSet processComponentSet = startProcessData.ProcessComponentSet;
			processComponentSet.InitializeProcessComponentSetParameters(nameValueMap, false);
			processComponentSet.Start();
			return new ProcessDescriptor() {
				UId = processComponentSet.UId,
				ProcessStatus = processComponentSet.Status
			};
		}

		public ProcessDescriptor RunProcess(BaseProcessSchema schema, Dictionary<string, object> nameValueMap) {
			StartProcessData startProcessData = InitializeProcessInternal(schema);
			ProcessComponentSet processComponentSet = startProcessData.ProcessComponentSet;
			processComponentSet.InitializeProcessComponentSetParameters(nameValueMap);
			processComponentSet.Start();
			return new ProcessDescriptor() {
				UId = processComponentSet.UId,
				ProcessStatus = processComponentSet.Status
			};
		}

		public virtual ProcessDescriptor RunProcess(ProcessComponentSet processComponentSet, Guid startSignalUId,
			Guid entityId) {
			ValidateUtilities.CheckArgumentNull(processComponentSet, "processComponentSet");
			ValidateUtilities.CheckArgumentEmpty(startSignalUId, "startSignalUId");
			StartProcessData startProcessData = processComponentSet.ObsoleteRegister();
			FlowElement startingFlowElement = startProcessData.FlowSchema.GetFlowElement(startSignalUId);
			// Set before executing so the run is marked as started by a signal.
			processComponentSet.IsProcessExecutedBySignal = true;
			// An empty entityId runs the element without an entity; otherwise the entity id is
			// passed along.
			if (GuidUtilities.IsEmpty(entityId)) {
				processComponentSet.Execute(startingFlowElement.Name);
			}
			else {
				processComponentSet.Execute(startingFlowElement.Name, entityId);
			}
			return new ProcessDescriptor() {UId = processComponentSet.UId, ProcessStatus = processComponentSet.Status};
		}

		#endregion
	}
}
