// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Syntax
{
	/// <summary>
	/// The syntax that names a binding.
	/// </summary>
	public interface IBindingWhenInNamedWithOrOnSyntax<T> : IBindingSyntax
	{

		#region Methods: Public

		/// <summary>
		/// Names the binding.
		/// </summary>
		IBindingWithOrOnSyntax<T> Named(string name);

		#endregion

	}
}
