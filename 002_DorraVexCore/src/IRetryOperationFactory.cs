/*
 * Declares a factory that hands out retry operations through a sync or an async creator.
 */
namespace DorraVex.Core
{
	internal interface IRetryOperationFactory
	{
		IRetryOperation Create();
		IRetryOperation CreateAsync();
	}
}
