// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Syntax
{
	using Ninject.Infrastructure;
	using Ninject.Planning.Bindings;

	/// <summary>
	/// The syntax that builds a binding.
	/// </summary>
	public interface IBindingSyntax : IHaveKernel
	{

		#region Properties: Public

		/// <summary>
		/// The configuration being built.
		/// </summary>
		IBindingConfiguration BindingConfiguration { get; }

		#endregion

	}
}
