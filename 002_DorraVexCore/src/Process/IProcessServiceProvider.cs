/*
 * Internal provider of process engine services: state services, an event publisher, an event
 * bridge, and two overloads that build a component set from a connection and a schema.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Core.PubSub;

	internal interface IProcessServiceProvider
	{
		#region Properties: Public

		IProcessComponentSetStateService InternalFlowEngineStateService { get; }

		IFlowSchemaStateService FlowSchemaStateService { get; }

		IPubSubEventPublisher PubSubEventPublisher { get; }

		IProcessEventBridge ProcessEventBridge { get; }
		
		/// <summary>
		/// This is the only settable member; it maps a process activity to its assignment options
		/// initializer.
		/// </summary>
		Func<ProcessActivity, IAssignmentOptionsInitializer> AssignmentOptionsInitializerFactory { get; set; }
		#endregion

		#region Methods: Public

		ProcessComponentSet CreateProcessComponentSet(UserConnection userConnection, BaseProcessSchema schema);

		/// <summary>
		/// Same as the overload above, but it also takes an explicit parameter store.
		/// </summary>
		ProcessComponentSet CreateProcessComponentSet(UserConnection userConnection, BaseProcessSchema schema,
				IProcessParameterStore parameterStore);

		#endregion
	}
}
