// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Infrastructure
{
	/// <summary>
	/// An object that refers to a kernel.
	/// </summary>
	public interface IHaveKernel
	{

		#region Properties: Public

		/// <summary>
		/// The kernel.
		/// </summary>
		IKernel Kernel { get; }

		#endregion

	}
}
