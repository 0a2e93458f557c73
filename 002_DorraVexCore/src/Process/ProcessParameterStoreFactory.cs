/*
 * Delegate that builds an instance parameter store; it receives the process identifier as a
 * callback, not as a value.
 */
namespace DorraVex.Core.Process
{
	using System;

	internal delegate IProcessInstanceParameterStore ProcessParameterStoreFactory(
		Func<Guid> processUIdProvider, 
		IParameterDataStorage dataStorage,
		BaseProcessSchema baseProcessSchema,
		FlowSchema flowSchema);
}
