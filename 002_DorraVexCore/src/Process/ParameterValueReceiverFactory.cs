/*
 * Delegate that creates a parameter value receiver for any number of parameter names.
 */
namespace DorraVex.Core.Process
{
	internal delegate IProcessParameterValueReceiver ParameterValueReceiverFactory(params string[] parameterNames);
}
