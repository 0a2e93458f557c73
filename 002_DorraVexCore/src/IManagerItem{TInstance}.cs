/*
 * Declares a manager item that holds a typed instance alongside a separate SafeInstance.
 */
namespace DorraVex.Core
{
	public interface IManagerItem<TInstance> : IManagerItem
		where TInstance : class
	{
		TInstance Instance { get; set; }
		TInstance SafeInstance { get; set; }
	}
}
