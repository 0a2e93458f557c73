/*
 * Lists running flow elements of a given type, and completes or cancels activities by element
 * unique id with extra parameters.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;

	interface IProcessFlowElementDispatcher
	{
		IEnumerable<TFlowElement> GetRunningElements<TFlowElement>()
			where TFlowElement : ProcessFlowElement;

		void CompleteActivityExecution(IEnumerable<Guid> elementUIds, params object[] parameters);

		void CancelActivityExecution(IEnumerable<Guid> elementUIds, params object[] parameters);
	}
}
