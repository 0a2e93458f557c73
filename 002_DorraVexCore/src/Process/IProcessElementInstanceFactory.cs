/*
 * Creates a process flow element, given a user connection.
 */
namespace DorraVex.Core.Process
{
	interface IProcessElementInstanceFactory
	{
		ProcessFlowElement CreateProcessElement(UserConnection userConnection);
	}
}
